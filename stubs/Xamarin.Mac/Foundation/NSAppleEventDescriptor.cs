// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace Foundation
{
    public partial class NSAppleEventDescriptor : NSObject
    {
    }
}
