// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.Diagnostics;

namespace Foundation
{
    public partial class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        /// <summary>As on macOS: the program's path first, then its arguments.</summary>
        public string[] Arguments => Environment.GetCommandLineArgs();

        public int ProcessIdentifier => Process.GetCurrentProcess().Id;

        public string OperatingSystemVersionString => $"Version {Environment.OSVersion.Version} (Build {Environment.OSVersion.Platform})";
    }
}
