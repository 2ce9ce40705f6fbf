/*
 * Checks how AppData validates and stores custom proxy input, how a stored proxy type string is
 * parsed, and how a reload applies the result to WebRequest.DefaultWebProxy. The tests share
 * static AppData state, so each one sets the proxy type or parses it before asserting on it.
 */
using System;
using System.Net;
using fenlaNex.Connect.App;
using fenlaNex.Connect.Core.Proxy;
using Xunit;

namespace fenlaNex.Connect.Mac.Tests
{
    [Collection("AppData")]
    public class ProxyTests
    {
        /// <summary>
        /// A port of 70000 fails and stores port 0; authentication with an empty user fails but
        /// keeps the address and port; an empty address stores null.
        /// </summary>
        [Theory]
        [InlineData("proxy.local", "3128", "False", "", true, "proxy.local", 3128)]
        [InlineData("http://proxy.local", "8080", "True", "anna", true, "http://proxy.local", 8080)]
        [InlineData("proxy.local", "70000", "False", "", false, "proxy.local", 0)]
        [InlineData("proxy.local", "3128", "True", "", false, "proxy.local", 3128)]
        [InlineData("", "0", "True", "anna", false, null, 0)]
        public void CustomSettingsAreChecked(string address, string port, string auth, string user, bool valid, string expectedAddress, int expectedPort)
        {
            AppData.ProxyUsageType = ProxyType.CustomProxy;
            // The attempted values are written to CustomProxySettings even when validation fails,
            // as the assertions below show.
            Assert.Equal(valid, AppData.ValidateCustomProxySettings(address, port, auth, user, "pw", "False"));
            Assert.Equal(expectedAddress, AppData.CustomProxySettings.Address);
            Assert.Equal(expectedPort, AppData.CustomProxySettings.Port);
            Assert.Equal(user, AppData.CustomProxySettings.Username);
        }

        /// <summary>
        /// The number 2 and the name NoProxy both parse; an unknown number or an empty string falls
        /// back to SystemProxy.
        /// </summary>
        [Theory]
        [InlineData("2", ProxyType.CustomProxy)]
        [InlineData("NoProxy", ProxyType.NoProxy)]
        [InlineData("7", ProxyType.SystemProxy)]
        [InlineData("", ProxyType.SystemProxy)]
        public void ProxyTypeIsParsed(string setting, ProxyType expected)
        {
            AppData.ParseProxyTypeFromSetting(setting);
            Assert.Equal(expected, AppData.ProxyUsageType);
        }

        [Fact]
        public void ReloadAppliesProxyToWebRequests()
        {
            var target = new Uri("http://example.org/");
            AppData.ProxyUsageType = ProxyType.CustomProxy;
            AppData.ValidateCustomProxySettings("proxy.local", "3128", "True", "anna", "pw", "False");
            AppData.ReloadProxySettings();
            // The scheme and port come from the validated address and port string.
            Assert.Equal(new Uri("http://proxy.local:3128/"), WebRequest.DefaultWebProxy.GetProxy(target));
            Assert.Equal("anna", WebRequest.DefaultWebProxy.Credentials.GetCredential(target, "Basic").UserName);

            AppData.ProxyUsageType = ProxyType.NoProxy;
            AppData.ReloadProxySettings();
            // WebProxy.GetProxy returns the target itself when no proxy applies, which is what
            // NoProxy must produce.
            Assert.Equal(target, WebRequest.DefaultWebProxy.GetProxy(target));
        }
    }
}
