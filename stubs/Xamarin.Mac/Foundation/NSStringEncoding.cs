// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace Foundation
{
    public enum NSStringEncoding : ulong
    {
        UTF8 = 4,
    }
}
