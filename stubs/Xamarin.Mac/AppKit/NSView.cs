// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public partial class NSView : NSResponder
    {
        private readonly List<NSView> subviews = new List<NSView>();

        /// <summary>The outlet name the xib gives the view, else null.</summary>
        internal string Outlet;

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

        /// <summary>The views a user can reach in this view: its subviews and theirs; a tab view shows its selected tab,
        /// a table its rows.</summary>
        internal virtual IEnumerable<NSView> Reachable() => subviews.SelectMany(view => new[] { view }.Concat(view.Reachable()));

        public void RemoveFromSuperview()
        {
            Superview?.subviews.Remove(this);
            Superview = null;
        }
    }
}
