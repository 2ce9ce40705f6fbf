// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public partial class NSControl : NSView
    {
        public bool Enabled { get; set; } = true;

        public string StringValue { get; set; } = "";

        public Selector Action { get; set; }

        public NSObject Target { get; set; }

        public event EventHandler Activated;

        /// <summary>As a click by the user: nothing happens while the control is disabled; else Activated is
        /// raised and the action sent to the target.</summary>
        public void PerformClick(NSObject sender)
        {
            if (!Enabled)
            {
                return;
            }

            Activated?.Invoke(this, EventArgs.Empty);
            if (Action != null)
            {
                NSApplication.SharedApplication.SendAction(Action, Target, this);
            }
        }
    }
}
