// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;

namespace AppKit
{
    public partial class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }

        public virtual void WillTerminate(NSNotification notification) { }
    }
}
