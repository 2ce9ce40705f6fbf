using System;
using System.Collections.Generic;

namespace fenlaNex.Connect.Core
{
    /// <summary>Die Anwendung gibt jedes geladene Plugin beim Beenden mit Dispose frei.</summary>
    public interface IPluginCommon : IDisposable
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
