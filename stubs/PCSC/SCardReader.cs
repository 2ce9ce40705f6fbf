// Stand-in for pcsc-sharp (PCSC): a card connection over pcsc-lite, and the protocol control
// information (SCARD_IO_REQUEST, two pointer-sized fields) that SCardTransmit takes.
using System;
using System.Runtime.InteropServices;

namespace PCSC
{
    public interface ISCardReader
    {
        SCardProtocol ActiveProtocol { get; }
        bool IsConnected { get; }
        SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol);
        SCardError Disconnect(SCardReaderDisposition disposition);
        SCardError Transmit(IntPtr sendPci, byte[] sendBuffer, SCardPCI receivePci, ref byte[] receiveBuffer);
    }

    /// <summary>
    /// pcsc-sharp's reader is disposable and disconnects when disposed; this stub has no Dispose,
    /// so only Disconnect releases the card handle.
    /// </summary>
    public class SCardReader : ISCardReader
    {
        private readonly ISCardContext context;
        private IntPtr card;

        public SCardProtocol ActiveProtocol { get; private set; }
        public bool IsConnected => card != IntPtr.Zero;

        public SCardReader(ISCardContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Unlike pcsc-sharp's reader, which also keeps the reader name and share mode, a
        /// successful connect here stores only the card handle and the active protocol.
        /// </summary>
        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol)
        {
            SCardError sc = Native.Error(Native.SCardConnect(context.Handle, readerName, (IntPtr)(int)mode, (IntPtr)(int)preferredProtocol,
                out IntPtr handle, out IntPtr protocol));
            if (sc == SCardError.Success)
            {
                card = handle;
                ActiveProtocol = (SCardProtocol)(int)(long)protocol;
            }
            return sc;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            if (!IsConnected) return SCardError.InvalidHandle;
            SCardError sc = Native.Error(Native.SCardDisconnect(card, (IntPtr)(int)disposition));
            card = IntPtr.Zero;
            ActiveProtocol = SCardProtocol.Unset;
            return sc;
        }

        /// <summary>
        /// The receive buffer gives the maximum length and is cut to the bytes received.
        /// </summary>
        public SCardError Transmit(IntPtr sendPci, byte[] sendBuffer, SCardPCI receivePci, ref byte[] receiveBuffer)
        {
            IntPtr len = (IntPtr)receiveBuffer.Length;
            SCardError sc = Native.Error(Native.SCardTransmit(card, sendPci, sendBuffer, (IntPtr)sendBuffer.Length,
                receivePci == null ? IntPtr.Zero : receivePci.MemoryPtr, receiveBuffer, ref len));
            if (sc == SCardError.Success) Array.Resize(ref receiveBuffer, (int)(long)len);
            return sc;
        }
    }

    public class SCardPCI
    {
        private static readonly int Size = 2 * IntPtr.Size;

        /// <summary>Unmanaged SCARD_IO_REQUEST for the card's answer.</summary>
        public IntPtr MemoryPtr { get; }

        public SCardPCI()
        {
            MemoryPtr = Marshal.AllocHGlobal(Size);
            Marshal.WriteIntPtr(MemoryPtr, 0, IntPtr.Zero);
            Marshal.WriteIntPtr(MemoryPtr, IntPtr.Size, (IntPtr)Size);
        }

        ~SCardPCI()
        {
            Marshal.FreeHGlobal(MemoryPtr);
        }

        private static readonly IntPtr T0 = Create(SCardProtocol.T0);
        private static readonly IntPtr T1 = Create(SCardProtocol.T1);

        private static IntPtr Create(SCardProtocol protocol)
        {
            IntPtr pci = Marshal.AllocHGlobal(Size);
            Marshal.WriteIntPtr(pci, 0, (IntPtr)(int)protocol);
            Marshal.WriteIntPtr(pci, IntPtr.Size, (IntPtr)Size);
            return pci;
        }

        /// <summary>
        /// The send PCI for the protocol, as pcsc-lite's SCARD_PCI_T0/T1.
        /// </summary>
        public static IntPtr GetPci(SCardProtocol protocol)
        {
            switch (protocol)
            {
                case SCardProtocol.T0: return T0;
                case SCardProtocol.T1: return T1;
                default: throw new ArgumentException("Protokoll ohne PCI: " + protocol, nameof(protocol));
            }
        }
    }
}
