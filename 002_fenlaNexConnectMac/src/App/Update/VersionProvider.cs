using Foundation;

namespace fenlaNex.Connect.App.Update
{
    public static class VersionProvider
    {
        /// <summary>Liefert die Version aus der Info.plist eines App-Bundles.</summary>
        public static string GetVersionByPropertyList(string propertyListPath)
        {
            var propertyList = NSDictionary.FromFile(propertyListPath);
            return (propertyList?["CFBundleShortVersionString"] ?? propertyList?["CFBundleVersion"])?.ToString();
        }
    }
}
