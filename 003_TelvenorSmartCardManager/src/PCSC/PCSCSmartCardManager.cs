/*
 * ISmartCardManager over PC/SC for one reader: Connect opens a shared connection to the card in
 * the reader (none there gives NoSmartcardException), GetCard detects the card type, and the
 * APDU methods go through APDUCommandUtils.
 */
using System;
using System.Diagnostics;
using PCSC;
using Telvenor.SmartCardManager.eCard;
using Telvenor.SmartCardManager.Exceptions;

namespace Telvenor.SmartCardManager.PCSC
{
    /// <summary>
    /// Holds at most one open connection. The context is shared with the management object and with
    /// other managers and is never released here.
    /// </summary>
    public class PCSCSmartCardManager : ISmartCardManager
    {
        private readonly ISCardContext context;

        /// <summary>
        /// Null until Connect succeeds and again after Disconnect. The APDU methods pass it on
        /// unchecked, so calling them before Connect hands null to APDUCommandUtils.
        /// </summary>
        private ISCardReader reader;

        public string ReaderName { get; private set; }

        /// <summary>
        /// Einmal erfolgreich verbunden gewesen (bleibt nach Disconnect gesetzt).
        /// </summary>
        public bool WasConnected { get; private set; }

        public bool IsConnected
        {
            // The reader is also asked, so a connection the reader reports as closed counts as not
            // connected even while the field is set.
            get { return reader != null && reader.IsConnected; }
        }

        public PCSCSmartCardManager(ISCardContext context, string readerName)
        {
            this.context = context;
            this.ReaderName = readerName;
        }

        public void Connect()
        {
            // A new SCardReader is created for each call and stored only on success, so a failed
            // Connect leaves the field as it was.
            ISCardReader cardReader = new SCardReader(context);
            // Shared mode lets other applications use the card at the same time; Any leaves the
            // choice between T=0 and T=1 to the reader.
            SCardError sc = cardReader.Connect(ReaderName, SCardShareMode.Shared, SCardProtocol.Any);
            // A card that is missing and a card removed during connect both map to
            // NoSmartcardException, which a reader scan can catch to try the next reader; every
            // other error name goes into a SmartcardException.
            if (sc == SCardError.NoSmartcard || sc == SCardError.RemovedCard)
            {
                throw new NoSmartcardException();
            }
            if (sc != SCardError.Success)
            {
                throw new SmartcardException(sc.ToString());
            }
            reader = cardReader;
            WasConnected = true;
        }

        public void Disconnect()
        {
            if (reader != null)
            {
                // Leave keeps the card powered and in its current state.
                reader.Disconnect(SCardReaderDisposition.Leave);
                reader = null;
            }
        }

        public ISCard GetCard()
        {
            // CardTypes.Find is given this manager itself, so card detection runs over this
            // connection.
            return CardTypes.Find(this);
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name, so debug output shows which card
        /// operation sent the APDU; Debug.WriteLine calls are dropped from builds without DEBUG.
        /// </summary>
        public TransmitResult SendAPDU(byte[] cmd, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Debug.WriteLine("SendAPDU from " + caller);
            return APDUCommandUtils.SendAPDU(reader, cmd);
        }

        public TransmitResult SendAPDU(string cmdHex, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Debug.WriteLine("SendAPDU from " + caller);
            return APDUCommandUtils.SendAPDU(reader, cmdHex);
        }

        public TransmitResult GetBuffer(byte[] cmd, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Debug.WriteLine("GetBuffer from " + caller);
            return APDUCommandUtils.GetBuffer(reader, cmd);
        }

        public TransmitResult GetBuffer(string cmdHex, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Debug.WriteLine("GetBuffer from " + caller);
            return APDUCommandUtils.GetBuffer(reader, cmdHex);
        }

        public TransmitResult SendAPDU(byte[] command, byte[] data, int le, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Debug.WriteLine("SendAPDU from " + caller);
            return APDUCommandUtils.SendAPDU(reader, command, data, le);
        }

        public void Dispose()
        {
            // Only the connection is closed here; the shared context stays open until the
            // management object is disposed.
            Disconnect();
        }
    }
}
