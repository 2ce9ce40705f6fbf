// Stand-in for pcsc-sharp (PCSC): P/Invoke into pcsc-lite (libpcsclite.so.1). On 64-bit Linux
// pcsc-lite's DWORD and LONG are pointer-sized, so they are passed as IntPtr.
using System;
using System.Runtime.InteropServices;

namespace PCSC
{
    internal static class Native
    {
        private const string Lib = "libpcsclite.so.1";

        [DllImport(Lib)]
        internal static extern IntPtr SCardEstablishContext(IntPtr dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

        [DllImport(Lib)]
        internal static extern IntPtr SCardReleaseContext(IntPtr hContext);

        [DllImport(Lib)]
        internal static extern IntPtr SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref IntPtr pcchReaders);

        [DllImport(Lib)]
        internal static extern IntPtr SCardConnect(IntPtr hContext, [MarshalAs(UnmanagedType.LPStr)] string szReader, IntPtr dwShareMode,
            IntPtr dwPreferredProtocols, out IntPtr phCard, out IntPtr pdwActiveProtocol);

        [DllImport(Lib)]
        internal static extern IntPtr SCardDisconnect(IntPtr hCard, IntPtr dwDisposition);

        [DllImport(Lib)]
        internal static extern IntPtr SCardTransmit(IntPtr hCard, IntPtr pioSendPci, byte[] pbSendBuffer, IntPtr cbSendLength,
            IntPtr pioRecvPci, byte[] pbRecvBuffer, ref IntPtr pcbRecvLength);

        /// <summary>LONG result of pcsc-lite as SCardError (the low 32 bits carry the code).</summary>
        internal static SCardError Error(IntPtr rv)
        {
            return (SCardError)unchecked((int)(long)rv);
        }
    }
}
