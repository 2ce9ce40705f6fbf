using System;

namespace Zenlabex.Client.License.Errors
{
    /// <summary>Fehler beim Anfordern oder Prüfen einer Lizenz, z. B. die Ablehnung durch den Lizenzserver.</summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {

        }

        public LicenseException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
