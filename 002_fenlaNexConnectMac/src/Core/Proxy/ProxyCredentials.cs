using System.Net;

namespace fenlaNex.Connect.Core.Proxy
{
    public class ProxyCredentials
    {
        public ProxyCredentials(NetworkCredential credentials, bool saveCredentials)
        {
            Credentials = credentials;
            SaveCredentials = saveCredentials;
        }

        public NetworkCredential Credentials { get; }

        /// <summary>Nur Anmeldedaten mit SaveCredentials werden in der Konfiguration gespeichert.</summary>
        public bool SaveCredentials { get; }
    }
}
