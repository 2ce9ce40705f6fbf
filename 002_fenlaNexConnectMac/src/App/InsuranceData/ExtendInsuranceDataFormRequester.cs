using System;
using System.Collections.Generic;
using AppKit;
using fenlaNex.Connect.Core;
using log4net;
using Telvenor.SmartCardManager.eCard.eHealth.eGK;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;

namespace fenlaNex.Connect.App.InsuranceData
{
    /// <summary>
    /// Fragt über ein kleines Fenster nach der eGK und liest die Versichertendaten.
    /// </summary>
    public class ExtendInsuranceDataFormRequester
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExtendInsuranceDataFormRequester));

        /// <summary>
        /// Zeigt das Fenster auf dem Hauptthread, bis eingelesen oder übersprungen wurde.
        /// Liefert PD und VD der gelesenen eGK ("PD", "VD") oder null.
        /// </summary>
        public IDictionary<string, string> RequestInsuranceData(PluginInvokerBase pluginInvoker)
        {
            IDictionary<string, string> insuranceData = null;

            pluginInvoker.InvokeOnMainThread(() =>
            {
                using (var form = new ExtendInsuranceDataFormController())
                {
                    NSApplication.SharedApplication.RunModalForWindow(form.Window);
                    form.Window.OrderOut(form);
                    insuranceData = form.InsuranceData;
                }
            });

            return insuranceData;
        }

        /// <summary>
        /// Liest PD und VD von der ersten eGK in einem der Kartenlesegeräte; ohne Lesegerät oder Karte null.
        /// </summary>
        public static IDictionary<string, string> ReadInsuranceData()
        {
            try
            {
                using (var management = new PCSCSmartCardManagement())
                {
                    foreach (var reader in management.Readers)
                    {
                        using (reader)
                        {
                            try
                            {
                                reader.Connect();
                            }
                            catch (NoSmartcardException)
                            {
                                continue;
                            }

                            if (reader.GetCard() is SCardEGK egk)
                            {
                                return new Dictionary<string, string>
                                {
                                    { "PD", egk.PD.PDAsString },
                                    { "VD", egk.VD.VDAsString }
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Die eGK konnte nicht gelesen werden.", ex);
            }

            return null;
        }
    }
}
