/*
 * Runs the license wizard modally and reports whether a license was acquired.
 */
using System;
using Zenlabex.Client.License;
using Zenlabex.Client.License.Errors;
using Zenlabex.Client.Mac.Forms;

namespace Zenlabex.Client.Mac
{
    public static class LicenseUtility
    {
        public static bool AcquireNewLicense(string clientName)
        {
            bool dialogResult = false;
            using (var window = new AcquireLicenseFormController { ClientName = clientName })
            {
                // Reads OkResult before stopping the modal loop, while the controller still
                // exists.
                window.OnClose += (sender, e) =>
                {
                    dialogResult = window.OkResult;
                    AppKit.NSApplication.SharedApplication.StopModal();
                };

                // Blocks until StopModal is called from the close handler.
                AppKit.NSApplication.SharedApplication.RunModalForWindow(window.Window);
            }

            return dialogResult;
        }
    }
}
