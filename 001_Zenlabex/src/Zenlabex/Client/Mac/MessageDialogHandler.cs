/*
 * Shows blocking native alerts with German captions: an error notice, and a warning with Ok and
 * Cancel.
 */
using AppKit;

namespace Zenlabex.Client.Mac
{
    public static class MessageDialogHandler
    {
        public static void ShowErrorDialog(string infoText)
        {
            using (var alert = new NSAlert())
            {
                alert.AlertStyle = NSAlertStyle.Critical;
                alert.MessageText = "Fehler";
                alert.InformativeText = infoText;
                alert.AddButton("Ok");

                alert.RunModal();
            }
        }

        public static bool ShowOkCancelWarningDialog(string infoText)
        {
            using (var alert = new NSAlert())
            {
                alert.AlertStyle = NSAlertStyle.Warning;
                alert.MessageText = "Warnung";
                alert.InformativeText = infoText;
                alert.AddButton("Ok");
                alert.AddButton("Abbrechen");

                // Only the first button, Ok, returns true; Cancel returns false.
                return alert.RunModal() == (long)NSAlertButtonReturn.First;
            }
        }
    }
}
