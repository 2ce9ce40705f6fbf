// Stand-in for pcsc-sharp (PCSC.Iso7816): command and response APDUs, encoded and parsed by
// their ISO 7816-4 case.
using System;
using System.Collections.Generic;
using System.IO;

namespace PCSC.Iso7816
{
    public abstract class Apdu
    {
        public IsoCase Case { get; }
        public SCardProtocol Protocol { get; }

        protected Apdu(IsoCase isoCase, SCardProtocol protocol)
        {
            Case = isoCase;
            Protocol = protocol;
        }

        public abstract byte[] ToArray();
    }

    public class CommandApdu : Apdu
    {
        public byte CLA { get; set; }
        public byte INS { get; set; }
        public byte P1 { get; set; }
        public byte P2 { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Expected answer length; 0 means the maximum (256 short, 65536 extended).
        /// </summary>
        public int Le { get; set; }

        public CommandApdu(IsoCase isoCase, SCardProtocol protocol) : base(isoCase, protocol)
        {
        }

        public override byte[] ToArray()
        {
            var apdu = new MemoryStream();
            apdu.Write(new byte[] { CLA, INS, P1, P2 }, 0, 4);
            byte[] data = Data ?? new byte[0];
            switch (Case)
            {
                case IsoCase.Case2Short:
                    apdu.WriteByte((byte)Le);
                    break;
                case IsoCase.Case3Short:
                    WriteShortData(apdu, data);
                    break;
                case IsoCase.Case4Short:
                    WriteShortData(apdu, data);
                    // Under T=0 the answer is fetched with GET RESPONSE, so Le is not sent.
                    if (Protocol != SCardProtocol.T0) apdu.WriteByte((byte)Le);
                    break;
                case IsoCase.Case3Extended:
                case IsoCase.Case4Extended:
                    if (data.Length < 1 || data.Length > 65535) throw new ArgumentException("Lc außerhalb 1..65535", nameof(Data));
                    apdu.Write(new byte[] { 0, (byte)(data.Length >> 8), (byte)data.Length }, 0, 3);
                    apdu.Write(data, 0, data.Length);
                    if (Case == IsoCase.Case4Extended) apdu.Write(new byte[] { (byte)(Le >> 8), (byte)Le }, 0, 2);
                    break;
            }
            return apdu.ToArray();
        }

        private static void WriteShortData(MemoryStream apdu, byte[] data)
        {
            if (data.Length < 1 || data.Length > 255) throw new ArgumentException("Lc außerhalb 1..255", nameof(Data));
            apdu.WriteByte((byte)data.Length);
            apdu.Write(data, 0, data.Length);
        }
    }

    /// <summary>
    /// One answer of the card: data followed by SW1 SW2.
    /// </summary>
    public class ResponseApdu
    {
        private readonly byte[] response;

        /// <summary>
        /// Case and protocol do not change how an answer is read: it always ends in SW1 SW2.
        /// </summary>
        public ResponseApdu(byte[] response, IsoCase isoCase, SCardProtocol protocol)
        {
            if (response == null || response.Length < 2) throw new ArgumentException("Antwort ohne Statuswort", nameof(response));
            this.response = response;
        }

        public byte SW1 => response[response.Length - 2];
        public byte SW2 => response[response.Length - 1];
        public int StatusWord => (SW1 << 8) | SW2;
        public bool HasData => response.Length > 2;

        public byte[] GetData()
        {
            byte[] data = new byte[response.Length - 2];
            Array.Copy(response, data, data.Length);
            return data;
        }
    }

    /// <summary>
    /// All answers to one command (several when the card sent 61xx): the data joined, the status
    /// of the last one.
    /// </summary>
    public class Response
    {
        private readonly List<ResponseApdu> apdus = new List<ResponseApdu>();

        public void Add(ResponseApdu apdu)
        {
            apdus.Add(apdu);
        }

        private ResponseApdu Last => apdus[apdus.Count - 1];

        public byte SW1 => Last.SW1;
        public byte SW2 => Last.SW2;
        public int StatusWord => Last.StatusWord;
        public bool HasData => apdus.Exists(a => a.HasData);

        public byte[] GetData()
        {
            var data = new MemoryStream();
            foreach (ResponseApdu apdu in apdus)
            {
                byte[] part = apdu.GetData();
                data.Write(part, 0, part.Length);
            }
            return data.ToArray();
        }
    }
}
