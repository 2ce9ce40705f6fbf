using System.Collections.Generic;
using AppKit;
using Foundation;
using Zenlabex.Client.Mac;

namespace fenlaNex.Connect.App.InsuranceData
{
    /// <summary>
    /// Das Fenster, das um die eGK bittet; ohne Lesegerät oder Karte meldet es dies, und es geht ohne Versichertendaten weiter.
    /// </summary>
    public class ExtendInsuranceDataFormController : NSWindowController
    {
        public ExtendInsuranceDataFormController() : base("ExtendInsuranceDataForm")
        {
        }

        public IDictionary<string, string> InsuranceData { get; private set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Schließen des Fensters gilt wie "Ohne eGK fortfahren".
            Window.WillClose += (sender, e) => NSApplication.SharedApplication.StopModal();
        }

        [Action("btn_readClicked:")]
        void btn_readClicked(NSObject sender)
        {
            InsuranceData = ExtendInsuranceDataFormRequester.ReadInsuranceData();
            if (InsuranceData == null)
            {
                MessageDialogHandler.ShowErrorDialog("Es wurde keine eGK gefunden. Die Daten werden ohne Versichertendaten weitergegeben.");
            }

            NSApplication.SharedApplication.StopModal();
        }

        [Action("btn_skipClicked:")]
        void btn_skipClicked(NSObject sender)
        {
            NSApplication.SharedApplication.StopModal();
        }
    }
}
