/*
 * Sends command APDUs through a pcsc-sharp reader and wraps the outcome in a TransmitResult.
 * SendAPDU transmits a raw command, treats only status 90 00 as success, and hands READ BINARY
 * commands to GetBuffer. GetBuffer reads in 256-byte steps and concatenates the pieces. The
 * four-argument SendAPDU builds an extended case-4 APDU from a header, data and Le through
 * IsoReader. On failure every path returns either the card's SW1/SW2 or the PC/SC error text, so
 * TransmitResult.StatusText can report it.
 */
using System;
using System.Diagnostics;
using System.IO;
using PCSC;
using PCSC.Iso7816;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.PCSC
{
    public abstract class APDUCommandUtils
    {


        /// <summary>
        /// Hex text such as "00 A4 04 0C 00" is converted with SCUtils.FromHexString before
        /// sending.
        /// </summary>
        public static TransmitResult SendAPDU(ISCardReader reader, String command)
        {
            return SendAPDU(reader, SCUtils.FromHexString(command));
        }

        public static TransmitResult SendAPDU(ISCardReader reader, Byte[] command)
        {
            // An instruction byte of 0xB0 (READ BINARY) is sent to the paging reader, which then
            // uses only CLA, INS and P1 of the command.
            if ((command.Length > 2) && (command[1] == 0xB0)) return GetBuffer(reader, command);

            // https://www.openscdp.org/scripts/cardspecific_siemens.html
            IsoCase isoCase = IsoCase.Case2Short;

            // le counts the bytes after the 5-byte header, so a bare 5-byte command gives 0.
            int le = command.Length - 5;

            // The checks run in order and later ones override earlier ones. Any le from 1 to 256
            // under T0 or T1 therefore ends as an extended case: a header plus 6 data bytes under
            // T1 gives le 6 and Case4Extended. With le 0, or another protocol, the case stays
            // Case2Short. The case only tells ResponseApdu how to parse the answer.
            if (le > 0 && le <= 256 && SCardProtocol.T0 == reader.ActiveProtocol) isoCase = IsoCase.Case3Short;
            if (le > 0 && le <= 256 && SCardProtocol.T1 == reader.ActiveProtocol) isoCase = IsoCase.Case4Short;
            if (le > 0 && le <= 65535 && SCardProtocol.T0 == reader.ActiveProtocol) isoCase = IsoCase.Case3Extended;
            if (le > 0 && le <= 65535 && SCardProtocol.T1 == reader.ActiveProtocol) isoCase = IsoCase.Case4Extended;

            SCardPCI sCardPCI = new SCardPCI();
            IntPtr pci = SCardPCI.GetPci(reader.ActiveProtocol);
            byte[] buffer = new byte[65000];
            Debug.WriteLine(" call Command: " + BitConverter.ToString(command, 0, Math.Min(command.Length, 4)).Replace("-", " "));

            SCardError sc = reader.Transmit(pci, command, sCardPCI, ref buffer);

            if (sc == SCardError.Success)
            {
                // The status bytes come from the parsed response, not from the PC/SC return code,
                // which only reports transport success.
                ResponseApdu responseApdu = new ResponseApdu(buffer, isoCase, reader.ActiveProtocol);
                Debug.WriteLine(" responseApdu SW1: {0}, SW2: {1} Data: {2}", SCUtils.ToHexString(new byte[] { responseApdu.SW1 }), SCUtils.ToHexString(new byte[] { responseApdu.SW2 }),
                responseApdu.HasData ? "DataLength:" + responseApdu.GetData().Length : "No data received");
                // Only 90 00 counts as success. Status words such as 62 xx or 63 Cx come back as
                // ERROR carrying SW1 and SW2 for the caller to interpret.
                if (responseApdu.SW1 == 0x90 && responseApdu.SW2 == 0)
                {
                    return new TransmitResult(TrasmitResultState.OK, responseApdu.HasData ? responseApdu.GetData() : null);
                }
                else
                {
                    return new TransmitResult(TrasmitResultState.ERROR, responseApdu.SW1, responseApdu.SW2);
                }
            }
            else
            {
                Debug.WriteLine("SCardError:" + sc.ToString());
                // Transport failures carry the SCardError name as status text and leave SW1 and
                // SW2 at zero.
                return new TransmitResult(TrasmitResultState.ERROR, sc.ToString());
            }
        }

        public static TransmitResult GetBuffer(ISCardReader reader, Byte[] readCMD)
        {
            // Wraps the raw reader in an IsoReader so paged reads can use CommandApdu and
            // Response.
            IsoReader isoReader = new IsoReader(reader, false);

            return GetBuffer(isoReader, readCMD);
        }

        public static TransmitResult GetBuffer(ISCardReader reader, String readCMD)
        {
            return GetBuffer(reader, SCUtils.FromHexString(readCMD));
        }

        public static TransmitResult GetBuffer(IsoReader isoReader, Byte[] readCMD)
        {
            byte[] data = null;

            using (MemoryStream stream = new MemoryStream())
            {
                // The offset i grows by 256 per step whatever the card returned. The loop ends
                // only when the card answers with a status other than 90 00 or 62 82 (end of file
                // reached: the data that comes with it is the last piece).
                for (int i = 0; ; i += 256)
                {
                    // P2 is forced to 0 for the first read; the P1 of readCMD is used only there.
                    CommandApdu readAPDU = new CommandApdu(IsoCase.Case2Short, isoReader.ActiveProtocol) { CLA = readCMD[0], INS = readCMD[1], P1 = readCMD[2], P2 = 0 };

                    if (i > 0)
                    {
                        // Later reads put the offset into P1/P2: i = 256 gives P1 0x01 and P2
                        // 0x00, and i = 768 gives P1 0x03 and P2 0x00.
                        readAPDU.P1 = (byte)(i >> 8);
                        readAPDU.P2 = (byte)i;
                        Debug.WriteLine("Read " + readAPDU.P1 + " " + SCUtils.ToHexString(readAPDU.ToArray()));
                    }

                    Response response = isoReader.Transmit(readAPDU);
                    if (response.StatusWord != 0x9000 && response.StatusWord != 0x6282)
                    {
                        // A failure on the first read is reported as an error. A later failure
                        // ends the loop, and the bytes read so far are returned as OK.
                        if (i == 0) return new TransmitResult(TrasmitResultState.ERROR, response.SW1, response.SW2); else break;
                    }
                    byte[] read = response.GetData();
                    stream.Write(read, 0, read.Length);
                }
                data = stream.ToArray();
            }

            return new TransmitResult(TrasmitResultState.OK, data);
        }

        /// <summary>
        /// Only the first four bytes of command are used, as CLA, INS, P1 and P2. Data and le are
        /// set on an extended case-4 APDU whatever their sizes.
        /// </summary>
        public static TransmitResult SendAPDU(ISCardReader reader, Byte[] command, Byte[] data, int le)
        {
            IsoReader isoReader = new IsoReader(reader, false);
            CommandApdu commandApdu = new CommandApdu(IsoCase.Case4Extended, isoReader.ActiveProtocol)
            {
                CLA = command[0],
                INS = command[1],
                P1 = command[2],
                P2 = command[3],
                Data = data,
                Le = le
            };
            Debug.WriteLine(" call Command: " + SCUtils.ToHexString(new byte[] { command[0], command[1], command[2], command[3] }));
            Response response = isoReader.Transmit(commandApdu);
            // Success again means status 90 00; the error path logs and returns SW1/SW2 like the
            // raw SendAPDU.
            if (response.StatusWord != 0x9000)
            {
                Debug.WriteLine(" responseApdu SW1: {0}, SW2: {1} Data: {2}", SCUtils.ToHexString(new byte[] { response.SW1 }), SCUtils.ToHexString(new byte[] { response.SW2 }),
                response.HasData ? "DataLength:" + response.GetData().Length : "No data received");
                return new TransmitResult(TrasmitResultState.ERROR, response.SW1, response.SW2);
            }
            else return new TransmitResult(TrasmitResultState.OK, response.GetData());
        }
    }
}
