/*
 * ESIGN application of a card. It reads the certificate and produces signatures by delegating to
 * the card access T, and it keeps its PIN on that same object. Failed card commands surface as
 * null rather than as exceptions.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Telvenor.Core.Security.Service;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;

namespace Telvenor.SmartCardManager.eCard
{
    public abstract class AbstractAppESign<T> : AbstractSignApp<T> where T : IESignSupport
    {

        public override string Name
        {
            get => "elektronische Signatur (ESIGN)";
        }

        public string Pin
        {
            get
            {
                return CardAccess.ESignPin;
            }
            set
            {
                CardAccess.ESignPin = value;
            }
        }

        public AbstractAppESign(T cardAccess) : base(cardAccess)
        {

        }



        public override byte[] Certificate
        {
            get
            {
                TransmitResult result = CardAccess.ReadESignCertificate();
                if (result.State == TrasmitResultState.OK)
                {
                    return result.Data;
                }
                return null;
            }
        }

        public override byte[] GenerateSignature(Stream data)
        {

            
            // The stream goes to the card access unhashed, unlike the QES variant, which hashes it
            // on the host first.
            TransmitResult result = CardAccess.GenerateESignSignature(data);
            if (result.State == TrasmitResultState.OK)
            {
                return result.Data;
            }
            return null;
        }
    }
}
