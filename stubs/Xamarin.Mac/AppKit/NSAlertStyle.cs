// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace AppKit
{
    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Critical = 2,
    }
}
