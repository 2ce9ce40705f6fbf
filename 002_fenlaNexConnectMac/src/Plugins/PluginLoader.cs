using System;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Core.Transform;
using Zenlabex.Client.License;

namespace fenlaNex.Connect.Mac.Plugins
{
    /// <summary>
    /// Erzeugt die Plugins der Plugin-Quelle, deren Komponente die Lizenz enthält.
    /// </summary>
    public class PluginLoader
    {
        private readonly IPluginSource pluginSource;

        public PluginLoader(IPluginSource pluginSource)
        {
            this.pluginSource = pluginSource;
        }

        public event EventHandler<ImportDataReadyEventArgs> ImportDataReady;

        public event EventHandler<TransformDataReadyEventArgs> TransformDataReady;

        public void LoadPluginsByLicense(License license, PluginInvokerBase pluginInvoker)
        {
        }
    }
}
