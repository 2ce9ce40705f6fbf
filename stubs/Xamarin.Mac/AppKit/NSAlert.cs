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

        public NSAlertStyle AlertStyle { get; set; } = NSAlertStyle.Warning;

        public string MessageText { get; set; } = "";

        public string InformativeText { get; set; } = "";

        public NSButton[] Buttons => buttons.ToArray();

        public NSWindow Window { get; } = new NSWindow();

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

            foreach (var view in Window.ContentView.Subviews)
            {
                view.RemoveFromSuperview();
            }

            Window.ContentView.AddSubview(new NSTextField { StringValue = MessageText, Editable = false });
            Window.ContentView.AddSubview(new NSTextField { StringValue = InformativeText, Editable = false });
            buttons.ForEach(Window.ContentView.AddSubview);
            Window.ScreenLine = $"[alert] {MessageText}: {InformativeText} [{string.Join("|", buttons.Select(b => b.Title))}]";
            try
            {
                return NSApplication.SharedApplication.RunModalForWindow(Window);
            }
            finally
            {
                Window.OrderOut(this);
            }
        }
    }
}
