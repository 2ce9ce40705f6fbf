// Stand-in part for macOS (Xamarin.Mac), added for fenlaNex.Connect.Mac: menus and menu items (not drawn; see
// NSStatusItem for how a status menu is shown).
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
    public partial class NSMenu : NSObject
    {
        private readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenuDelegate Delegate { get; set; }

        public NSMenuItem[] Items => items.ToArray();

        public void AddItem(NSMenuItem newItem) => items.Add(newItem);

        public void RemoveAllItems() => items.Clear();

        /// <summary>
        /// Only raises the item's Activated event, with no menu notifications posted, unlike
        /// AppKit, which posts will-send and did-send action notifications.
        /// </summary>
        public void PerformActionForItem(nint index) => items[(int)index].PerformAction();
    }

    public partial class NSMenuItem : NSObject
    {
        public NSMenuItem() { }

        public NSMenuItem(string title)
        {
            Title = title;
        }

        public NSMenuItem(string title, EventHandler handler) : this(title)
        {
            Activated += handler;
        }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public string Title { get; set; } = "";

        public bool IsSeparatorItem { get; private set; }

        public NSMenu Submenu { get; set; }

        public event EventHandler Activated;

        internal void PerformAction() => Activated?.Invoke(this, EventArgs.Empty);
    }

    public partial class NSMenuDelegate : NSObject
    {
        public virtual void MenuWillOpen(NSMenu menu) { }
    }
}
