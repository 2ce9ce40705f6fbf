/*
 * Card access contract for qualified electronic signatures. It covers reading the certificate
 * files, signing a hash, and querying, verifying, resetting and changing the QES PIN. Each method
 * reports the card's answer as a TransmitResult. CheckQesPin takes no parameter and verifies the
 * PIN stored in QesPin.
 */
using Telvenor.SmartCardManager.PCSC;

namespace Telvenor.SmartCardManager.eCard
{
    /// <summary>
    /// Interface Qualifizerte Elektronische Signature
    /// </summary>
    public interface IQesSupport: ICardAccess
    {

        string QesPin { get; set; }
         
        TransmitResult ReadQesCertificate();

        TransmitResult ReadQesCertificateAC1();

        TransmitResult ReadQesCertificateAC2();

        TransmitResult ReadQesCertificateAC3();



        TransmitResult GenerateQesSignature(byte[] hash);

        TransmitResult GetQesPinStatus();

        /// <summary>
        /// verlangt QES PIN
        /// </summary>
        TransmitResult CheckQesPin();

        TransmitResult ResetQesRetryCounter(string puk);

        TransmitResult ChangeQesPin(string oldPin, string newPin);
    }
}
