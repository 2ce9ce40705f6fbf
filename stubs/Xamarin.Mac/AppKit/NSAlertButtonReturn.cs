// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace AppKit
{
    public enum NSAlertButtonReturn : long
    {
        First = 1000,
    }
}
