using System;
using System.Diagnostics;
using System.Threading;
using AppKit;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Mac.Update;
using log4net;
using LicenseManager = Zenlabex.Client.License.LicenseManager;

namespace fenlaNex.Connect.App.Update
{
    /// <summary>
    /// Fragt beim Lizenzserver nach einer neueren Version und verfährt nach AppData.UpdateMode: nur erinnern,
    /// im Hintergrund laden und erinnern oder laden und das Update gleich starten.
    /// </summary>
    public class UpdateChecker : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdateChecker));

        // Nach der ersten Prüfung wird alle 5 Minuten erneut geprüft.
        private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(5);

        private readonly LicenseManager licenseManager;
        private readonly PluginInvokerBase pluginInvoker;
        private readonly FileVersionInfo versionInfo;
        private readonly object checkLock = new object();
        private Timer timer;
        private DateTime lastReminder = DateTime.MinValue;

        public UpdateChecker(LicenseManager licenseManager, PluginInvokerBase pluginInvoker, FileVersionInfo versionInfo)
        {
            this.licenseManager = licenseManager;
            this.pluginInvoker = pluginInvoker;
            this.versionInfo = versionInfo;
        }

        public void BeginTimedUpdateCheck(TimeSpan delay)
        {
            StopAll();
            timer = new Timer(_ => CheckForUpdate(), null, delay, CheckInterval);
        }

        public void StopAll()
        {
            timer?.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            StopAll();
        }

        private void CheckForUpdate()
        {
            // Eine Prüfung, deren Fenster noch offen ist, wird nicht von der nächsten überholt.
            if (AppData.UpdateMode == UpdateMode.DisableAutomaticUpdateChecking || !Monitor.TryEnter(checkLock))
            {
                return;
            }

            try
            {
                if (!licenseManager.LoadLicense().IsValid)
                {
                    Log.Info("[Update] Keine gültige Lizenz vorhanden, es wird nicht nach Updates gefragt.");
                    return;
                }

                var currentVersion = versionInfo.ProductVersion;
                var newestVersion = licenseManager.GetNewestVersion(versionInfo.ProductName);
                if (new Version(newestVersion) <= new Version(currentVersion))
                {
                    Log.Debug($"[Update] Version {currentVersion} ist aktuell.");
                    return;
                }

                Log.Info($"[Update] Version {newestVersion} ist verfügbar, installiert ist {currentVersion}.");
                new UpdateDownloader(licenseManager, pluginInvoker).ProcessUpdateMode(AppData.UpdateMode);
                if (AppData.UpdateMode == UpdateMode.ExecuteAutomaticUpdates)
                {
                    pluginInvoker.InvokeOnMainThread(() => new UpdateHelper().StartUpdate(currentVersion, newestVersion, versionInfo.ProductName));
                }
                else if (DateTime.Now - lastReminder >= TimeSpan.FromMinutes(AppData.UpdateModeInformationWindowIntervalMinutes))
                {
                    lastReminder = DateTime.Now;
                    pluginInvoker.InvokeOnMainThread(() => ShowReminder(currentVersion, newestVersion));
                }
            }
            catch (Exception ex)
            {
                Log.Error($"[Update] Fehler bei der Suche nach Updates: {ex.Message}", ex);
            }
            finally
            {
                Monitor.Exit(checkLock);
            }
        }

        private void ShowReminder(string currentVersion, string newestVersion)
        {
            bool startUpdate;
            using (var window = new UpdateReminderWindowController { CurrentVersion = currentVersion, DestVersion = newestVersion })
            {
                window.OnClose += (sender, e) => NSApplication.SharedApplication.StopModal();
                NSApplication.SharedApplication.RunModalForWindow(window.Window);
                startUpdate = window.StartUpdateResult;
            }

            if (startUpdate)
            {
                new UpdateHelper().StartUpdate(currentVersion, newestVersion, versionInfo.ProductName);
            }
        }
    }
}
