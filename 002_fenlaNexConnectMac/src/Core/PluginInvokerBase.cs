using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using fenlaNex.Connect.Core.Proxy;

namespace fenlaNex.Connect.Core
{
    /// <summary>
    /// Schnittstelle der Anwendung für die Plugins.
    /// </summary>
    public abstract class PluginInvokerBase
    {
        private List<string> allowedComponents = new List<string>();

        public abstract string ClientName { get; }

        public abstract void InvokeOnMainThread(Action action);

        /// <summary>Ein Plugin übergibt Proxy-Anmeldedaten; mit SaveCredentials werden sie gespeichert.</summary>
        public abstract void SetProxyCredentials(ProxyCredentials credentials);

        public void SetAllowedComponents(IEnumerable<string> components)
        {
            allowedComponents = components?.ToList() ?? new List<string>();
        }

        public bool IsComponentAllowed(string component)
        {
            return allowedComponents.Contains(component);
        }

        /// <summary>
        /// Hängt einen Hash aus Client-Name und Benutzer an, damit nur Instanzen desselben Clients
        /// und Benutzers dieselbe Adresse verwenden.
        /// </summary>
        public string AppendClientHash(string value)
        {
            using (var md5 = MD5.Create())
            {
                return value + new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(ClientName + "|" + Environment.UserName))).ToString("N");
            }
        }
    }
}
