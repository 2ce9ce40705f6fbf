// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using Foundation;

namespace AppKit
{
    public partial class NSResponder : NSObject
    {
        public NSResponder() { }

        public NSResponder(IntPtr handle) { }

        public virtual void KeyDown(NSEvent theEvent) { }
    }
}
