/*
 * Outcome of a card transmission; the eGK data apps use the returned data only when the state is
 * OK.
 */
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.PCSC
{
    public enum TrasmitResultState
    {
        OK, ERROR
    }
}
