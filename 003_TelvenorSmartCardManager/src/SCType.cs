/*
 * Card kinds reported through ISCard.Type; SCardEGK returns eGK and SCardEHBA returns eHBA, and
 * each member carries a Description text.
 */
using System.ComponentModel;

namespace Telvenor.SmartCardManager
{
    public enum SCType
    {
        [Description("Unbekannter Kartentyp")]
        Unknown,
        [Description("eGK Elektronische Gesundheitskarte")]
        eGK,
        [Description("eHBA - Elektronischer Heilberufsausweis")]
        eHBA
    }
}
