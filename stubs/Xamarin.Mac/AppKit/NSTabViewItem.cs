// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;

namespace AppKit
{
    public partial class NSTabViewItem : NSObject
    {
        public string Label { get; set; } = "";

        public NSView View { get; set; } = new NSView();
    }
}
