// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;

namespace AppKit
{
    public partial class NSTextField : NSControl
    {
        public bool Editable { get; set; } = true;

        /// <summary>Gets the text editing callbacks (typing is played by calling them, e.g. Changed).</summary>
        public NSTextFieldDelegate Delegate { get; set; }

        /// <summary>Raised with the NSControlTextDidChangeNotification as sender.</summary>
        public event EventHandler Changed;
    }
}
