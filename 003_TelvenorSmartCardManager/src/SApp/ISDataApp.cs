/*
 * Card application that gives out the contents of its card file as raw bytes.
 */
namespace Telvenor.SmartCardManager.SApp
{
    public interface ISDataApp: ISCApp
    {
        byte[] GetRawData();
    }
}
