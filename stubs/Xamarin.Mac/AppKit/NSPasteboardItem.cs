// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public partial class NSPasteboardItem : NSObject
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
    }
}
