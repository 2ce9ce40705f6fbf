/*
 * Starts the built app as a child process and checks it through the lines it prints. A second
 * start in the same home is refused while the first runs. A -trigger start publishes its arguments
 * on the plugin IPC socket before ending. The configuration window stores settings in the home's
 * Preferences and adds or removes a LaunchAgents entry for starting at login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using fenlaNex.Connect.Mac.Plugins;
using NetMQ;
using NetMQ.Sockets;
using Xunit;

namespace fenlaNex.Connect.Mac.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartShowsStatusMenuAndLicenceWizardSecondStartEndsQuitEnds()
        {
            var home = AppProcess.NewHome();
            // Both instances share one home, so the second finds the first running and shows an
            // alert.
            using (var app = new AppProcess(home))
            {
                Assert.Equal("[statusmenu] fenlaNex #iConnect: Konfiguration... | Beenden", app.WaitFor("[statusmenu]"));
                using (var second = new AppProcess(home))
                {
                    Assert.Contains("fenlaNex #iConnect läuft bereits", second.WaitFor("[alert]"));
                    second.Press("Ok");
                    Assert.True(second.Ended());
                }

                // The first instance still opens the wizard; cancelling it and choosing Beenden
                // ends the app.
                app.WaitFor("[window] Lizenz anfordern");
                app.Press("Abbrechen", "Beenden");
                Assert.True(app.Ended());
            }
        }

        [Fact]
        public void TriggerStartPublishesToSubscriberAndEnds()
        {
            using (var subscriber = new SubscriberSocket())
            {
                // AppendClientHash gives the same IPC endpoint the app publishes on.
                subscriber.Connect(new PluginInvoker().AppendClientHash("ipc://myIpcConnectionFor"));
                // Any topic is taken, since the first frame is the hash, which changes every
                // start.
                subscriber.SubscribeToAnyTopic();
                // Every start delivers, its frames are sent before the process ends; a lost frame shows only now and then, so five starts.
                for (var i = 0; i < 5; i++)
                {
                    var hash = Guid.NewGuid().ToString("N");
                    List<string> frames = null;
                    using (var app = new AppProcess(AppProcess.NewHome(), $"-trigger {hash} 4711 Muster"))
                    {
                        // The subscriber connected before the app starts, so it is not a late
                        // joiner. TryReceive waits up to ten seconds and leaves frames null if
                        // nothing comes.
                        subscriber.TryReceiveMultipartStrings(TimeSpan.FromSeconds(10), ref frames);
                        Assert.True(app.Ended());
                    }

                    // The frames are the hash, then each argument in order, then go!.
                    Assert.Equal(new[] { hash, "4711", "Muster", "go!" }, frames);
                }
            }
        }

        [Fact]
        public void ConfigurationIsStoredKeptAfterRestartAndManagesAutoStart()
        {
            var home = AppProcess.NewHome();
            // The LaunchAgents plist is the auto-start entry; its presence on disk shows AutoStart
            // was stored.
            var entry = Path.Combine(home, "Library", "LaunchAgents", "de.telvenor.fenlanex.connect.mac.plist");
            using (var app = AppProcess.Started(home))
            {
                app.Press("Konfiguration...");
                app.WaitFor("[window] fenlaNex #iConnect 1.0.0 - Konfiguration");
                // Toggles both options and opens the log folder, which the app prints as a
                // workspace open line under the home.
                app.Press("Beim Anmelden automatisch starten", "Über Importdaten informieren", "Log-Verzeichnis öffnen");
                Assert.Equal($"[workspace] open {home}/Telvenor/fenlaNex #iConnect/Log", app.WaitFor("[workspace]"));
                app.Press("Standalone-Plugins...");
                app.WaitFor("[window] Standalone-Plugins");
                // Schließen closes the plugins window and OK stores the configuration; the entry
                // may appear a little later, hence Eventually.
                app.Press("Schließen", "OK");
                Assert.True(AppProcess.Eventually(() => File.Exists(entry)));
                app.Press("Beenden");
                Assert.True(app.Ended());
            }

            using (var app = AppProcess.Started(home))
            {
                // OK on the restarted app's window stores what it shows: the entry stays only if AutoStart was shown on.
                app.Press("Konfiguration...", "OK", "Konfiguration...");
                // Waits for the reopened window before checking that the entry survived the first
                // OK.
                app.WaitFor("Konfiguration");
                Assert.True(File.Exists(entry));
                // Turning auto start off and confirming removes the entry.
                app.Press("Beim Anmelden automatisch starten", "OK", "Beenden");
                Assert.True(app.Ended());
                Assert.False(File.Exists(entry));
            }

            // The notice turned off in the first run must still be stored, as the string False.
            var stored = File.ReadAllText(Path.Combine(home, "Library", "Preferences", "de.telvenor.fenlanex.connect.mac.plist"));
            Assert.Matches(new Regex(@"InformAboutImportData</key>\s*<string>False<"), stored);
        }
    }
}
