/*
 * QES application of the HPA card type. Besides the inherited QES functions, it exposes the card
 * access's sign mode and encryption algorithm, which are stored on that card access.
 */
using Telvenor.SmartCardManager.eCard.eHealth.eHBA;
using Telvenor.SmartCardManager.eCard.eHealth.SApp.Pin;

namespace Telvenor.SmartCardManager.eCard.eHealth.eHBA
{
    public class AppQES : AbstractAppQES<CardAccess>
    {
        public override string Name
        {
            get => "qualifizierte elektronische Signatur (QES)";
        }
        /// <summary>
        /// Reads and writes go straight to CardAccess, so every object using the same card access
        /// shares the value.
        /// </summary>
        public CardAccess.SignModes SignMode
        {
            get
            {
                return this.CardAccess.SignMode;
            }
            set
            {
                this.CardAccess.SignMode = value;
            }
        }

        public CardAccess.EncryptAlgorithms EncryptAlgorithm
        {
            get
            {
                return this.CardAccess.EncryptAlgorithm;
            }
            set
            {
                this.CardAccess.EncryptAlgorithm = value;
            }
        }

        public AppQES(CardAccess cardAccess) : base(cardAccess)
        {

        }
    };
}
