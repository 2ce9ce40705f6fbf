/*
 * Base for card-specific access classes. It keeps the ISmartCardManager it was given and offers
 * helpers that forward hex strings or byte arrays to it, each tagged with a label. The constants
 * are ISO 7816-4 command prefixes, mostly ending before the last parameter byte, which subclasses
 * complete with P2, lengths and data. SendAPDUWithErrorCheck turns a failed result into a
 * SmartcardException, SendAPDUs runs a sequence until the first failure, and SendSelectAID builds
 * a SELECT by AID.
 */
using System;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.eCard
{
    public abstract class AbstractCardAccess : ICardAccess
    {
        // https://www.cardwerk.com/smart-card-standard-iso7816-4-section-5-basic-organizations/#chap5_1_2

        public const string CMD_SELECT_IDLEN6 = "00 A4 04 0c 06 ";

        /// <summary>
        /// Same as CMD_SELECT_IDLEN6 but with length 00; SendSelectAID overwrites that byte with
        /// the real AID length.
        /// </summary>
        public const string CMD_SELECT = "00 A4 04 0c 00 ";

        /// <summary>
        /// READ BINARY prefix; P1 and P2 follow. The trailing spaces do no harm because
        /// FromHexString strips spaces.
        /// </summary>
        public const string CMD_READ_BINARY_BASE = "00 B0 ";

        /// <summary>
        /// File identifier 3F00, the master file in ISO 7816-4.
        /// </summary>
        protected static readonly byte[] MASTER_FILE = new byte[] { 0x3F, 0x00 };

        public const string CMD_ERASE_BINARY = "00 0E 00 00";

        public const string CMD_CHANGE_REFERENCE_DATA = "00 24 00 ";

        public const string CMD_PIN_VERIFY = "00 20 00 ";

        /// <summary>
        /// https://www.cardwerk.com/smart-card-standard-iso7816-4-section-7-basic-interindustry-commands/#table6
        /// 
        /// Verifying the PIN //  PIN / Password verification
        /// Bei e-Signaturen verifiziert man die PIN-Nummer, welche dann die digitale Signatur möglich macht.
        /// </summary>
        public const string CMD_PIN_GET_STATUS = "00 20 00 ";

        public const string CMD_RESET_RETRY_COUNTER = "00 2C 01 ";

        public const string CMD_PRE_COMPUTE_DIGITAL_SIGNTURE = "00 2A 9E ";

        protected ISmartCardManager Reader { get; private set; }

        public AbstractCardAccess(ISmartCardManager reader)
        {
            this.Reader = reader;
        }

        /// <summary>
        /// Connects only when not yet connected, so it can be called repeatedly.
        /// </summary>
        public void ConnectReader()
        {
            if (!Reader.IsConnected)
            {
                Reader.Connect();
            }
        }

        /// <summary>
        /// Disconnects only when connected, so repeated calls do nothing.
        /// </summary>
        public void DisconnectReader()
        {
            if (Reader.IsConnected)
            {
                Reader.Disconnect();
            }
        }

        protected TransmitResult EraseBinary()
        {
            return Reader.SendAPDU(CMD_ERASE_BINARY, "EraseBinary");
        }

        protected TransmitResult GetBuffer(byte[] cmd)
        {
            return Reader.GetBuffer(cmd, nameof(GetBuffer));
        }

        protected TransmitResult GetBuffer(String cmd)
        {
            return Reader.GetBuffer(cmd, nameof(GetBuffer));
        }

        protected TransmitResult SendAPDU(String cmd)
        {
            return Reader.SendAPDU(cmd, "SendAPDU");
        }

        /// <summary>
        /// Interpretiert die Ergebnis-Codes als Erfolg ('9000') oder einen speziellen Fehler und liefert dann nur die Daten zurück.
        /// </summary>
        protected byte[] SendAPDUWithErrorCheck(String cmd)
        {
            TransmitResult result = Reader.SendAPDU(cmd, nameof(SendAPDUWithErrorCheck));
            if (result.State == TrasmitResultState.OK)
            {
                return result.Data;
            }
            throw new SmartcardException(result.StatusText);
        }

        protected TransmitResult SendAPDU(String command, byte[] data, int le)
        {
            // The header comes in as hex and is converted here; data and le are passed on
            // separately.
            return Reader.SendAPDU(SCUtils.FromHexString(command), data, le, nameof(SendAPDU));
        }

        protected TransmitResult SendAPDUs(String[] commands)
        {
            // Starts as an error, so an empty command list returns that error and never a success.
            TransmitResult result = new TransmitResult(TrasmitResultState.ERROR, "init With Error");
            foreach (String cmd in commands)
            {
                // Stops at the first failing command and returns its result; when all succeed, the
                // last result is returned.
                result = SendAPDU(cmd);
                if (result.State != TrasmitResultState.OK)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// The first APDU command issued to the card after reset is always the select command, which is used to select
        /// an application. A card application is a collection of files and/or DFs, with Application Identifier
        /// (AID, see clause 8.6) together with files designated by Short File Identifier (SFI, see clause 8.4.2).
        /// https://www.openscdp.org/scripts/smart_card_structure.html
        /// 
        /// https://www.cardwerk.com/smart-card-standard-iso7816-4-section-7-basic-interindustry-commands/#chap7_1_2
        /// </summary>
        protected TransmitResult SendSelectAID(byte[] applicationId)
        {
            // a4 = Instruction Code  04 = SELECT FILE 0C = First or only command in chain


            byte[] start = SCUtils.FromHexString(CMD_SELECT);
            // A 6-byte AID gives the header 00 A4 04 0C 00 with byte 4 set to 06, then the AID: 11
            // bytes in all.
            byte[] result = new byte[start.Length + applicationId.Length];
            System.Array.Copy(start, 0, result, 0, start.Length);
            result[4] = (byte)applicationId.Length;
            System.Array.Copy(applicationId, 0, result, start.Length, applicationId.Length);

            return Reader.SendAPDU(result, "SendSelectAID");
        }

    }
}
