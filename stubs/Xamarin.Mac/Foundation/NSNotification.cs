// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace Foundation
{
    public partial class NSNotification : NSObject
    {
        public string Name { get; private set; }

        public NSObject Object { get; private set; }

        public static NSNotification FromName(string name, NSObject obj) => new NSNotification { Name = name, Object = obj };
    }
}
