// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Foundation
{
    /// <summary>Reads and writes XML property lists (dict, string; other values are read as their text).</summary>
    internal static class PropertyList
    {
        public static NSDictionary Read(string path)
        {
            var dict = File.Exists(path) ? XDocument.Load(path).Root?.Element("dict") : null;
            return dict == null ? new NSDictionary() : (NSDictionary)FromElement(dict);
        }

        public static void Write(string path, NSDictionary dictionary)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XDocumentType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
                new XElement("plist", new XAttribute("version", "1.0"), ToElement(dictionary))).Save(path);
        }

        private static NSObject FromElement(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "dict":
                    var result = new NSDictionary();
                    foreach (var key in element.Elements("key"))
                    {
                        var value = key.ElementsAfterSelf().FirstOrDefault();
                        if (value != null)
                        {
                            result.Items[new NSString(key.Value)] = FromElement(value);
                        }
                    }

                    return result;
                default:
                    // Arrays, numbers, booleans and dates come back as NSString of their text, not
                    // as typed values.
                    return new NSString(element.Value);
            }
        }

        /// <summary>
        /// Every value that is not a dictionary is written as a string element, so its plist type
        /// is lost.
        /// </summary>
        private static XElement ToElement(NSObject value) => value is NSDictionary dictionary
            ? new XElement("dict", dictionary.Items.SelectMany(i => new[] { new XElement("key", i.Key.ToString()), ToElement(i.Value) }))
            : new XElement("string", value?.ToString());
    }
}
