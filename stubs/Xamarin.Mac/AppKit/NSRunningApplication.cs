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
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier)
        {
            var folder = Folder(bundleIdentifier);
            if (!Directory.Exists(folder))
            {
                return new NSRunningApplication[0];
            }

            return Directory.GetFiles(folder).Where(IsLive).Select(f => new NSRunningApplication()).ToArray();
        }

        /// <summary>The pid still runs the program (exe name) recorded in the file (pids are reused); files of ended programs are removed.</summary>
        private static bool IsLive(string file)
        {
            try
            {
                var commandLine = "/proc/" + Path.GetFileName(file) + "/cmdline";
                if (File.Exists(commandLine) && File.ReadAllText(commandLine).Contains(File.ReadAllText(file)))
                {
                    return true;
                }

                File.Delete(file);
            }
            catch (IOException)
            {
                // ended meanwhile, its file removed by another instance
            }

            return false;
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
            File.WriteAllText(file, Path.GetFileName(NSProcessInfo.ProcessInfo.Arguments[0]));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(file);
        }

        private static string Folder(string bundleIdentifier) => Path.Combine(Path.GetTempPath(), "macos-stub-running", bundleIdentifier ?? "");
    }
}
