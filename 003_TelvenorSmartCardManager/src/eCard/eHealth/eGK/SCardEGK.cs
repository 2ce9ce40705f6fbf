/*
 * Builds the eGK card model: one CardAccess wraps the reader and is shared by four data apps. The
 * apps are created and registered in a fixed order: StatusVD, VD, PD, then GVD. The typed
 * properties give direct access to each app without a name lookup, and Type reports eGK.
 */
namespace Telvenor.SmartCardManager.eCard.eHealth.eGK
{
    /// <summary>
    /// eGK
    /// </summary>
    public class SCardEGK : SCard<CardAccess>
    {
        public AppStatusVD StatusVD { get; private set; }
        public AppVD VD { get; private set; }
        public AppPD PD { get; private set; }
        public AppGVD GVD { get; private set; }

        /// <summary>
        /// The CardAccess is created here and handed to the base; every app below receives that
        /// same instance.
        /// </summary>
        public SCardEGK(ISmartCardManager reader) : base(new CardAccess(reader))
        {
            this.StatusVD = new AppStatusVD(this.CardAccess);
            this.RegisterApp(this.StatusVD);

            this.VD = new AppVD(this.CardAccess);
            this.RegisterApp(this.VD);
    
            this.PD = new AppPD(this.CardAccess);
            this.RegisterApp(this.PD);

            this.GVD = new AppGVD(this.CardAccess);
            this.RegisterApp(this.GVD);
        }

        /// <summary>
        /// Fixed value; it does not depend on the card's answers.
        /// </summary>
        public override SCType Type { get => SCType.eGK; }
    }
}
