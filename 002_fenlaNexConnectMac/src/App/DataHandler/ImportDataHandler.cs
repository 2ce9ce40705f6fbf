/*
 * Takes imported data and shows an optional notification. When ExtendInsuranceDataMode is Always,
 * it merges insurance data from the requester. It then hands the result to the transform plugin
 * with the transformer command.
 */
using System.Collections.Generic;
using Foundation;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Transform;

namespace fenlaNex.Connect.App.DataHandler
{
    public static class ImportDataHandler
    {
        /// <summary>
        /// Ergänzt die Importdaten je nach ExtendInsuranceDataMode um die Versichertendaten der eGK
        /// und gibt sie mit dem Transformer-Befehl an das Transform-Plugin.
        /// </summary>
        public static void HandleImportData(IDictionary<string, string> data, ExtendInsuranceDataFormRequester requester, ITransformPlugin transformPlugin, PluginInvokerBase pluginInvoker, string transformerCommand)
        {
            if (AppData.InformAboutImportData)
            {
                NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(new NSUserNotification
                {
                    Title = AssemblyAttributeProvider.Title,
                    InformativeText = "Importdaten empfangen."
                });
            }

            // The requester blocks until its window closes. With Never or without a requester the
            // data pass on unchanged.
            if (AppData.ExtendInsuranceDataMode == ExtendInsuranceDataMode.Always && requester != null)
            {
                var insuranceData = requester.RequestInsuranceData(pluginInvoker);
                if (insuranceData != null)
                {
                    foreach (var entry in insuranceData)
                    {
                        // Insurance values overwrite import entries with the same key, e.g. an
                        // existing "PD".
                        data[entry.Key] = entry.Value;
                    }
                }
            }

            // Without a transform plugin the data go no further.
            transformPlugin?.Transform(data, transformerCommand);
        }
    }
}
