// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    /// <summary>RunModal shows the alert's window (its texts as text fields, then its buttons) and writes one line
    /// "[alert] message: informative text [buttons]"; a button of the alert ends it with 1000 + its index.</summary>
    public partial class NSAlert : NSObject
    {
        private readonly List<NSButton> buttons = new List<NSButton>();
        private readonly NSWindow window = new NSWindow();

        public NSAlertStyle AlertStyle { get; set; } = NSAlertStyle.Warning;

        public string MessageText { get; set; } = "";

        public string InformativeText { get; set; } = "";

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            var response = (long)NSAlertButtonReturn.First + buttons.Count;
            button.Activated += (sender, e) => NSApplication.SharedApplication.StopModalWithCode(response);
            buttons.Add(button);
            return button;
        }

        public long RunModal()
        {
            if (buttons.Count == 0)
            {
                AddButton("OK");
            }

            window.ContentView.AddSubview(new NSTextField { StringValue = MessageText, Editable = false });
            window.ContentView.AddSubview(new NSTextField { StringValue = InformativeText, Editable = false });
            buttons.ForEach(window.ContentView.AddSubview);
            window.ScreenLine = $"[alert] {MessageText}: {InformativeText} [{string.Join("|", buttons.Select(b => b.Title))}]";
            try
            {
                return NSApplication.SharedApplication.RunModalForWindow(window);
            }
            finally
            {
                window.OrderOut(this);
            }
        }
    }
}
