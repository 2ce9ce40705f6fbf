// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Linq;
using Foundation;

namespace AppKit
{
    /// <summary>The general pasteboard lives in this process only.</summary>
    public partial class NSPasteboard : NSObject
    {
        private NSPasteboardItem item = new NSPasteboardItem();

        public static string NSPasteboardTypeString { get; } = "public.utf8-plain-text";

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public NSPasteboardItem[] PasteboardItems => item.Values.Any() ? new[] { item } : new NSPasteboardItem[0];

        public long ClearContents()
        {
            item = new NSPasteboardItem();
            return 0;
        }

        public bool SetStringForType(string str, string type)
        {
            item.Values[type] = str;
            return true;
        }

        public string GetStringForType(string type) => item.Values.TryGetValue(type, out var value) ? value : null;
    }
}
