/*
 * Stand-in für ein Gerät: Dateisystem und Kommandos einer Chipkarte nach ISO 7816-4 (SELECT per AID,
 * READ BINARY per SFI oder Offset) sowie die eGK mit EF.PD, EF.VD, EF.GVD und EF.StatusVD.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace VirtualCard
{
    public abstract class Card
    {
        /// <summary>
        /// Dateien je Anwendung (AID als Hex-Text) und kurzem Dateibezeichner (SFI)
        /// </summary>
        protected readonly Dictionary<string, Dictionary<int, byte[]>> Apps = new Dictionary<string, Dictionary<int, byte[]>>();

        protected string App;

        private byte[] currentFile;

        public abstract byte[] ATR { get; }

        public virtual void Reset()
        {
            App = null;
            currentFile = null;
        }

        protected static byte[] SW(int sw1, int sw2, byte[] data = null)
        {
            return (data ?? new byte[0]).Concat(new byte[] { (byte)sw1, (byte)sw2 }).ToArray();
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", " ");
        }

        /// <summary>
        /// Zerlegt das Kommando-APDU (Fälle 1 bis 4, kurz und erweitert) und führt es aus.
        /// </summary>
        public byte[] Process(byte[] apdu)
        {
            int n = apdu.Length - 4, lc = 0, pos = 4, ne = 0;
            if (n < 0) return SW(0x67, 0x00);
            if (n == 1)
            {
                ne = apdu[4] == 0 ? 256 : apdu[4];
            }
            else if (n > 1 && apdu[4] != 0)
            {
                lc = apdu[4];
                pos = 5;
                if (n == lc + 2) ne = apdu[n + 3] == 0 ? 256 : apdu[n + 3];
                else if (n != lc + 1) return SW(0x67, 0x00);
            }
            else if (n == 3)
            {
                ne = (apdu[5] << 8 | apdu[6]) == 0 ? 65536 : apdu[5] << 8 | apdu[6];
            }
            else if (n > 3)
            {
                lc = apdu[5] << 8 | apdu[6];
                pos = 7;
                if (n == lc + 5) ne = (apdu[n + 2] << 8 | apdu[n + 3]) == 0 ? 65536 : apdu[n + 2] << 8 | apdu[n + 3];
                else if (n != lc + 3) return SW(0x67, 0x00);
            }
            else if (n != 0)
            {
                return SW(0x67, 0x00);
            }
            if (apdu[0] != 0x00) return SW(0x6E, 0x00);
            byte[] data = new byte[lc];
            Array.Copy(apdu, pos, data, 0, lc);
            return Command(apdu[1], apdu[2], apdu[3], data, ne);
        }

        protected virtual byte[] Command(byte ins, byte p1, byte p2, byte[] data, int ne)
        {
            if (ins == 0xA4)
            {
                // SELECT nur per AID (P1 04)
                if (p1 != 0x04) return SW(0x6A, 0x86);
                if (!Apps.ContainsKey(Hex(data))) return SW(0x6A, 0x82);
                App = Hex(data);
                currentFile = null;
                return SW(0x90, 0x00);
            }
            if (ins == 0xB0)
            {
                return ReadBinary(p1, p2, ne);
            }
            return SW(0x6D, 0x00);
        }

        /// <summary>
        /// P1 mit gesetztem Bit 8: SFI in P1, Offset in P2, die Datei wird aktuelle Datei;
        /// sonst 15-Bit-Offset in P1/P2 in der aktuellen Datei. Le 00 heißt: bis zu 256 Byte, so viele
        /// da sind (90 00). Ein Offset hinter dem Dateiende ergibt 6B 00 (falsche Parameter P1-P2).
        /// </summary>
        private byte[] ReadBinary(byte p1, byte p2, int ne)
        {
            int offset = p2;
            if ((p1 & 0x80) != 0)
            {
                if ((p1 & 0x60) != 0) return SW(0x6A, 0x86);
                if (App == null || !Apps[App].TryGetValue(p1 & 0x1F, out currentFile)) return SW(0x6A, 0x82);
            }
            else
            {
                if (currentFile == null) return SW(0x69, 0x86);
                offset = p1 << 8 | p2;
            }
            if (offset >= currentFile.Length) return SW(0x6B, 0x00);

            bool all = ne == 0 || ne == 256 || ne == 65536;
            int count = Math.Min(all ? 256 : ne, currentFile.Length - offset);
            byte[] part = new byte[count];
            Array.Copy(currentFile, offset, part, 0, count);
            // weniger Daten als ausdrücklich verlangt: Dateiende erreicht (62 82)
            return count < ne && !all ? SW(0x62, 0x82, part) : SW(0x90, 0x00, part);
        }
    }

    public class EGK : Card
    {
        public const string HCA = "D2 76 00 00 01 02";

        public override byte[] ATR => new byte[] { 0x3B, 0xD3, 0x96, 0xFF, 0x81, 0xB1, 0xFE, 0x45, 0x1F, 0x07, 0x80, 0x81, 0x05, 0x2D };

        public EGK(Dictionary<string, string> options)
        {
            string status, timestamp;
            options.TryGetValue("status", out status);
            options.TryGetValue("timestamp", out timestamp);
            byte[] vd = Gzip(options["vd"]);
            byte[] gvd = Gzip(options["gvd"]);
            byte[] pd = Gzip(options["pd"]);
            int endVD = 8 + vd.Length;

            Apps[HCA] = new Dictionary<int, byte[]>
            {
                // EF.PD und EF.GVD: 2 Byte Länge, dann der gzip-Block
                { 0x01, Join(U16(pd.Length), pd) },
                // EF.VD: Offsets Anfang/Ende VD, Anfang/Ende GVD, dann beide gzip-Blöcke
                { 0x02, Join(U16(8), U16(endVD), U16(endVD), U16(endVD + gvd.Length), vd, gvd) },
                { 0x03, Join(U16(gvd.Length), gvd) },
                // EF.StatusVD: Status (1 Zeichen) und Zeitstempel yyyyMMddHHmmss
                { 0x0C, Encoding.ASCII.GetBytes((status ?? "0") + (timestamp ?? DateTime.UtcNow.ToString("yyyyMMddHHmmss"))) }
            };
        }

        private static byte[] Gzip(string file)
        {
            using (MemoryStream packed = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
                {
                    byte[] data = File.ReadAllBytes(file);
                    gzip.Write(data, 0, data.Length);
                }
                return packed.ToArray();
            }
        }

        private static byte[] U16(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
