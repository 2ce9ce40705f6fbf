// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.IO;

namespace Foundation
{
    public partial class NSDictionary
    {
        /// <summary>Reads an XML property list; null when there is no file.</summary>
        public static NSDictionary FromFile(string path) => File.Exists(path) ? PropertyList.Read(path) : null;
    }
}
