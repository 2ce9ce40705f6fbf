/*
 * Mac side of the plugin invoker: it runs actions on the AppKit main thread through NSApplication.
 * It also re-raises credentials passed to SetProxyCredentials as a ProxyCredentialsChanged event
 * for whatever subscribes.
 */
using System;
using AppKit;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.Proxy;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Proxy;
using fenlaNex.Connect.Mac.Settings;

namespace fenlaNex.Connect.Mac.Plugins
{
    public class PluginInvoker : PluginInvokerBase
    {
        public UserSettingsHelper UserSettingsHelper { get; set; }

        public event EventHandler<ProxyCredentialsChangedEventArgs> ProxyCredentialsChanged;

        public override string ClientName => AssemblyAttributeProvider.ClientName;

        public override void InvokeOnMainThread(Action action)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(action);
        }

        public override void SetProxyCredentials(ProxyCredentials credentials)
        {
            // With no subscriber, the credentials are dropped without notice.
            ProxyCredentialsChanged?.Invoke(this, new ProxyCredentialsChangedEventArgs(credentials));
        }
    }
}
