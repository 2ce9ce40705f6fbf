// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace ObjCRuntime
{
    public partial class Selector
    {
        public Selector(string name) { Name = name; }

        public string Name { get; }
    }
}
