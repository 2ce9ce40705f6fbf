/*
 * Builds the eHBA card model: one CardAccess wraps the reader, a single registered AppQES shares
 * it, and Type reports eHBA.
 */
namespace Telvenor.SmartCardManager.eCard.eHealth.eHBA
{
    /// <summary>
    /// eHBA
    /// </summary>
    public class SCardEHBA : SCard<CardAccess>
    {
        public AppQES QES { get; private set; }

        public SCardEHBA(ISmartCardManager reader) : base(new CardAccess(reader))
        {
            this.QES = new AppQES(this.CardAccess);
            this.RegisterApp(this.QES);
        }

        public override SCType Type { get => SCType.eHBA; }
    }
}
