// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;

namespace AppKit
{
    public partial class NSEvent : NSObject
    {
        public ushort KeyCode { get; internal set; }

        public NSEventModifierMask ModifierFlags { get; internal set; }

        public string Characters { get; internal set; }
    }
}
