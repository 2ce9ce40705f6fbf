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
    }
}
