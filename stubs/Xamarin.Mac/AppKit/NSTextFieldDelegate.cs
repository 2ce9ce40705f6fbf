// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public partial class NSTextFieldDelegate : NSObject
    {
        public virtual void EditingBegan(NSNotification notification) { }

        public virtual void Changed(NSNotification notification) { }

        public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector) => false;
    }
}
