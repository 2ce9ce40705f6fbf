// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public partial class NSView : NSResponder
    {
        private readonly List<NSView> subviews = new List<NSView>();

        public bool Hidden { get; set; }

        public string ToolTip { get; set; }

        public NSView Superview { get; private set; }

        public NSView[] Subviews => subviews.ToArray();

        public void AddSubview(NSView view)
        {
            view.RemoveFromSuperview();
            subviews.Add(view);
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            Superview?.subviews.Remove(this);
            Superview = null;
        }
    }
}
