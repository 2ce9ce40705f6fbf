/*
 * QES application of a card. Signing hashes the input with HashAlgorithm (SHA-256 unless changed)
 * and sends only the hash to the card access, which returns the signature. The certificate getters
 * read the QES certificate and three further ones, AC1 to AC3, and return null on failure. PIN
 * handling forwards to the card access: GetStatus reads status bytes through EHealthPinStatus, and
 * CheckPin derives the remaining tries from SW2. ResetRetryCounter and ChangePin throw
 * SmartcardException with the card's status text when the card refuses.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telvenor.SmartCardManager.SApp.Pin;
using Telvenor.Core.Security.Service;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.eCard.eHealth.SApp.Pin;

namespace Telvenor.SmartCardManager.eCard
{
    public abstract class AbstractAppQES<T> : AbstractSignApp<T>, IPinManagementSupport where T : IQesSupport
    {

        public override string Name
        {
            get => "qualifizierte elektronische Signatur (QES)";
        }

        /// <summary>
        /// Read on every GenerateSignature call, so a change applies to the next signature.
        /// </summary>
        public HashGeneratorService.HashAlgorithms HashAlgorithm { get; set; }

        public string Pin
        {
            get
            {
                return CardAccess.QesPin;
            }
            set
            {
                CardAccess.QesPin = value;
            }
        }

        public AbstractAppQES(T cardAccess) : base(cardAccess)
        {
            HashAlgorithm = HashGeneratorService.HashAlgorithms.SHA256;
        }

        public override byte[] Certificate
        {
            get
            {
                TransmitResult result = CardAccess.ReadQesCertificate();
                if (result.State == TrasmitResultState.OK)
                {
                    return result.Data;
                }
                return null;
            }
        }

        
        public byte[] CertificateAC1
        {
            get
            {
                TransmitResult result = CardAccess.ReadQesCertificateAC1();
                if (result.State == TrasmitResultState.OK)
                {
                    return result.Data;
                }
                return null;
            }
        }

        public byte[] CertificateAC2
        {
            get
            {
                TransmitResult result = CardAccess.ReadQesCertificateAC2();
                if (result.State == TrasmitResultState.OK)
                {
                    return result.Data;
                }
                return null;
            }
        }

        public byte[] CertificateAC3
        {
            get
            {
                TransmitResult result = CardAccess.ReadQesCertificateAC3();
                if (result.State == TrasmitResultState.OK)
                {
                    return result.Data;
                }
                return null;
            }
        }

        /// <summary>
        /// The hash is computed on the host before any card command is sent. The method returns
        /// null when the card access reports an error.
        /// </summary>
        public override byte[] GenerateSignature(Stream data)
        {

            HashGeneratorService hgs = new HashGeneratorService();
            byte[] hash = hgs.GenerateHash(HashAlgorithm, data);
            System.Diagnostics.Debug.WriteLine("AbstractQES GenerateSignature Hash-Length: " + hash.Length);

            TransmitResult result = CardAccess.GenerateQesSignature(hash);
            if (result.State == TrasmitResultState.OK)
            {
                Debug.WriteLine(" hash: " + Convert.ToBase64String(hash) + " signature: " + Convert.ToBase64String(result.Data));
                return result.Data;
            }
            return null;
        }

        public PinStatus GetStatus()
        {
            TransmitResult result = CardAccess.GetQesPinStatus();

            // Only SW1 and SW2 of the result are used; any data is ignored.
            return new EHealthPinStatus(result.SW1, result.SW2);
        }

        public PinCheck CheckPin(string pin)
        {
            // CheckQesPin takes no argument, so the PIN is handed over by setting Pin first, and
            // it stays stored on the card access afterwards.
            Pin = pin;

            TransmitResult result = CardAccess.CheckQesPin();

            int tryCounter = 0;
            bool correct = false;

            if (result.State == TrasmitResultState.OK)
            {
                correct = true;
            }
            else if (result.SW1 == 0x63 && (result.SW2 & 0xF0) == 0xC0)
            {
                // The remaining tries sit in the low nibble of SW2: 63 C2 gives 0xC2 - 0xC0 = 2.
                // On success, and on any other status such as a blocked PIN (69 83), tryCounter
                // stays 0.
                tryCounter = Convert.ToInt16(result.SW2 - 0xC0);
            }

            return new PinCheck(correct, tryCounter);
        }

        public void ResetRetryCounter(String puk)
        {
            // Success returns without a value; any other result throws with the status text, such
            // as "Status: 69 82" plus the message.
            TransmitResult result = CardAccess.ResetQesRetryCounter(puk);
            if (result.State == TrasmitResultState.OK)
            {

            }
            else throw new SmartcardException(result.StatusText);
        }

        public void ChangePin(String oldPin, String newPin)
        {
            // Same pattern as ResetRetryCounter: nothing on success, SmartcardException with the
            // status text otherwise.
            TransmitResult result = CardAccess.ChangeQesPin(oldPin, newPin);
            if (result.State == TrasmitResultState.OK)
            {

            }
            else throw new SmartcardException(result.StatusText);
        }
    }
}
