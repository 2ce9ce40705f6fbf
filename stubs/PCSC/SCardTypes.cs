// Stand-in for pcsc-sharp (PCSC): the enums, with pcsc-lite's values.
using System;

namespace PCSC
{
    public enum SCardScope { User = 0, Terminal = 1, System = 2 }

    /// <summary>
    /// Only the shared mode exists here; pcsc-sharp also has Exclusive and Direct.
    /// </summary>
    public enum SCardShareMode { Shared = 2 }

    [Flags]
    public enum SCardProtocol { Unset = 0, T0 = 1, T1 = 2, Any = T0 | T1 }

    public enum SCardReaderDisposition { Leave = 0 }

    public enum SCardError
    {
        Success = 0,
        InternalError = unchecked((int)0x80100001),
        Cancelled = unchecked((int)0x80100002),
        InvalidHandle = unchecked((int)0x80100003),
        InvalidParameter = unchecked((int)0x80100004),
        NoMemory = unchecked((int)0x80100006),
        InsufficientBuffer = unchecked((int)0x80100008),
        UnknownReader = unchecked((int)0x80100009),
        Timeout = unchecked((int)0x8010000A),
        SharingViolation = unchecked((int)0x8010000B),
        NoSmartcard = unchecked((int)0x8010000C),
        UnknownCard = unchecked((int)0x8010000D),
        ProtocolMismatch = unchecked((int)0x8010000F),
        NotReady = unchecked((int)0x80100010),
        InvalidValue = unchecked((int)0x80100011),
        CommunicationError = unchecked((int)0x80100013),
        NoService = unchecked((int)0x8010001D),
        ServiceStopped = unchecked((int)0x8010001E),
        NoReadersAvailable = unchecked((int)0x8010002E),
        ReaderUnavailable = unchecked((int)0x80100017),
        UnsupportedCard = unchecked((int)0x80100065),
        UnresponsiveCard = unchecked((int)0x80100066),
        UnpoweredCard = unchecked((int)0x80100067),
        ResetCard = unchecked((int)0x80100068),
        RemovedCard = unchecked((int)0x80100069)
    }

    /// <summary>
    /// Thrown where pcsc-sharp throws: a PC/SC call that did not succeed.
    /// </summary>
    public class PCSCException : Exception
    {
        /// <summary>
        /// Keeps only the error's name as the message, unlike pcsc-sharp's exception, which also
        /// exposes the SCardError.
        /// </summary>
        public PCSCException(SCardError error) : base(error.ToString())
        {
        }
    }
}
