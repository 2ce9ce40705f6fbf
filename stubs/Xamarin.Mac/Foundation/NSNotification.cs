// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace Foundation
{
    public partial class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj)
        {
            Name = name;
            Object = obj;
        }

        public string Name { get; }

        public NSObject Object { get; }

        public static NSNotification FromName(string name, NSObject obj) => new NSNotification(name, obj);
    }
}
