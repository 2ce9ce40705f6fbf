/*
 * Covers the update path: replacing an installed bundle, comparing versions from Info.plist, the
 * reminder and password windows, the update checker's licence check, and whole update runs in
 * separate processes. Bundle builds a fake app bundle whose launcher only writes its arguments to
 * a file in the test's temporary home, so Started shows whether, and with which arguments, a new
 * app was launched. The window tests open a controller modally on a worker task and press buttons
 * found through the key window, which is why parallel test runs are turned off for the whole
 * assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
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

// the update windows close the key window: no other test may show a window meanwhile
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fenlaNex.Connect.Mac.Tests
{
    public class UpdateTests
    {
        const string App = "fenlaNex iConnect.app";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own NewHome value.
        /// </summary>
        readonly string tmp = NewHome();

        static UpdateTests()
        {
            var dir = new DirectoryInfo(Bin);
            // Walks up from the output directory until a stubs/macos folder appears. If none
            // exists up to the root, Parent becomes null and the loop throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "macos")))
            {
                dir = dir.Parent;
            }

            // Child processes started later inherit this variable.
            Environment.SetEnvironmentVariable("MACOS_STUBS_DIR", Path.Combine(dir.FullName, "stubs", "macos"));
        }

        /// <summary>An app bundle whose launcher only notes its arguments in tmp/started.</summary>
        string Bundle(string path, string version)
        {
            Directory.CreateDirectory(Path.Combine(path, "Contents", "MacOS"));
            // Sets the version by replacing every 1.0.0 in the template Info.plist taken from the
            // output directory.
            File.WriteAllText(Path.Combine(path, "Contents", "Info.plist"), File.ReadAllText(Path.Combine(Bin, "Info.plist")).Replace("1.0.0", version));
            var launcher = Path.Combine(path, "Contents", "MacOS", "fenlaNex.Connect.Mac");
            // The script overwrites started with all its arguments on one line. A launch without
            // arguments leaves an empty line, which Started trims to "".
            File.WriteAllText(launcher, $"#!/bin/sh\necho \"$@\" > '{tmp}/started'\n");
            // chmod is given up to five seconds so the launcher is executable before anything runs
            // it.
            Process.Start("chmod", $"+x '{launcher}'").WaitForExit(5000);
            return path;
        }

        /// <summary>
        /// Null when no launch was recorded within the polling time; otherwise the recorded
        /// arguments, trimmed.
        /// </summary>
        string Started() => Eventually(() => File.Exists(Path.Combine(tmp, "started"))) ? File.ReadAllText(Path.Combine(tmp, "started")).Trim() : null;

        [Fact]
        public void ReplaceAppCopiesFoldersOverTheInstalledApp()
        {
            var source = Bundle(Path.Combine(tmp, "neu", App), "1.1.0");
            var dest = Directory.CreateDirectory(Path.Combine(tmp, "alt", App, "Contents")).Parent.FullName;
            File.WriteAllText(Path.Combine(dest, "Contents", "Info.plist"), "alt");

            // On success, dest carries the 1.1.0 Info.plist in place of its earlier text.
            Assert.True(new AppReplacer().ReplaceApp(dest, source));
            Assert.Equal("1.1.0", VersionProvider.GetVersionByPropertyList(Path.Combine(dest, "Contents", "Info.plist")));
            // A missing source returns false.
            Assert.False(new AppReplacer().ReplaceApp(dest, Path.Combine(tmp, "fehlt")));
            // a subfolder that cannot be copied (a file stands in its place) fails the whole copy
            var blocked = Directory.CreateDirectory(Path.Combine(tmp, "blockiert", App, "Contents")).FullName;
            File.WriteAllText(Path.Combine(blocked, "MacOS"), "");
            Assert.False(new AppReplacer().ReplaceApp(Path.GetDirectoryName(blocked), source));
        }

        [Theory]
        [InlineData("1.1.0", "1.1.0.9", "1.1.0", true)]
        [InlineData(null, "1.1.0.9", "1.1.0.2", true)]
        [InlineData("1.1.0", null, "1.1.1", false)]
        [InlineData("2.1.0", null, "1.1.0", false)]
        [InlineData(null, null, "1.1.0", false)]
        public void ExtractedVersionIsDestVersionComparesMajorMinorBuildOfInfoPlist(string shortVersion, string bundleVersion, string destVersion, bool expected)
        {
            // The plist goes under tmp/App/Contents, and tmp is the folder passed to the method.
            var plist = Path.Combine(tmp, App, "Contents", "Info.plist");
            Directory.CreateDirectory(Path.GetDirectoryName(plist));
            File.WriteAllText(plist, "<plist><dict>" + (shortVersion == null ? "" : $"<key>CFBundleShortVersionString</key><string>{shortVersion}</string>")
                + (bundleVersion == null ? "" : $"<key>CFBundleVersion</key><string>{bundleVersion}</string>") + "</dict></plist>");

            var compare = typeof(UpdateHelper).GetMethod("ExtractedVersionIsDestVersion", BindingFlags.Instance | BindingFlags.NonPublic);
            // The private instance method takes the extracted folder and the target version.
            Assert.Equal(expected, compare.Invoke(new UpdateHelper(), new object[] { tmp, destVersion }));
        }

        /// <summary>
        /// Searches only direct subviews of the key window, and returns null while no window is
        /// key.
        /// </summary>
        static NSButton Button(string title) => NSApplication.SharedApplication.KeyWindow?.ContentView.Subviews.OfType<NSButton>().FirstOrDefault(b => b.Title == title);

        static string Texts() => string.Join(" ", NSApplication.SharedApplication.KeyWindow.ContentView.Subviews.OfType<NSTextField>().Select(t => t.StringValue));

        static void Press(string title)
        {
            Assert.True(Eventually(() => Button(title) != null), title);
            var button = Button(title);
            // The click runs on a pool thread and is not awaited.
            Task.Run(() => button.PerformClick(null));
        }

        static Task Modal(NSWindowController controller)
        {
            var window = controller.Window;
            // RunModalForWindow blocks until StopModal is called, so it runs on a task. Each test
            // wires OnClose to StopModal and waits on that task.
            var modal = Task.Run(() => NSApplication.SharedApplication.RunModalForWindow(window));
            // Waiting until this window is key keeps Button and Texts from reading another window.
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
                // The versions set on the controller appear in its text fields.
                Assert.Contains("von Ihrer Version 1.0.0 auf die Version 1.1.0", Texts());
                Press(button);
                // Completion of the task means the window closed through OnClose and StopModal.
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
                // An empty password brings up an alert with its own Ok button, which differs from
                // the window's OK only in case.
                Press("OK");
                Assert.True(Eventually(() => Button("Ok") != null));
                Assert.Contains("Das Passwort darf nicht leer sein.", Texts());
                Press("Ok");
                Assert.True(Eventually(() => Button("OK") != null));
                // OkClicked stays false after the refused attempt.
                Assert.False(window.OkClicked);

                window.Password = "geheim";
                Press("OK");
                Assert.True(modal.Wait(10000));
                Assert.True(window.OkClicked);
            }
        }

        [Fact]
        public void UpdateCheckWithoutLicenceAsksNothingAndLogsIt()
        {
            // A memory appender on the root logger at level All captures every message. Configured
            // is set to true on the repository as well.
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            var log = new MemoryAppender();
            root.AddAppender(log);
            root.Level = Level.All;
            ((Hierarchy)LogManager.GetRepository()).Configured = true;
            AppData.UpdateMode = UpdateMode.CheckForOnlyNotification;
            var invoker = new Plugins.PluginInvoker();
            using (var checker = new UpdateChecker(new Zenlabex.Client.Mac.Forms.LicenseManager(invoker.ClientName), invoker, FileVersionInfo.GetVersionInfo(typeof(AppDelegate).Assembly.Location)))
            {
                // A zero delay starts the check at once. Without a licence, the log line is the
                // only effect the test can observe.
                checker.BeginTimedUpdateCheck(TimeSpan.Zero);
                Assert.True(Eventually(() => log.GetEvents().Any(e => e.RenderedMessage.Contains("Keine gültige Lizenz"))));
            }

            root.RemoveAppender(log);
        }

        [Fact]
        public void UpdateLaunchStopsInitiatorReplacesBundleAndStartsIt()
        {
            var home = Path.Combine(tmp, "home");
            // The update bundle is placed in a subfolder named after the current version 1.0.0
            // inside the home's Update folder.
            Bundle(Path.Combine(home, "Telvenor", "fenlaNex #iConnect", "Update", "1.0.0", App), "1.1.0");
            var dest = Directory.CreateDirectory(Path.Combine(tmp, "Programme", App)).FullName;
            // The sleep process acts as the app that began the update. Its id goes into -pid, and
            // it is expected to have exited afterwards.
            using (var initiator = Process.Start("sleep", "60"))
            using (var app = new AppProcess(home, string.Format("-update -pid={0} -pass={1} -target='{2}'", initiator.Id, "geheim", dest)))
            {
                Assert.True(app.Ended());
                Assert.True(initiator.WaitForExit(5000));
                // Afterwards dest holds the 1.1.0 bundle, and the launcher was started with no
                // arguments.
                Assert.Equal("1.1.0", VersionProvider.GetVersionByPropertyList(Path.Combine(dest, "Contents", "Info.plist")));
                Assert.Equal("", Started());
            }
        }

        /// <summary>StartUpdate from the running app: a small program beside the app's exe in an installed bundle answers each dialog.
        /// A zip of another version is removed and downloaded again, which without a licence ends the update with an error.</summary>
        [Theory]
        [InlineData("1.1.0", "\\[window\\] Update installieren\n")]
        [InlineData("1.0.5", "\\[alert\\] Fehler: Es ist keine gültige Lizenz vorhanden. \\[Ok\\]\n")]
        public void StartUpdateWithZipWalksAlertWaitPasswordBackupAndStartsNewAppOfTheDestVersion(string zipVersion, string lastScreen)
        {
            var home = Path.Combine(tmp, "home");
            var update = Path.Combine(home, "Telvenor", "fenlaNex #iConnect", "Update");
            // The zip carries the row's version. 1.0.5 differs from the target 1.1.0, so that zip
            // is removed and downloaded again.
            var zipped = Bundle(Path.Combine(tmp, "zip", App), zipVersion);
            Directory.CreateDirectory(update);
            // made on Unix with an executable launcher, as on a Mac (Mono's ZipFile writes neither)
            var archive = Path.Combine(update, "Update.zip");
            // Reached by assembly-qualified name through reflection. Zipping the parent folder
            // makes the bundle the archive's top entry.
            Type.GetType("System.IO.Compression.ZipFile, System.IO.Compression.FileSystem, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
                .GetMethod("CreateFromDirectory", new[] { typeof(string), typeof(string) }).Invoke(null, new object[] { Path.GetDirectoryName(zipped), archive });
            var bytes = File.ReadAllBytes(archive);
            // The bound keeps both the four-byte read at i and the write at i+41 inside the array.
            // Every match of that 32-bit value, read little-endian, gets three bytes overwritten.
            for (var i = 0; i < bytes.Length - 42; i++)
            {
                if (BitConverter.ToInt32(bytes, i) == 0x02014b50)
                {
                    bytes[i + 5] = 3;
                    bytes[i + 40] = 0xED;
                    bytes[i + 41] = 0x81;
                }
            }

            // The patched bytes replace the archive on disk.
            File.WriteAllBytes(archive, bytes);

            // A fake installed bundle whose MacOS folder receives every file from the test output,
            // so the app's exe and its libraries sit beside try.exe.
            var macOS = Directory.CreateDirectory(Path.Combine(tmp, "Programme", App, "Contents", "MacOS")).FullName;
            foreach (var file in Directory.GetFiles(Bin))
            {
                File.Copy(file, Path.Combine(macOS, Path.GetFileName(file)));
            }

            // The helper program sets the download folder from its argument. Every 300 ms, on the
            // main thread, it fills any secure text field with a fixed password and clicks an Ok
            // or OK button, and it starts the update from 1.0.0 to 1.1.0.
            File.WriteAllText(Path.Combine(tmp, "try.cs"), @"using System.Linq; using System.Threading; using AppKit;
                namespace fenlaNex.Connect.Mac { class Try { static void Main(string[] a) {
                    NSApplication.Init();
                    AppDelegate.PluginInvoker = new Plugins.PluginInvoker();
                    App.AppData.UpdateDownloadFolder = a[0];
                    new Thread(() => { for (;;) { Thread.Sleep(300); NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
                        var views = NSApplication.SharedApplication.KeyWindow?.ContentView.Subviews ?? new NSView[0];
                        foreach (var field in views.OfType<NSSecureTextField>()) field.StringValue = ""Geheim #1"";
                        views.OfType<NSButton>().FirstOrDefault(b => b.Title == ""Ok"" || b.Title == ""OK"")?.PerformClick(null); }); } }) { IsBackground = true }.Start();
                    new Update.UpdateHelper().StartUpdate(""1.0.0"", ""1.1.0"", ""fenlaNex #iConnect""); } } }");
            // Only exit within sixty seconds is asserted, not the compiler's exit code.
            Assert.True(Process.Start("mcs", $"-out:\"{macOS}/try.exe\" -r:\"{macOS}/fenlaNex.Connect.Mac.exe\" -r:\"{macOS}/Xamarin.Mac.dll\" \"{tmp}/try.cs\"").WaitForExit(60000));

            // Passes the update folder as the argument, points HOME at the test home and captures
            // stdout.
            var info = new ProcessStartInfo("mono", $"try.exe \"{update}\"") { WorkingDirectory = macOS, UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["HOME"] = home;
            using (var run = Process.Start(info))
            {
                // Reading starts before the wait, so a full output pipe cannot stall the process.
                var screen = run.StandardOutput.ReadToEndAsync();
                Assert.True(run.WaitForExit(60000));
                // Both rows show a warning screen and then a wait screen; they differ only in the
                // last line.
                Assert.Matches("(?s)^\\[alert\\] Warnung: .* 1.0.0 auf die Version 1.1.0 .*\n\\[window\\] Bitte warten!\n" + lastScreen + "$", screen.Result);
                // For 1.1.0, the new app receives the runner's pid, the typed password and the
                // bundle path two levels above MacOS; for 1.0.5, nothing is launched.
                Assert.Equal(zipVersion == "1.1.0" ? $"-update -pid={run.Id} -pass=Geheim #1 -target={Path.GetDirectoryName(Path.GetDirectoryName(macOS))}" : null, Started());
            }

            // The backup of the installed bundle, including try.exe, exists only when the update
            // went through.
            Assert.Equal(zipVersion == "1.1.0", File.Exists(Path.Combine(home, "Telvenor", "fenlaNex #iConnect", "Backup", App, "Contents", "MacOS", "try.exe")));
            // No zip remains in the update folder in either row.
            Assert.Empty(Directory.GetFiles(update, "*.zip"));
        }
    }
}
