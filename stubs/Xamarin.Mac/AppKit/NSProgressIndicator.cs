// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;

namespace AppKit
{
    public partial class NSProgressIndicator : NSView
    {
        public bool Indeterminate { get; set; }

        public bool UsesThreadedAnimation { get; set; }

        public void StartAnimation(NSObject sender) { }

        public void StopAnimation(NSObject sender) { }
    }
}
