// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using Foundation;

namespace AppKit
{
    public partial class NSTextField : NSControl
    {
        public bool Editable { get; set; } = true;

        /// <summary>Gets the text editing callbacks (typing is played by calling them, e.g. Changed).</summary>
        public NSTextFieldDelegate Delegate { get; set; }

        /// <summary>Raised with the NSControlTextDidChangeNotification as sender.</summary>
        public event EventHandler Changed;

        /// <summary>Typing as the user does: the value is set and the delegate and Changed hear of it.</summary>
        internal void Type(string text)
        {
            var notification = NSNotification.FromName("NSControlTextDidChangeNotification", this);
            StringValue = text;
            Delegate?.EditingBegan(NSNotification.FromName("NSControlTextDidBeginEditingNotification", this));
            Delegate?.Changed(notification);
            Changed?.Invoke(notification, EventArgs.Empty);
        }
    }
}
