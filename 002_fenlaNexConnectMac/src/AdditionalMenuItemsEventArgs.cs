/*
 * Event data carrying an array of extra AppKit menu items.
 */
using System;
using AppKit;

namespace fenlaNex.Connect.Mac
{
    public class AdditionalMenuItemsEventArgs : EventArgs
    {
        public NSMenuItem[] Items { get; set; }
    }
}
