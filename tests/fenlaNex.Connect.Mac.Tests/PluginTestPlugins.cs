/*
 * Minimal plugin doubles, one for each kind the loader sorts plugins into. The shared base keeps
 * its state in public fields, so a test can set menu items and configuration and can read how
 * often the configure dialog was opened. Each subclass adds only the hook for its own kind. The
 * import double raises its event with one fixed field, the transform double flattens data into one
 * line and raises its own event, and the export double stores what it receives, so a test can
 * follow data from import to export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Core.Standalone;
using fenlaNex.Connect.Core.Transform;

namespace fenlaNex.Connect.Mac.Tests
{
    /// <summary>Plugins of the tests' own, found in this assembly by DirectoryPluginSource.</summary>
    public abstract class TestPlugin : IPluginCommon
    {
        /// <summary>
        /// The runtime class name, so each subclass reports its own name and not the base name.
        /// </summary>
        public string Name => GetType().Name;
        public virtual PluginCapabilities Capabilities => PluginCapabilities.Configuration | PluginCapabilities.MenuItems | PluginCapabilities.HasSettings;
        public bool IsRunning { get; private set; }
        public void Start(PluginInvokerBase invoker) => IsRunning = true;
        public void Shutdown() => IsRunning = false;
        public List<PluginMenuItem> MenuItems;
        public IEnumerable<PluginMenuItem> GetMenuItems() => MenuItems;
        public IDictionary<string, string> Configuration = new Dictionary<string, string>();
        public IDictionary<string, string> GetConfiguration() => Configuration;
        public void SetConfiguration(IDictionary<string, string> configuration) => Configuration = configuration;
        public int Dialogs;
        public void ShowConfigureDialog() => Dialogs++;
        public void Dispose() { }
    }

    public class TestImport : TestPlugin, IImportPlugin
    {
        public event EventHandler<ImportDataReadyEventArgs> ImportDataReady;
        /// <summary>
        /// Every call builds the same one-entry payload, Auftrag=4711, which the export assertions
        /// look for.
        /// </summary>
        public void Raise(string command) => ImportDataReady(this, new ImportDataReadyEventArgs(new Dictionary<string, string> { { "Auftrag", "4711" } }, command));
    }

    /// <summary>Writes "command|key=value|..." sorted by key.</summary>
    public class TestTransform : TestPlugin, ITransformPlugin
    {
        public event EventHandler<TransformDataReadyEventArgs> TransformDataReady;
        /// <summary>
        /// The command always comes first, then the pairs ordered by key. For example, data {b=2,
        /// a=1} with command HL7 gives "HL7|a=1|b=2".
        /// </summary>
        public void Transform(IDictionary<string, string> data, string command) =>
            TransformDataReady(this, new TransformDataReadyEventArgs(string.Join("|", new[] { command }.Concat(data.OrderBy(x => x.Key).Select(x => x.Key + "=" + x.Value)))));
    }

    public class TestExport : TestPlugin, IExportPlugin
    {
        public string Exported;
        public void Export(string data) => Exported = data;
    }

    public class TestStandalone : TestPlugin, IStandalonePlugin
    {
        /// <summary>
        /// Leaves out MenuItems and HasSettings from the base flags, keeping only Configuration.
        /// </summary>
        public override PluginCapabilities Capabilities => PluginCapabilities.Configuration;
    }
}
