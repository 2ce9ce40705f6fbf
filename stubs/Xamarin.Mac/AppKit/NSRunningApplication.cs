// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    /// <summary>Running applications are known from pid files in the temp folder
    /// (macos-stub-running/&lt;bundle identifier&gt;/&lt;pid&gt;), written by NSApplication.Init; only live pids count.</summary>
    public partial class NSRunningApplication : NSObject
    {
        private NSRunningApplication(string bundleIdentifier, int processIdentifier)
        {
            BundleIdentifier = bundleIdentifier;
            ProcessIdentifier = processIdentifier;
        }

        public string BundleIdentifier { get; }

        public int ProcessIdentifier { get; }

        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
        {
            var folder = Folder(bundleIdentifier);
            if (!Directory.Exists(folder))
            {
                return new NSRunningApplication[0];
            }

            return Directory.GetFiles(folder).Select(Path.GetFileName).Where(f => int.TryParse(f, out _)).Select(int.Parse)
                .Where(pid => Directory.Exists("/proc/" + pid)).Select(pid => new NSRunningApplication(bundleIdentifier, pid)).ToArray();
        }

        internal static void RegisterCurrent()
        {
            var bundleIdentifier = NSBundle.MainBundle.BundleIdentifier;
            if (string.IsNullOrEmpty(bundleIdentifier))
            {
                return;
            }

            var file = Path.Combine(Folder(bundleIdentifier), NSProcessInfo.ProcessInfo.ProcessIdentifier.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, string.Join(" ", NSProcessInfo.ProcessInfo.Arguments));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(file);
        }

        private static string Folder(string bundleIdentifier) => Path.Combine(Path.GetTempPath(), "macos-stub-running", bundleIdentifier ?? "");
    }
}
