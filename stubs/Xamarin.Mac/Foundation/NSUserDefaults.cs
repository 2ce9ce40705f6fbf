// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.IO;

namespace Foundation
{
    /// <summary>Persists at once to ~/Library/Preferences/&lt;bundle identifier&gt;.plist (XML property list).</summary>
    public partial class NSUserDefaults : NSObject
    {
        private static NSUserDefaults standard;
        private readonly string path;
        private readonly NSDictionary values;

        private NSUserDefaults(string path)
        {
            this.path = path;
            values = PropertyList.Read(path);
        }

        public static NSUserDefaults StandardUserDefaults => standard ?? (standard = new NSUserDefaults(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Preferences",
            (NSBundle.MainBundle.BundleIdentifier ?? AppDomain.CurrentDomain.FriendlyName) + ".plist")));

        public NSDictionary DictionaryForKey(string key) => values[key] as NSDictionary;

        public void SetValueForKey(NSObject value, NSString key)
        {
            lock (values)
            {
                values.Items[key] = value;
                // Writes the whole file on every set. macOS NSUserDefaults saves later on its own,
                // not at each call.
                Synchronize();
            }
        }

        public bool Synchronize()
        {
            lock (values)
            {
                PropertyList.Write(path, values);
                return true;
            }
        }
    }
}
