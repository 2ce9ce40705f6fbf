/*
 * Drives plugin loading, the import-to-export pipeline, the status menu and the configuration
 * windows against a live AppKit application, whose run loop the static constructor starts on a
 * background thread. Load resets the shared AppData plugin lists, builds a PluginInvoker from a
 * licence and wires the loader's events to the handlers the app itself uses. It then loads the
 * doubles from the test output directory and picks the first plugin of each kind as current. The
 * tests run off the UI thread and windows appear asynchronously, so Eventually polls for state and
 * Press waits for a button before clicking it on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.DataHandler;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Import;
using fenlaNex.Connect.Mac.Configuration;
using fenlaNex.Connect.Mac.Plugins;
using fenlaNex.Connect.Mac.Settings;
using Xunit;
using Zenlabex.Client.License;

namespace fenlaNex.Connect.Mac.Tests
{
    /// <summary>Behind the licence check: a licence built here, the plugins joined as AppDelegate.LoadPlugins joins them.</summary>
    [Collection("AppData")]
    public class PluginTests
    {
        /// <summary>The main thread with its run loop, as NSApplication.Main has it.</summary>
        static PluginTests()
        {
            // The signal is set after Init and before Run, because Run blocks for the life of the
            // thread. The wait gives up after ten seconds without failing.
            var ready = new ManualResetEventSlim();
            // IsBackground lets the test process end while the run loop is still spinning.
            new Thread(() => { NSApplication.Init(); ready.Set(); NSApplication.SharedApplication.Run(); }) { IsBackground = true }.Start();
            ready.Wait(10000);
        }

        /// <summary>
        /// Full type names, as the licence lists its components. Index 0 is the import double and
        /// index 1 the transform double.
        /// </summary>
        static readonly string[] All = { typeof(TestImport).FullName, typeof(TestTransform).FullName, typeof(TestExport).FullName, typeof(TestStandalone).FullName };

        static void Load(License license)
        {
            // AppData is static and shared by the whole collection, so without clearing, plugins
            // from an earlier Load would pile up in these lists.
            AppData.ImportPlugins.Clear();
            AppData.TransformPlugins.Clear();
            AppData.ExportPlugins.Clear();
            AppData.StandalonePlugins.Clear();
            // Stored in the static AppDelegate.PluginInvoker, so code that reads it there sees the
            // same invoker the loader receives.
            var invoker = AppDelegate.PluginInvoker = new PluginInvoker();
            invoker.SetAllowedComponents(license.Components);
            // Scans the directory of this test assembly for *.Tests.dll, which is where the
            // doubles are defined.
            var loader = new PluginLoader(new DirectoryPluginSource(Path.GetDirectoryName(typeof(TestPlugin).Assembly.Location), "*.Tests.dll"));
            // The app's handler is a non-public static method, so it is found by reflection and
            // bound into a delegate of the event's type.
            loader.ImportDataReady += (EventHandler<ImportDataReadyEventArgs>)typeof(AppDelegate).GetMethod("HandleImportDataReadyEvent", BindingFlags.NonPublic | BindingFlags.Static)
                .CreateDelegate(typeof(EventHandler<ImportDataReadyEventArgs>));
            // The current transform and export plugins are read when the event fires, not when the
            // handler is attached.
            loader.TransformDataReady += (sender, e) => TransformDataHandler.HandleTransformData(AppData.CurrentTransformPlugin, AppData.CurrentExportPlugin, invoker, e.Data);
            loader.LoadPluginsByLicense(license, invoker);
            // FirstOrDefault leaves the current plugin null when the licence allowed no plugin of
            // that kind.
            AppData.CurrentImportPlugin = AppData.ImportPlugins.FirstOrDefault();
            AppData.CurrentTransformPlugin = AppData.TransformPlugins.FirstOrDefault();
            AppData.CurrentExportPlugin = AppData.ExportPlugins.FirstOrDefault();
        }

        static string Names(IEnumerable<object> plugins) => string.Join(",", plugins.Select(x => x.GetType().Name));

        [Fact]
        public void LoadsOnlyLicensedPluginsSortedByKind()
        {
            // A licence for every component but the import double, so the expected string starts
            // with an empty segment where the import plugins would be.
            Load(new License(true, All.Skip(1)));
            Assert.Equal("|TestTransform|TestExport|TestStandalone", string.Join("|", Names(AppData.ImportPlugins), Names(AppData.TransformPlugins), Names(AppData.ExportPlugins), Names(AppData.StandalonePlugins)));
            Assert.True(AppDelegate.PluginInvoker.IsComponentAllowed(All[1]));
            Assert.False(AppDelegate.PluginInvoker.IsComponentAllowed(All[0]));
            // A licence built with false loads no transform plugin, even though it lists every
            // component.
            Load(new License(false, All));
            Assert.Empty(AppData.TransformPlugins);
        }

        [Theory]
        [InlineData(ExtendInsuranceDataMode.Always, true, true)]
        [InlineData(ExtendInsuranceDataMode.Always, false, true)]
        [InlineData(ExtendInsuranceDataMode.Never, true, false)]
        public void ImportReachesExportWithInsuranceDataByMode(ExtendInsuranceDataMode mode, bool card, bool inform)
        {
            Load(new License(true, All));
            AppData.ExtendInsuranceDataMode = mode;
            AppData.InformAboutImportData = AppData.InformAboutTransformData = inform;
            // Taken beforehand so the final assertion compares only the notifications added during
            // this test.
            var notifications = NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.Length;
            // Started only for the card rows. mono runs the card simulator from the output
            // directory so that the relative Data paths resolve.
            var virtualCard = card ? Process.Start(new ProcessStartInfo("mono", "VirtualCard.exe egk --pd Data/PD.xml --vd Data/VD.xml --gvd Data/GVD.xml")
                { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true }) : null;
            try
            {
                // until pcscd has noticed the card
                Assert.True(!card || Eventually(() => ExtendInsuranceDataFormRequester.ReadInsuranceData() != null));
                // Raised on a worker task so the test thread stays free to press the dialog
                // buttons while the import is still running.
                var import = Task.Run(() => ((TestImport)AppData.CurrentImportPlugin).Raise("HL7"));
                if (mode == ExtendInsuranceDataMode.Always)
                {
                    // Einlesen is pressed in both Always rows. Without a card, a further Ok button
                    // appears and must be pressed as well.
                    Press("Einlesen");
                    if (!card)
                    {
                        Press("Ok");
                    }
                }

                // Thirty seconds bound the whole pipeline; false means the import call never
                // returned.
                Assert.True(import.Wait(30000));
                var exported = ((TestExport)AppData.CurrentExportPlugin).Exported;
                Assert.StartsWith("HL7|Auftrag=4711", exported);
                // Card data reaches the export only with a card present and mode Always. For
                // example, mode Never with a card gives false on both sides.
                Assert.Equal(card && mode == ExtendInsuranceDataMode.Always, exported.Contains("<Vorname>Erika</Vorname>") && exported.Contains("|VD=<?xml"));
                // Expects exactly two new notifications when informing is on, and none when it is
                // off.
                Assert.Equal(inform ? 2 : 0, NSUserNotificationCenter.DefaultUserNotificationCenter.DeliveredNotifications.Length - notifications);
            }
            finally
            {
                if (virtualCard != null)
                {
                    // Runs even after a failed assertion, so the next row starts with no card
                    // process.
                    virtualCard.Kill();
                    virtualCard.WaitForExit();
                    // until pcscd sees the card removed
                    Thread.Sleep(1500);
                }
            }
        }

        [Fact]
        public void MenuItemsOfPluginsWithTheCapabilityJoinTheStatusMenu()
        {
            Load(new License(true, All));
            var clicked = 0;
            // The list covers an item with an action, a null entry, an item hidden by BeforeShow,
            // and a shown item whose submenu has one hidden child.
            var item = new List<PluginMenuItem> { new PluginMenuItem { Title = "A", Action = () => clicked++ }, null, new PluginMenuItem { Title = "B", BeforeShow = () => false },
                new PluginMenuItem { Title = "C", BeforeShow = () => true, SubItems = { new PluginMenuItem { Title = "C1" }, new PluginMenuItem { Title = "C2", BeforeShow = () => false } } } };
            ((TestPlugin)AppData.CurrentExportPlugin).MenuItems = item;
            AppData.CurrentStandalonePlugins.Clear();
            // Only the first standalone plugin is made current, and it gets the same list as the
            // export plugin; the expected menu still shows A and C once each.
            AppData.CurrentStandalonePlugins.Add(AppData.StandalonePlugins[0]);
            ((TestPlugin)AppData.StandalonePlugins[0]).MenuItems = item;
            var menu = new StatusBarMenu();
            // GetUninitializedObject runs no constructor, so no constructor-initialized instance
            // field of this AppDelegate is set when the private method is invoked.
            menu.GetAdditionalMenuItems += (sender, e) => e.Items = (NSMenuItem[])typeof(AppDelegate).GetMethod("GetAdditionalMenuItems", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(FormatterServices.GetUninitializedObject(typeof(AppDelegate)), null);
            // Opens the menu by calling its delegate directly, as if the user had clicked it.
            menu.Delegate.MenuWillOpen(menu);
            // The null entry becomes a separator and B is hidden, so C sits at index 4 when
            // separators are counted.
            Assert.Equal("Konfiguration...|-|A|-|C|-|Beenden", string.Join("|", menu.Items.Select(x => x.IsSeparatorItem ? "-" : x.Title)));
            Assert.Equal("C1", menu.Items[4].Submenu.Items.Single().Title);
            // Index 2 is item A, so its action runs and raises clicked to one.
            menu.PerformActionForItem(2);
            Assert.Equal(1, clicked);
        }

        [Fact]
        public void PluginSettingsRoundTripAndConfigurationWindowListsPlugins()
        {
            Load(new License(true, All));
            // Values are read back through a new TestExport instance below, which shows they are
            // stored under something the two instances share and not under the instance itself.
            var helper = new UserSettingsHelper(new UserSettings());
            var export = (TestExport)AppData.CurrentExportPlugin;
            export.Configuration["Pfad"] = "/tmp/x";
            helper.SavePluginConfiguration(export);
            helper.StorePluginRuntimeSetting(export, "Zuletzt", "4711");
            var standalone = AppData.StandalonePlugins[0];
            helper.StorePluginRuntimeSetting(standalone, "Zuletzt", "4711");
            var loaded = new TestExport();
            helper.LoadPluginConfiguration(loaded);
            Assert.Equal("/tmp/x", loaded.Configuration["Pfad"]);
            Assert.Equal("4711", helper.LoadPluginRuntimeSetting(loaded, "Zuletzt"));
            // For the standalone plugin the stored runtime setting reads back empty, so store
            // followed by load does not round-trip for it.
            Assert.Equal("", helper.LoadPluginRuntimeSetting(standalone, "Zuletzt"));

            using (var window = new MainConfigurationWindowController())
            {
                window.InitializeComponents(FileVersionInfo.GetVersionInfo(typeof(AppDelegate).Assembly.Location));
                Assert.Same(export, window.CurrentExportPlugin);
                // The export plugin's configure button ends in its ShowConfigureDialog, which is
                // counted in Dialogs.
                Button(window.Window.ContentView, "Export-Plugin konfigurieren...").PerformClick(null);
                Assert.Equal(1, export.Dialogs);
                // Cleared so that the standalone plugin can only become current through the
                // checkbox click in the list window.
                AppData.CurrentStandalonePlugins.Clear();
                Press("Standalone-Plugins...", window.Window.ContentView);
                Assert.True(Eventually(() => NSApplication.SharedApplication.KeyWindow?.Title == "Standalone-Plugins"));
                var table = NSApplication.SharedApplication.KeyWindow.ContentView.Subviews.OfType<NSTableView>().Single();
                // Row 0, column 0 holds a button titled with the plugin's name.
                var row = (NSButton)table.GetView(0, 0, true);
                Assert.Equal("TestStandalone", row.Title);
                row.PerformClick(null);
                table.SelectRow(0, false);
                // The configure press is counted in Dialogs below. Both presses run asynchronously
                // on the main thread, so the selection is checked by polling.
                Press("Konfigurieren...");
                Press("Schließen");
                Assert.True(Eventually(() => AppData.CurrentStandalonePlugins.FirstOrDefault() == standalone));
                Assert.Equal(1, ((TestPlugin)standalone).Dialogs);
            }
        }

        static bool Eventually(Func<bool> condition)
        {
            // Up to 100 tries with 100 ms sleeps, about ten seconds. The condition is then
            // evaluated once more, so the result reflects the latest state.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        /// <summary>
        /// Searches only direct subviews; a null view gives null through the conditional access.
        /// </summary>
        static NSButton Button(NSView view, string title) => view?.Subviews.OfType<NSButton>().FirstOrDefault(x => x.Title == title);

        /// <summary>Presses the button of the key window once it shows, on the main thread as the user would.</summary>
        static void Press(string title, NSView view = null)
        {
            NSButton button = null;
            // The button is assigned inside the lambda so the instance found there is reused. The
            // title serves as the failure message.
            Assert.True(Eventually(() => (button = Button(view ?? NSApplication.SharedApplication.KeyWindow?.ContentView, title)) != null), title);
            // BeginInvokeOnMainThread returns without waiting for the click, so callers poll for
            // its effects.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => button.PerformClick(null));
        }
    }
}
