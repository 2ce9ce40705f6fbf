/*
 * For each call it walks the source's types once, skips the unlicensed ones and creates the rest
 * through their parameterless constructor. Each plugin is then added to every AppData list whose
 * interface it implements. The data-ready events of import and transform plugins are re-raised
 * through the invoker on the main thread, so subscribers of this loader's ImportDataReady and
 * TransformDataReady get them there without handling threads themselves.
 */
using System;
using fenlaNex.Connect.App;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Core.Standalone;
using fenlaNex.Connect.Core.Transform;
using log4net;
using Zenlabex.Client.License;

namespace fenlaNex.Connect.Mac.Plugins
{
    /// <summary>
    /// Erzeugt die Plugins der Plugin-Quelle, deren Komponente die Lizenz enthält.
    /// Die Komponente eines Plugins ist der vollständige Name seiner Klasse.
    /// </summary>
    public class PluginLoader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PluginLoader));

        private readonly IPluginSource pluginSource;

        public PluginLoader(IPluginSource pluginSource)
        {
            this.pluginSource = pluginSource;
        }

        public event EventHandler<ImportDataReadyEventArgs> ImportDataReady;

        public event EventHandler<TransformDataReadyEventArgs> TransformDataReady;

        /// <summary>
        /// Sortiert die erzeugten Plugins in die Listen von AppData; ihre Daten werden auf dem Hauptthread weitergereicht.
        /// </summary>
        public void LoadPluginsByLicense(License license, PluginInvokerBase pluginInvoker)
        {
            foreach (var type in pluginSource.GetPluginTypes())
            {
                // An invalid licence skips every type. A valid one keeps a type only if its full
                // name, e.g. a class "Vendor.Csv.CsvImport", is listed exactly as a component.
                if (!license.IsValid || !license.Components.Contains(type.FullName))
                {
                    Log.Info($"Plugin '{type.FullName}' ist nicht lizenziert.");
                    continue;
                }

                // Activator.CreateInstance needs a public parameterless constructor; a type
                // without one throws here and stops the types not yet visited.
                var plugin = (IPluginCommon)Activator.CreateInstance(type);
                Log.Info($"Plugin '{plugin.Name}' geladen.");

                // These checks are not exclusive: a plugin implementing both IImportPlugin and
                // IExportPlugin is added to both lists.
                if (plugin is IImportPlugin importPlugin)
                {
                    // The handler reads ImportDataReady only when the plugin raises its event, so
                    // handlers added to this loader after loading still receive the data.
                    importPlugin.ImportDataReady += (sender, e) => pluginInvoker.InvokeOnMainThread(() => ImportDataReady?.Invoke(sender, e));
                    AppData.ImportPlugins.Add(importPlugin);
                }

                if (plugin is ITransformPlugin transformPlugin)
                {
                    transformPlugin.TransformDataReady += (sender, e) => pluginInvoker.InvokeOnMainThread(() => TransformDataReady?.Invoke(sender, e));
                    AppData.TransformPlugins.Add(transformPlugin);
                }

                if (plugin is IExportPlugin exportPlugin)
                {
                    AppData.ExportPlugins.Add(exportPlugin);
                }

                if (plugin is IStandalonePlugin standalonePlugin)
                {
                    AppData.StandalonePlugins.Add(standalonePlugin);
                }
            }
        }
    }
}
