/*
 * Checks the stored licence on a one-shot timer and opens the licence wizard on the main thread
 * when the licence is not valid. BeginPeriodicalLicenseCheck schedules the first check five
 * seconds later. Each check re-arms the timer for one hour only after it has finished. Dispose
 * ends the cycle.
 */
using System;
using System.Threading;
using fenlaNex.Connect.Core;
using log4net;
using Zenlabex.Client.Mac;
using LicenseManager = Zenlabex.Client.License.LicenseManager;

namespace fenlaNex.Connect.App
{
    /// <summary>
    /// Prüft die gespeicherte Lizenz regelmäßig und öffnet den Lizenz-Assistenten, wenn sie nicht gültig ist.
    /// </summary>
    public class LicenseChecker : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LicenseChecker));

        // Die erste Prüfung kurz nach dem Start, danach stündlich.
        private static readonly TimeSpan FirstCheckDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

        private readonly PluginInvokerBase pluginInvoker;
        private readonly LicenseManager licenseManager;
        private Timer timer;

        public LicenseChecker(PluginInvokerBase pluginInvoker, LicenseManager licenseManager)
        {
            this.pluginInvoker = pluginInvoker;
            this.licenseManager = licenseManager;
        }

        public void BeginPeriodicalLicenseCheck()
        {
            // An infinite period makes the timer fire once; CheckLicense re-arms it each time.
            timer = new Timer(_ => CheckLicense(), null, FirstCheckDelay, Timeout.InfiniteTimeSpan);
        }

        private void CheckLicense()
        {
            try
            {
                var license = licenseManager.LoadLicense();
                if (!license.IsValid)
                {
                    Log.Warn("Keine gültige Lizenz vorhanden, der Lizenz-Assistent wird geöffnet.");
                    // Der Assistent läuft modal auf dem Hauptthread; die nächste Prüfung wird erst
                    // nach seinem Schließen geplant.
                    pluginInvoker.InvokeOnMainThread(() => LicenseUtility.AcquireNewLicense(pluginInvoker.ClientName));
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged so that the timer is still re-armed below.
                Log.Error("Fehler bei der Lizenzprüfung.", ex);
            }

            try
            {
                // Dispose may run at the same time; a null or disposed timer just ends the cycle.
                timer?.Change(CheckInterval, Timeout.InfiniteTimeSpan);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
