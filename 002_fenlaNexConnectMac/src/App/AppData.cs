/*
 * Holds the application's global runtime state in static properties. This covers the loaded plugin
 * lists, the plugins in use, and the settings for insurance data, account type, updates,
 * notifications, autostart and proxy. Proxy handling runs in order. ParseProxyTypeFromSetting and
 * ValidateCustomProxySettings store the chosen type and the custom values. ReloadProxySettings
 * then turns both into WebRequest.DefaultWebProxy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.App.Update;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Core.Proxy;
using fenlaNex.Connect.Core.Standalone;
using fenlaNex.Connect.Core.Transform;
using fenlaNex.Core.Api.V2.Request.Order.Prepare;
using log4net;

namespace fenlaNex.Connect.App
{
    /// <summary>
    /// Laufzeitdaten der Anwendung: geladene und aktuelle Plugins sowie die Hauptkonfiguration.
    /// </summary>
    public static class AppData
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AppData));

        /// <summary>
        /// The plugin lists hold every loaded plugin. The Current properties hold the ones in use,
        /// and several standalone plugins may be current at once.
        /// </summary>
        public static List<IImportPlugin> ImportPlugins { get; } = new List<IImportPlugin>();
        public static List<ITransformPlugin> TransformPlugins { get; } = new List<ITransformPlugin>();
        public static List<IExportPlugin> ExportPlugins { get; } = new List<IExportPlugin>();
        public static List<IStandalonePlugin> StandalonePlugins { get; } = new List<IStandalonePlugin>();

        public static IImportPlugin CurrentImportPlugin { get; set; }
        public static ITransformPlugin CurrentTransformPlugin { get; set; }
        public static IExportPlugin CurrentExportPlugin { get; set; }
        public static List<IStandalonePlugin> CurrentStandalonePlugins { get; } = new List<IStandalonePlugin>();

        /// <summary>
        /// Defaults to Always, so ImportDataHandler asks for insurance data unless configured
        /// otherwise.
        /// </summary>
        public static ExtendInsuranceDataMode ExtendInsuranceDataMode { get; set; } = ExtendInsuranceDataMode.Always;
        public static AccountTypeHandlingMode AccountTypeHandling { get; set; }
        public static OrderPrepareAccountType AccountType { get; set; }

        public static UpdateMode UpdateMode { get; set; } = UpdateMode.CheckForOnlyNotification;
        public static int UpdateModeInformationWindowIntervalMinutes { get; set; } = 60;
        public static string UpdateDownloadFolder { get; set; }

        public static bool InformAboutImportData { get; set; } = true;
        public static bool InformAboutTransformData { get; set; } = true;
        public static bool AutoStart { get; set; }

        /// <summary>
        /// Stays on the system proxy until a setting is parsed.
        /// </summary>
        public static ProxyType ProxyUsageType { get; set; } = ProxyType.SystemProxy;
        public static ProxySettings CustomProxySettings { get; set; }

        /// <summary>Ein unbekannter Wert (Name oder Zahl) ergibt den System-Proxy.</summary>
        public static void ParseProxyTypeFromSetting(string setting)
        {
            // Enum.TryParse also accepts numbers, so "7" parses even when no member has that
            // value; IsDefined rejects it. A null or empty setting fails the parse and falls back.
            if (Enum.TryParse(setting, out ProxyType proxyType) && Enum.IsDefined(typeof(ProxyType), proxyType))
            {
                ProxyUsageType = proxyType;
            }
            else
            {
                Log.Warn($"Ungültiger Proxy-Typ '{setting}', es wird der System-Proxy verwendet.");
                ProxyUsageType = ProxyType.SystemProxy;
            }
        }

        /// <summary>
        /// Übernimmt die eigenen Proxy-Einstellungen. Ohne Adresse, Port und Anmeldedaten gibt es keine;
        /// eine ungültige Adresse oder ein ungültiger Port wird nicht übernommen (Port 0) und liefert false.
        /// </summary>
        public static bool ValidateCustomProxySettings(string address, string port, string needAuthentication, string username, string password, string bypassLocal)
        {
            // All four values empty means no custom proxy, which is acceptable only while the
            // custom proxy type is not selected.
            if (string.IsNullOrWhiteSpace(address) && string.IsNullOrWhiteSpace(port) && string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
            {
                CustomProxySettings = null;
                return ProxyUsageType != ProxyType.CustomProxy;
            }

            address = address?.Trim();
            var valid = !string.IsNullOrEmpty(address) && Uri.TryCreate(WithScheme(address), UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host);
            if (!valid)
            {
                address = null;
            }

            // The port must be 1 to 65535. Otherwise 0 is stored, and ReloadProxySettings treats
            // that as no usable custom proxy.
            if (!int.TryParse(port?.Trim(), out var portNumber) || portNumber < 1 || portNumber > IPEndPoint.MaxPort)
            {
                valid = false;
                portNumber = 0;
            }

            // The settings are stored even when invalid, with the address nulled and the port 0,
            // so the other values are kept. Flags that cannot be parsed read as false.
            CustomProxySettings = new ProxySettings(address, portNumber)
            {
                NeedAuthentication = bool.TryParse(needAuthentication, out var auth) && auth,
                Username = username,
                Password = password,
                BypassLocal = bool.TryParse(bypassLocal, out var bypass) && bypass
            };

            // Requesting authentication without a user name also makes the result false, though
            // the settings stay stored.
            if (CustomProxySettings.NeedAuthentication && string.IsNullOrWhiteSpace(username))
            {
                valid = false;
            }

            // The warning is logged only while the custom proxy is selected; the return value
            // reports invalid settings either way.
            if (!valid && ProxyUsageType == ProxyType.CustomProxy)
            {
                Log.Warn("Die Proxy-Einstellungen sind unvollständig oder ungültig.");
            }

            return valid;
        }

        /// <summary>
        /// Setzt den Proxy, den alle Web-Anfragen verwenden. Ein eigener Proxy ohne gültige Adresse
        /// fällt auf den System-Proxy zurück.
        /// </summary>
        public static void ReloadProxySettings()
        {
            IWebProxy proxy;
            var settings = CustomProxySettings;

            if (ProxyUsageType == ProxyType.NoProxy)
            {
                // A WebProxy without an address sends requests directly.
                proxy = new WebProxy();
            }
            else if (ProxyUsageType == ProxyType.CustomProxy && !string.IsNullOrEmpty(settings?.Address) && settings.Port > 0)
            {
                var builder = new UriBuilder(WithScheme(settings.Address)) { Port = settings.Port };
                proxy = new WebProxy(builder.Uri, settings.BypassLocal);
            }
            else
            {
                proxy = WebRequest.GetSystemWebProxy();
            }

            // Stored credentials are set whenever the stored settings ask for authentication,
            // whichever proxy was chosen above. Otherwise every type but NoProxy gets the default
            // credentials.
            if (settings?.NeedAuthentication == true)
            {
                proxy.Credentials = new NetworkCredential(settings.Username, settings.Password);
            }
            else if (ProxyUsageType != ProxyType.NoProxy)
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            Log.Info($"Proxy-Einstellung: {ProxyUsageType}");
            // Applies to web requests created from now on.
            WebRequest.DefaultWebProxy = proxy;
        }

        private static string WithScheme(string address) => address.Contains("://") ? address : "http://" + address;
    }
}
