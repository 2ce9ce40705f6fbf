/*
 * Card application that joins the signature service contract and also exposes its certificate
 * bytes.
 */
using Telvenor.Core.Service;
namespace Telvenor.SmartCardManager.SApp
{
    public interface ISSignApp: ISCApp, ISignaturService
    {
        byte[] Certificate { get; }
    }
}
