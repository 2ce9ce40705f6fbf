/*
 * Passes transformed data to the export plugin, showing a notification first when
 * InformAboutTransformData is set.
 */
using Foundation;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Transform;

namespace fenlaNex.Connect.App.DataHandler
{
    public static class TransformDataHandler
    {
        /// <summary>
        /// Gibt die transformierten Daten an das Export-Plugin.
        /// </summary>
        public static void HandleTransformData(ITransformPlugin transformPlugin, IExportPlugin exportPlugin, PluginInvokerBase pluginInvoker, string data)
        {
            if (AppData.InformAboutTransformData)
            {
                NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(new NSUserNotification
                {
                    Title = AssemblyAttributeProvider.Title,
                    InformativeText = $"Daten von '{transformPlugin?.Name}' an '{exportPlugin?.Name}' übergeben."
                });
            }

            // Without an export plugin the data are not passed on.
            exportPlugin?.Export(data);
        }
    }
}
