using System;
using System.Diagnostics;
using fenlaNex.Connect.Core;
using LicenseManager = Zenlabex.Client.License.LicenseManager;

namespace fenlaNex.Connect.App.Update
{
    public class UpdateChecker : IDisposable
    {
        private readonly LicenseManager licenseManager;
        private readonly PluginInvokerBase pluginInvoker;
        private readonly FileVersionInfo versionInfo;

        public UpdateChecker(LicenseManager licenseManager, PluginInvokerBase pluginInvoker, FileVersionInfo versionInfo)
        {
            this.licenseManager = licenseManager;
            this.pluginInvoker = pluginInvoker;
            this.versionInfo = versionInfo;
        }

        public void BeginTimedUpdateCheck(TimeSpan delay)
        {
        }

        public void StopAll()
        {
        }

        public void Dispose()
        {
            StopAll();
        }
    }
}
