/*
 * Exercises stored settings through a UserSettingsHelper and an AppDelegate created without its
 * constructor, whose private fields and methods are reached by reflection. The constructor plants
 * the helper and the version info into that delegate. Private loaders such as
 * LoadMainConfiguration and InitializeLogging then read from the same store the test writes with
 * SetMainConfiguration. Each test writes a fresh main configuration first and then asserts on
 * static AppData or AppDelegate members.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.App.Proxy;
using fenlaNex.Connect.App.Update;
using fenlaNex.Connect.Core.Proxy;
using fenlaNex.Connect.Mac.Plugins;
using fenlaNex.Connect.Mac.Settings;
using log4net.Core;
using Xunit;

namespace fenlaNex.Connect.Mac.Tests
{
    /// <summary>The stored settings (in the tests' home, see test.runsettings) as AppDelegate reads and writes them.</summary>
    [Collection("AppData")]
    public class SettingsTests
    {
        private readonly UserSettingsHelper settings = new UserSettingsHelper(new UserSettings());
        /// <summary>
        /// GetUninitializedObject skips every constructor, so each field the invoked methods need
        /// has to be placed by Set.
        /// </summary>
        private readonly AppDelegate app = (AppDelegate)FormatterServices.GetUninitializedObject(typeof(AppDelegate));

        public SettingsTests()
        {
            Set("userSettingsHelper", settings);
            Set("versionInfo", FileVersionInfo.GetVersionInfo(typeof(AppDelegate).Assembly.Location));
        }

        /// <summary>
        /// If a private field is renamed, GetField returns null and SetValue then throws.
        /// </summary>
        private void Set(string field, object value) => typeof(AppDelegate).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, value);

        private void Call(string method) => typeof(AppDelegate).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, null);

        [Fact]
        public void ValuesAndListsComeBack()
        {
            // Stores a list value and a null value alongside a plain string.
            settings.SetMainConfiguration(new Dictionary<string, object> { { "ImportPlugin", "A.Import" }, { "StandalonePlugins", new List<string> { "A.B", "C.D" } }, { "LogLevel", null } });

            Assert.Equal("A.Import", settings.GetMainConfigurationValue("ImportPlugin"));
            Assert.Equal(new[] { "A.B", "C.D" }, settings.GetMainConfigurationValues("StandalonePlugins"));
            // Asking for a list under a key that holds a single string yields an empty result, not
            // the string.
            Assert.Empty(settings.GetMainConfigurationValues("ImportPlugin"));
            Assert.Null(settings.GetMainConfigurationValue("LogLevel"));
            // The second argument is returned when the key is absent.
            Assert.Equal("1", settings.GetMainConfigurationValue("ProxyType", "1"));
            Assert.Empty(settings.userDefaults.DictionaryForKey("nicht vorhanden"));
        }

        /// <summary>
        /// An unparsable mode falls back to Always, and a numeric UpdateMode parses.
        /// CheckForUpdateOnStartup set to False yields DisableAutomaticUpdateChecking. For text
        /// other than True or False, InformAboutImportData reads true and AutoStart reads false.
        /// </summary>
        [Theory]
        [InlineData("ExtendInsuranceDataMode", "Never", "ExtendInsuranceDataMode", ExtendInsuranceDataMode.Never)]
        [InlineData("ExtendInsuranceDataMode", "Unsinn", "ExtendInsuranceDataMode", ExtendInsuranceDataMode.Always)]
        [InlineData("UpdateMode", "2", "UpdateMode", UpdateMode.RunInBackground)]
        [InlineData("CheckForUpdateOnStartup", "False", "UpdateMode", UpdateMode.DisableAutomaticUpdateChecking)]
        [InlineData("UpdateModeInformationWindowIntervalMinutes", "15", "UpdateModeInformationWindowIntervalMinutes", 15)]
        [InlineData("InformAboutImportData", "nein", "InformAboutImportData", true)]
        [InlineData("InformAboutImportData", "False", "InformAboutImportData", false)]
        [InlineData("AutoStart", "ja", "AutoStart", false)]
        [InlineData("AutoStart", "True", "AutoStart", true)]
        public void MainConfigurationIsLoadedWithFallbacks(string key, string value, string property, object expected)
        {
            // Reset so that no row is passed by an UpdateMode left behind by an earlier test.
            AppData.UpdateMode = UpdateMode.CheckForOnlyNotification;
            settings.SetMainConfiguration(new Dictionary<string, object> { { key, value } });
            Call("LoadMainConfiguration");
            // The expected value is read by property name from static AppData.
            Assert.Equal(expected, typeof(AppData).GetProperty(property).GetValue(null));
        }

        [Theory]
        [InlineData("WARN", "WARN")]
        [InlineData("debug", "DEBUG")]
        [InlineData("Unsinn", "ERROR")]
        public void StoredLogLevelIsApplied(string stored, string expected)
        {
            settings.SetMainConfiguration(new Dictionary<string, object> { { "LogLevel", stored } });
            AppDelegate.LogLevel = Level.Error;
            // ends later at the entry assembly, which the test host lacks; the level is set before
            Record.Exception(() => Call("InitializeLogging"));
            Assert.Equal(expected, AppDelegate.LogLevel.Name);
        }

        [Theory]
        [InlineData(true, "anna")]
        [InlineData(false, "")]
        public void ProxyCredentialsFromPluginAreStoredWhenToBeSaved(bool save, string expected)
        {
            // An empty configuration and null proxy settings, so the outcome depends only on the
            // save flag.
            settings.SetMainConfiguration(new Dictionary<string, object>());
            AppData.CustomProxySettings = null;
            var invoker = new PluginInvoker();
            // Forwards the invoker's event to the delegate's private handler, as the app wires it.
            invoker.ProxyCredentialsChanged += (sender, e) => typeof(AppDelegate).GetMethod("OnProxyCredentialsChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new[] { sender, e });

            invoker.SetProxyCredentials(new ProxyCredentials(new NetworkCredential("anna", "geheim"), save));

            Assert.Equal(expected, settings.GetMainConfigurationValue("ProxyUsername", ""));
            // Without saving, CustomProxySettings is either null or has NeedAuthentication false;
            // both read as false here.
            Assert.Equal(save, AppData.CustomProxySettings?.NeedAuthentication ?? false);
        }
    }
}
