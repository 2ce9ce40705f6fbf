// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using Foundation;

namespace AppKit
{
    public partial class NSWindow : NSResponder
    {
        internal string ScreenLine;

        public NSWindow() : this(IntPtr.Zero) { }

        public NSWindow(IntPtr handle) : base(handle)
        {
            ContentView = new NSView();
        }

        public NSWindow(NSCoder coder) : this(IntPtr.Zero) { }

        public string Title { get; set; } = "";

        public NSView ContentView { get; set; }

        public NSWindowController WindowController { get; set; }

        public NSObjectPredicate WindowShouldClose { get; set; }

        public NSResponder FirstResponder { get; private set; }

        /// <summary>
        /// Always succeeds and only stores the responder here. AppKit asks the old and new
        /// responders to resign and accept first, and can return false.
        /// </summary>
        public bool MakeFirstResponder(NSResponder responder)
        {
            FirstResponder = responder;
            return true;
        }

        /// <summary>Raised with the NSWindowWillCloseNotification as sender.</summary>
        public event EventHandler WillClose;

        public void MakeKeyAndOrderFront(NSObject sender) => NSApplication.SharedApplication.Show(this);

        public void OrderOut(NSObject sender) => NSApplication.SharedApplication.Hide(this);

        public void Close()
        {
            WillClose?.Invoke(NSNotification.FromName("NSWindowWillCloseNotification", this), EventArgs.Empty);
            NSApplication.SharedApplication.Hide(this);
        }
    }
}
