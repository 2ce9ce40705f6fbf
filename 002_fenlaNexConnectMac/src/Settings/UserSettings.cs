/*
 * Maps the settings interface onto NSUserDefaults.StandardUserDefaults, where each key holds one
 * dictionary whose values are all strings. Reading copies that dictionary into a string map. Every
 * write replaces the whole dictionary under the key and synchronizes at once.
 */
using System.Collections.Generic;
using System.Linq;
using Foundation;
using Newtonsoft.Json;
using fenlaNex.Connect.Core;

namespace fenlaNex.Connect.Mac.Settings
{
    /// <summary>
    /// Speichert die Einstellungen in den NSUserDefaults des Benutzers. Werte, die keine Zeichenketten
    /// sind, werden als JSON gespeichert.
    /// </summary>
    public class UserSettings : IUserSettingsWrapper
    {
        private readonly NSUserDefaults userDefaults = NSUserDefaults.StandardUserDefaults;

        public string MainConfigurationKey => "TelvenorFenlaNexIConnectMainConfiguration";

        public string PluginConfigurationKeyPrefix => "TelvenorFenlaNexIConnectPlugin_";

        public IDictionary<string, string> DictionaryForKey(string key)
        {
            var result = new Dictionary<string, string>();
            var dictionary = userDefaults.DictionaryForKey(key);
            if (dictionary != null)
            {
                foreach (var entryKey in dictionary.Keys)
                {
                    // Values come back as their text, so a value written as JSON is returned as
                    // the JSON text (42 reads as "42") and the caller must parse it.
                    result[entryKey.ToString()] = dictionary[entryKey]?.ToString();
                }
            }

            return result;
        }

        public void SetValueForKey(IDictionary<string, object> values, string key)
        {
            // Einträge ohne Wert werden nicht gespeichert und gelten beim Lesen als fehlend.
            var entries = values.Where(x => x.Value != null).ToList();
            // The as-string test stores strings unquoted; any other value becomes its JSON, e.g.
            // true becomes "true" and a list like [1,2] becomes "[1,2]".
            var objects = entries.Select(x => (NSObject)new NSString(x.Value as string ?? JsonConvert.SerializeObject(x.Value))).ToArray();
            var keys = entries.Select(x => (NSObject)new NSString(x.Key)).ToArray();

            // Keys absent from values are not merged with the old dictionary; they are gone after
            // this write.
            userDefaults.SetValueForKey(NSDictionary.FromObjectsAndKeys(objects, keys), new NSString(key));
            userDefaults.Synchronize();
        }

        public void SavePluginConfiguration(IDictionary<string, string> configuration, string key)
        {
            SetValueForKey(configuration.ToDictionary(x => x.Key, x => (object)x.Value), key);
        }
    }
}
