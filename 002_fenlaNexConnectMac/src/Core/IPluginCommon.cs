using System.Collections.Generic;

namespace fenlaNex.Connect.Core
{
    public interface IPluginCommon
    {
        string Name { get; }

        PluginCapabilities Capabilities { get; }

        bool IsRunning { get; }

        void Start(PluginInvokerBase invoker);

        void Shutdown();

        /// <summary>Ein Eintrag null steht für eine Trennlinie.</summary>
        IEnumerable<PluginMenuItem> GetMenuItems();

        IDictionary<string, string> GetConfiguration();

        void SetConfiguration(IDictionary<string, string> configuration);

        void ShowConfigureDialog();
    }
}
