// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using Foundation;

namespace AppKit
{
    /// <summary>With a nib name, the window is loaded from &lt;name&gt;.xib beside the exe on first use of
    /// <see cref="Window"/> (format: see <see cref="NSNib"/>); then AwakeFromNib and WindowDidLoad are called.</summary>
    public partial class NSWindowController : NSResponder
    {
        private NSWindow window;

        public NSWindowController(IntPtr handle) : base(handle) { }

        public NSWindowController(NSCoder coder) : base(IntPtr.Zero) { }

        public NSWindowController(string windowNibName) : base(IntPtr.Zero)
        {
            WindowNibName = windowNibName;
        }

        public string WindowNibName { get; }

        public NSWindow Window
        {
            get
            {
                if (window == null && WindowNibName != null)
                {
                    new NSNib(WindowNibName, NSBundle.MainBundle).InstantiateNibWithOwner(this, out _);
                    WindowDidLoad();
                }

                return window;
            }
        }

        internal void SetWindowFromNib(NSWindow nibWindow)
        {
            if (window == null && nibWindow != null)
            {
                window = nibWindow;
                window.WindowController = this;
            }
        }

        public virtual void WindowDidLoad() { }

        public void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);

        public void Close() => Window?.Close();
    }
}
