using System;
using fenlaNex.Connect.Core.Proxy;

namespace fenlaNex.Connect.App.Proxy
{
    public class ProxyCredentialsChangedEventArgs : EventArgs
    {
        public ProxyCredentialsChangedEventArgs(ProxyCredentials proxyCredentials)
        {
            ProxyCredentials = proxyCredentials;
        }

        public ProxyCredentials ProxyCredentials { get; }
    }
}
