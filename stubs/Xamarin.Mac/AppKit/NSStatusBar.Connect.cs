// Stand-in part for macOS (Xamarin.Mac), added for fenlaNex.Connect.Mac: status bar, status item and image.
// Nothing is drawn: a status item with a menu is shown as a window holding one button per menu item, written as
// one line "[statusmenu] tooltip: item | item"; its status button (titled with the tooltip) opens the menu again.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public enum NSStatusItemLength
    {
        Square = -2
    }

    public enum NSImageScale
    {
        ProportionallyUpOrDown = 3
    }

    public enum NSCellImagePosition
    {
        ImageOnly = 1
    }

    public partial class NSStatusBar : NSObject
    {
        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        public NSStatusItem CreateStatusItem(NSStatusItemLength length) => new NSStatusItem();
    }

    public partial class NSStatusItem : NSObject
    {
        private readonly NSWindow menuWindow = new NSWindow();
        private NSMenu menu;

        public NSStatusItem()
        {
            Button.Activated += (sender, e) => OpenMenu();
        }

        public NSStatusBarButton Button { get; } = new NSStatusBarButton();

        public NSMenu Menu
        {
            get => menu;
            set
            {
                menu = value;
                OpenMenu();
            }
        }

        /// <summary>Asks the menu's delegate (MenuWillOpen) and shows the items as buttons; a click on one
        /// performs its action.</summary>
        private void OpenMenu()
        {
            if (menu == null)
            {
                return;
            }

            menu.Delegate?.MenuWillOpen(menu);
            menuWindow.OrderOut(this);
            foreach (var view in menuWindow.ContentView.Subviews)
            {
                view.RemoveFromSuperview();
            }

            Button.Title = Button.ToolTip ?? "";
            menuWindow.ContentView.AddSubview(Button);
            var items = Flatten(menu).ToList();
            foreach (var item in items)
            {
                var button = new NSButton { Title = item.Title };
                button.Activated += (sender, e) => item.PerformAction();
                menuWindow.ContentView.AddSubview(button);
            }

            menuWindow.Title = Button.ToolTip ?? "";
            menuWindow.ScreenLine = $"[statusmenu] {Button.ToolTip}: {string.Join(" | ", items.Select(i => i.Title))}";
            menuWindow.MakeKeyAndOrderFront(this);
        }

        private static IEnumerable<NSMenuItem> Flatten(NSMenu menu) =>
            menu.Items.Where(i => !i.IsSeparatorItem).SelectMany(i => i.Submenu == null ? new[] { i } : Flatten(i.Submenu));
    }

    public partial class NSStatusBarButton : NSButton
    {
        public NSImage Image { get; set; }

        public NSImageScale ImageScaling { get; set; }

        public NSCellImagePosition ImagePosition { get; set; }
    }

    /// <summary>Images are not drawn; a named image exists when a file of that name lies in the bundle folder.</summary>
    public partial class NSImage : NSObject
    {
        public bool Template { get; set; }

        public static NSImage ImageNamed(string name) =>
            System.IO.Directory.GetFiles(NSBundle.MainBundle.BundlePath, name + ".*").Length > 0 ? new NSImage() : null;
    }

    public partial class NSApplication
    {
        public NSImage ApplicationIconImage { get; } = new NSImage();
    }

    /// <summary>Opening a file or folder writes one line "[workspace] open path" instead of showing it in the Finder.</summary>
    public partial class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public bool OpenFile(string fullPath)
        {
            if (!System.IO.File.Exists(fullPath) && !System.IO.Directory.Exists(fullPath))
            {
                return false;
            }

            Console.WriteLine("[workspace] open " + fullPath);
            return true;
        }
    }
}
