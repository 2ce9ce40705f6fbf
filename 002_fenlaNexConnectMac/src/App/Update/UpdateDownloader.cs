using System;
using System.IO;
using System.Net;
using fenlaNex.Connect.Core;
using log4net;
using Zenlabex.Client.License.Errors;
using LicenseManager = Zenlabex.Client.License.LicenseManager;

namespace fenlaNex.Connect.App.Update
{
    /// <summary>
    /// Lädt das Update-Archiv vom Lizenzserver in AppData.UpdateDownloadFolder.
    /// </summary>
    public class UpdateDownloader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdateDownloader));

        private readonly LicenseManager licenseManager;

        public UpdateDownloader(LicenseManager licenseManager, PluginInvokerBase pluginInvoker)
        {
            this.licenseManager = licenseManager;
        }

        /// <summary>Lädt nur in den Modi, die ein Archiv brauchen (Hintergrund, automatisch, Dateien); eine Ablehnung ist eine UpdateException.</summary>
        public void ProcessUpdateMode(UpdateMode updateMode)
        {
            if (updateMode == UpdateMode.DisableAutomaticUpdateChecking || updateMode == UpdateMode.CheckForOnlyNotification)
            {
                return;
            }

            var archivePath = Path.Combine(Environment.ExpandEnvironmentVariables(AppData.UpdateDownloadFolder), AssemblyAttributeProvider.Title + ".zip");
            // Im Hintergrund wird ein schon geladenes Archiv nicht erneut geladen; PrepareAndStart prüft dessen Version.
            if (updateMode != UpdateMode.Files && File.Exists(archivePath))
            {
                return;
            }

            try
            {
                licenseManager.DownloadUpdate(System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(UpdateDownloader).Assembly.Location).ProductName, archivePath);
                Log.Info($"[Update] Update-Archiv geladen: {archivePath}");
            }
            catch (LicenseException ex)
            {
                throw new UpdateException(ex.Message, ex);
            }
            catch (WebException ex)
            {
                throw new UpdateException("Das Update konnte nicht geladen werden. " + ex.Message, ex);
            }
        }
    }
}
