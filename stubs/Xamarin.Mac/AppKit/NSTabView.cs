// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;

namespace AppKit
{
    public partial class NSTabView : NSView
    {
        private readonly List<NSTabViewItem> items = new List<NSTabViewItem>();

        public NSTabViewItem[] Items => items.ToArray();

        public NSTabViewItem Selected { get; private set; }

        public void Add(NSTabViewItem item)
        {
            items.Add(item);
            Selected = Selected ?? item;
        }

        public long IndexOf(NSTabViewItem item) => items.IndexOf(item);

        /// <summary>
        /// Stdin input reaches only the selected tab's views, else the tab view's own.
        /// </summary>
        internal override IEnumerable<NSView> Reachable() => Selected?.View.Reachable() ?? base.Reachable();

        public void SelectAt(long index) => Selected = items[(int)index];
    }
}
