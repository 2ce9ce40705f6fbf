/*
 * Contract for a card application; it exposes only the application's display name.
 */
namespace Telvenor.SmartCardManager
{
    public interface ISCApp
    {
        string Name { get; }
    }
}
