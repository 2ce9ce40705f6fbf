// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;

namespace AppKit
{
    public delegate bool NSObjectPredicate(NSObject sender);
}
