/*
 * Reads and writes application and plugin settings through an IUserSettingsWrapper. Main settings
 * live in one dictionary under the wrapper's MainConfigurationKey. Each plugin that declares
 * HasSettings gets its own dictionary under a key built from its runtime type name. Loading pushes
 * a stored dictionary into the plugin. Saving pulls the plugin's current configuration and hands
 * it to the wrapper.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using fenlaNex.Connect.Core;

namespace fenlaNex.Connect.Mac.Settings
{
    public class UserSettingsHelper
    {
        public IUserSettingsWrapper userDefaults{ get; private set; }

        public UserSettingsHelper (IUserSettingsWrapper userDefaults)
        {
            this.userDefaults = userDefaults;
        }

        public string GetMainConfigurationValue(string configurationKey, string defaultValue = null)
        {
            // All main settings are read from one stored dictionary, so each call looks up a
            // single string value in it.
            var settings = userDefaults.DictionaryForKey (userDefaults.MainConfigurationKey);

            string value;

            if (settings.TryGetValue (configurationKey, out value)) {
                return value;
            }
            else if (defaultValue != null)
                return defaultValue;
            
            return null;
        }

        public List<string> GetMainConfigurationValues(string configurationKey)
        {
            var settings = userDefaults.DictionaryForKey (userDefaults.MainConfigurationKey);

            string value;

            // A missing key and malformed JSON both give an empty list. A stored value such as
            // ["a","b"] gives a list of two strings.
            if (settings.TryGetValue (configurationKey, out value)) {
                try {
                    return JsonConvert.DeserializeObject<List<string>>(value);
                } catch (JsonException) {
                }
            }
            return new List<string> ();
        }

        public void SetMainConfiguration(Dictionary<string, object> settings)
        {
            // Replaces the whole main dictionary, so any key absent from settings is no longer
            // stored there.
            userDefaults.SetValueForKey(settings, userDefaults.MainConfigurationKey);
        }

        public void LoadPluginConfiguration(IPluginCommon plugin)
        {
            // If no dictionary is stored for the plugin, its current configuration is left as it
            // is.
            if ((plugin.Capabilities & PluginCapabilities.HasSettings) != 0) {
                string configurationKey = GetPluginConfigurationKey (plugin);
                var pluginConfiguration = userDefaults.DictionaryForKey (configurationKey);

                if (pluginConfiguration != null) {
                    plugin.SetConfiguration (pluginConfiguration);
                }
            }
        }
            
        public void SavePluginConfiguration(IPluginCommon plugin)
        {
            if ((plugin.Capabilities & PluginCapabilities.HasSettings) == PluginCapabilities.HasSettings) {
                IDictionary<string, string> configuration = plugin.GetConfiguration ();
                String configurationKey = GetPluginConfigurationKey (plugin);
                userDefaults.SavePluginConfiguration(configuration,configurationKey);
            }
        }

        public void StorePluginRuntimeSetting(IPluginCommon plugin, string key, string value)
		{
			if ((plugin.Capabilities & PluginCapabilities.HasSettings) == PluginCapabilities.HasSettings) {
				IDictionary<string, string> configuration = plugin.GetConfiguration ();
				// The entry is added or overwritten, and then the plugin's full configuration is
				// saved, so its other entries are kept.
				configuration [key] = value;
				String configurationKey = GetPluginConfigurationKey (plugin);
				userDefaults.SavePluginConfiguration(configuration,configurationKey);
			}
		}

        public string LoadPluginRuntimeSetting(IPluginCommon plugin, string key)
        {
            string value = string.Empty;
            if ((plugin.Capabilities & PluginCapabilities.HasSettings) != 0) {
                string configurationKey = GetPluginConfigurationKey (plugin);
                var pluginConfiguration = userDefaults.DictionaryForKey (configurationKey);
                // On a miss, TryGetValue sets value to null, and the return below turns that into
                // "".
                pluginConfiguration.TryGetValue(key, out value);
            }
            return value??"";
        }

        public string GetPluginConfigurationKey (IPluginCommon plugin)
        {
            // For example, prefix "P_" and type "A.B" give "P_A.B". All instances of one plugin
            // type therefore share one stored dictionary.
            return userDefaults.PluginConfigurationKeyPrefix + plugin.GetType ().FullName;
        }

        public string GetPluginConfigurationKeyForImportExport (IPluginCommon plugin)
        {
            // Uses a fixed literal prefix instead of the wrapper's prefix, so this key can differ
            // from GetPluginConfigurationKey.
            return "TelvenorFenlaNexIConnectMainPlugin_" + plugin.GetType ().FullName;
        }
    }
}
