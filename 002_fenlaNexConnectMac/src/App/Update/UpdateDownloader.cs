using fenlaNex.Connect.Core;
using LicenseManager = Zenlabex.Client.License.LicenseManager;

namespace fenlaNex.Connect.App.Update
{
    public class UpdateDownloader
    {
        private readonly LicenseManager licenseManager;
        private readonly PluginInvokerBase pluginInvoker;

        public UpdateDownloader(LicenseManager licenseManager, PluginInvokerBase pluginInvoker)
        {
            this.licenseManager = licenseManager;
            this.pluginInvoker = pluginInvoker;
        }

        public void ProcessUpdateMode(UpdateMode updateMode)
        {
        }
    }
}
