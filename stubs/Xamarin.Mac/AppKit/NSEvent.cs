// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;

namespace AppKit
{
    public partial class NSEvent : NSObject
    {
        public NSEventType Type { get; private set; }

        public ushort KeyCode { get; private set; }

        public NSEventModifierMask ModifierFlags { get; private set; }

        /// <summary>A key event (without the window location, time and graphics context of AppKit's factory).</summary>
        public static NSEvent KeyEvent(NSEventType type, NSEventModifierMask flags, ushort code) =>
            new NSEvent { Type = type, ModifierFlags = flags, KeyCode = code };
    }
}
