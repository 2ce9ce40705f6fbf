namespace fenlaNex.Connect.App.Update
{
    public static class VersionProvider
    {
        /// <summary>Liefert die Version aus der Info.plist eines App-Bundles.</summary>
        public static string GetVersionByPropertyList(string propertyListPath)
        {
            return null;
        }
    }
}
