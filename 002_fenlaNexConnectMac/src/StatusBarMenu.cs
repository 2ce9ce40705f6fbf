/*
 * Builds the menu in a fixed order: Konfiguration, then a separator with the plugin items if any,
 * then a separator and Beenden. The constructor's build runs before any handler can subscribe to
 * GetAdditionalMenuItems, so plugin items first appear when the delegate rebuilds the menu on
 * opening.
 */
using System;
using AppKit;

namespace fenlaNex.Connect.Mac
{
    /// <summary>
    /// Das Menü des Statusleisten-Eintrags; die zusätzlichen Einträge der Plugins werden bei jedem
    /// Öffnen neu geholt.
    /// </summary>
    public class StatusBarMenu : NSMenu
    {
        public event EventHandler ShowConfiguration;
        public event EventHandler<AdditionalMenuItemsEventArgs> GetAdditionalMenuItems;

        public StatusBarMenu()
        {
            Delegate = new StatusBarMenuDelegate();
            BuildItems();
        }

        private void BuildItems()
        {
            // Clearing first keeps the rebuild on each opening from stacking duplicate entries.
            RemoveAllItems();
            AddItem(new NSMenuItem("Konfiguration...", (sender, e) => ShowConfiguration?.Invoke(this, EventArgs.Empty)));

            var args = new AdditionalMenuItemsEventArgs();
            GetAdditionalMenuItems?.Invoke(this, args);
            // Null or empty Items adds neither the plugin items nor their separator, so no double
            // separator appears.
            if (args.Items?.Length > 0)
            {
                AddItem(NSMenuItem.SeparatorItem);
                foreach (var item in args.Items)
                {
                    AddItem(item);
                }
            }

            AddItem(NSMenuItem.SeparatorItem);
            // Terminate is called on the shared application from the menu item's handler, which
            // runs on the main thread.
            AddItem(new NSMenuItem("Beenden", (sender, e) => NSApplication.SharedApplication.Terminate(this)));
        }

        private class StatusBarMenuDelegate : NSMenuDelegate
        {
            public override void MenuWillOpen(NSMenu menu)
            {
                (menu as StatusBarMenu)?.BuildItems();
            }
        }
    }
}
