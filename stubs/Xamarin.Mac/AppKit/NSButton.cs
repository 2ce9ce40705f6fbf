// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace AppKit
{
    public partial class NSButton : NSControl
    {
        public string Title { get; set; } = "";
    }
}
