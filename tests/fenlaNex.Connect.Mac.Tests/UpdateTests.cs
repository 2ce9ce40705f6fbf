using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.Update;
using fenlaNex.Connect.Mac.Update;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;
using static fenlaNex.Connect.Mac.Tests.AppProcess;

// the update windows close the key window and the checks read AppData: no other test may show windows meanwhile
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fenlaNex.Connect.Mac.Tests
{
    public class UpdateTests
    {
        const string App = "fenlaNex iConnect.app";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly string tmp = NewHome();

        static UpdateTests()
        {
            var dir = new DirectoryInfo(Bin);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "macos")))
            {
                dir = dir.Parent;
            }

            Environment.SetEnvironmentVariable("MACOS_STUBS_DIR", Path.Combine(dir.FullName, "stubs", "macos"));
        }

        /// <summary>An app bundle whose launcher only notes its arguments in tmp/started.</summary>
        string Bundle(string path, string version)
        {
            Directory.CreateDirectory(Path.Combine(path, "Contents", "MacOS"));
            File.WriteAllText(Path.Combine(path, "Contents", "Info.plist"), File.ReadAllText(Path.Combine(Bin, "Info.plist")).Replace("1.0.0", version));
            var launcher = Path.Combine(path, "Contents", "MacOS", "fenlaNex.Connect.Mac");
            File.WriteAllText(launcher, $"#!/bin/sh\necho \"$@\" > '{tmp}/started'\n");
            Process.Start("chmod", $"+x '{launcher}'").WaitForExit(5000);
            return path;
        }

        string Started() => Eventually(() => File.Exists(Path.Combine(tmp, "started"))) ? File.ReadAllText(Path.Combine(tmp, "started")).Trim() : null;

        [Fact]
        public void ReplaceAppCopiesFoldersOverTheInstalledApp()
        {
            var source = Bundle(Path.Combine(tmp, "neu", App), "1.1.0");
            var dest = Directory.CreateDirectory(Path.Combine(tmp, "alt", App, "Contents")).Parent.FullName;
            File.WriteAllText(Path.Combine(dest, "Contents", "Info.plist"), "alt");

            Assert.True(new AppReplacer().ReplaceApp(dest, source));
            Assert.Equal("1.1.0", VersionProvider.GetVersionByPropertyList(Path.Combine(dest, "Contents", "Info.plist")));
            Assert.True(File.Exists(Path.Combine(dest, "Contents", "MacOS", "fenlaNex.Connect.Mac")));
            Assert.False(new AppReplacer().ReplaceApp(dest, Path.Combine(tmp, "fehlt")));
        }

        [Theory]
        [InlineData("1.1.0", "1.1.0.9", "1.1.0", true)]
        [InlineData(null, "1.1.0.9", "1.1.0.2", true)]
        [InlineData("1.1.0", null, "1.1.1", false)]
        [InlineData("2.1.0", null, "1.1.0", false)]
        [InlineData(null, null, "1.1.0", false)]
        public void ExtractedVersionIsDestVersionComparesMajorMinorBuildOfInfoPlist(string shortVersion, string bundleVersion, string destVersion, bool expected)
        {
            var plist = Path.Combine(tmp, App, "Contents", "Info.plist");
            Directory.CreateDirectory(Path.GetDirectoryName(plist));
            File.WriteAllText(plist, "<plist><dict>" + (shortVersion == null ? "" : $"<key>CFBundleShortVersionString</key><string>{shortVersion}</string>")
                + (bundleVersion == null ? "" : $"<key>CFBundleVersion</key><string>{bundleVersion}</string>") + "</dict></plist>");

            var compare = typeof(UpdateHelper).GetMethod("ExtractedVersionIsDestVersion", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(expected, compare.Invoke(new UpdateHelper(), new object[] { tmp, destVersion }));
            Assert.False((bool)compare.Invoke(new UpdateHelper(), new object[] { Path.Combine(tmp, App), destVersion }));
        }

        static NSButton Button(string title) => NSApplication.SharedApplication.KeyWindow?.ContentView.Subviews.OfType<NSButton>().FirstOrDefault(b => b.Title == title);

        static string Texts() => string.Join(" ", NSApplication.SharedApplication.KeyWindow.ContentView.Subviews.OfType<NSTextField>().Select(t => t.StringValue));

        static void Press(string title)
        {
            Assert.True(Eventually(() => Button(title) != null), title);
            var button = Button(title);
            Task.Run(() => button.PerformClick(null));
        }

        static Task Modal(NSWindowController controller, EventHandler onClose = null)
        {
            var window = controller.Window;
            var modal = Task.Run(() => NSApplication.SharedApplication.RunModalForWindow(window));
            Assert.True(Eventually(() => NSApplication.SharedApplication.KeyWindow == window));
            return modal;
        }

        [Theory]
        [InlineData("Update starten", true)]
        [InlineData("Später erinnern", false)]
        public void ReminderShowsVersionsAndTellsWhetherToStartTheUpdate(string button, bool startUpdate)
        {
            using (var reminder = new UpdateReminderWindowController { CurrentVersion = "1.0.0", DestVersion = "1.1.0" })
            {
                reminder.OnClose += (sender, e) => NSApplication.SharedApplication.StopModal();
                var modal = Modal(reminder);
                Assert.Contains("von Ihrer Version 1.0.0 auf die Version 1.1.0", Texts());
                Press(button);
                Assert.True(modal.Wait(10000));
                Assert.Equal(startUpdate, reminder.StartUpdateResult);
            }
        }

        [Fact]
        public void PasswordWindowRefusesAnEmptyPassword()
        {
            using (var window = new UserPasswordWindowController())
            {
                window.OnClose += (sender, e) => NSApplication.SharedApplication.StopModal();
                var modal = Modal(window);
                Press("OK");
                Assert.True(Eventually(() => Button("Ok") != null));
                Assert.Contains("Das Passwort darf nicht leer sein.", Texts());
                Press("Ok");
                Assert.True(Eventually(() => Button("OK") != null));
                Assert.False(window.OkClicked);

                window.Password = "geheim";
                Press("OK");
                Assert.True(modal.Wait(10000));
                Assert.True(window.OkClicked);
            }
        }

        [Theory]
        [InlineData(UpdateMode.CheckForOnlyNotification, true)]
        [InlineData(UpdateMode.DisableAutomaticUpdateChecking, false)]
        public void UpdateCheckWithoutLicenceAsksNothingAndLogsIt(UpdateMode mode, bool logged)
        {
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            var log = new MemoryAppender();
            root.AddAppender(log);
            root.Level = Level.All;
            ((Hierarchy)LogManager.GetRepository()).Configured = true;
            AppData.UpdateMode = mode;
            var invoker = new Plugins.PluginInvoker();
            using (var checker = new UpdateChecker(new Zenlabex.Client.Mac.Forms.LicenseManager(invoker.ClientName), invoker, FileVersionInfo.GetVersionInfo(typeof(AppDelegate).Assembly.Location)))
            {
                checker.BeginTimedUpdateCheck(TimeSpan.Zero);
                Func<bool> noLicence = () => log.GetEvents().Any(e => e.RenderedMessage.Contains("Keine gültige Lizenz"));
                Assert.Equal(logged, logged ? Eventually(noLicence) : Task.Delay(2000).ContinueWith(_ => noLicence()).Result);
            }

            root.RemoveAppender(log);
            Assert.DoesNotContain(log.GetEvents(), e => e.Level >= Level.Error);
        }

        [Fact]
        public void UpdateLaunchStopsInitiatorReplacesBundleAndStartsIt()
        {
            var home = Path.Combine(tmp, "home");
            Bundle(Path.Combine(home, "Telvenor", "fenlaNex #iConnect", "Update", "1.0.0", App), "1.1.0");
            var dest = Directory.CreateDirectory(Path.Combine(tmp, "Programme", App)).FullName;
            using (var initiator = Process.Start("sleep", "60"))
            using (var app = new AppProcess(home, string.Format("-update -pid={0} -pass={1} -target='{2}'", initiator.Id, "geheim", dest)))
            {
                Assert.True(app.Ended());
                Assert.True(initiator.WaitForExit(5000));
                Assert.Equal("1.1.0", VersionProvider.GetVersionByPropertyList(Path.Combine(dest, "Contents", "Info.plist")));
                Assert.Equal("", Started());
            }
        }
    }
}
