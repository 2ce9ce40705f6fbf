using System.Collections.Generic;

namespace fenlaNex.Connect.Core
{
    public interface IUserSettingsWrapper
    {
        string MainConfigurationKey { get; }

        string PluginConfigurationKeyPrefix { get; }

        /// <summary>Ein fehlendes Dictionary wird als leeres geliefert.</summary>
        IDictionary<string, string> DictionaryForKey(string key);

        void SetValueForKey(IDictionary<string, object> values, string key);

        void SavePluginConfiguration(IDictionary<string, string> configuration, string key);
    }
}
