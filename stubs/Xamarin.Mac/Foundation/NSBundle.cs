// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.IO;

namespace Foundation
{
    /// <summary>The main bundle is the folder of the exe; its Info.plist lies beside the exe.</summary>
    public partial class NSBundle : NSObject
    {
        private static NSBundle mainBundle;
        private readonly NSDictionary infoDictionary;

        private NSBundle(string path)
        {
            BundlePath = path;
            infoDictionary = PropertyList.Read(Path.Combine(path, "Info.plist"));
        }

        public static NSBundle MainBundle => mainBundle ?? (mainBundle = new NSBundle(AppDomain.CurrentDomain.BaseDirectory));

        public string BundlePath { get; }

        public string BundleIdentifier => ObjectForInfoDictionary("CFBundleIdentifier")?.ToString();

        public NSObject ObjectForInfoDictionary(string key) => infoDictionary[key];
    }
}
