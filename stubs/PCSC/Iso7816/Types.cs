// Stand-in for pcsc-sharp (PCSC.Iso7816): ISO 7816-4 cases, class byte and instruction codes.
namespace PCSC.Iso7816
{
    /// <summary>
    /// ISO 7816-3 command cases: 2 answer expected (Le), 3 data sent (Lc), 4 both.
    /// </summary>
    public enum IsoCase
    {
        Case2Short,
        Case3Short,
        Case4Short,
        Case3Extended,
        Case4Extended
    }

    public enum ClaHighPart : byte
    {
        Iso0 = 0x00
    }

    public enum InstructionCode : byte
    {
        ReadBinary = 0xB0,
        GetResponse = 0xC0
    }
}
