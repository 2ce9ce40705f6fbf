/*
 * Static helpers for card commands and PIN blocks. FromHexString and ToHexString convert between
 * byte arrays and space-separated hex text such as "00 A4", the form in which commands are written
 * elsewhere. GetFormat2PIN packs a numeric PIN into the 8-byte format 2 block, and GetFormat2PUK
 * encodes a PUK the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Telvenor.SmartCardManager.Utils
{
    public abstract class SCUtils
    {
        /// <summary>
        /// True when the list is null or holds no names.
        /// </summary>
        public static bool NoReaderFound(ICollection<String> readerNames)
        {
            return readerNames == null || readerNames.Count < 1;
        }

        /// <summary>
        /// Decodes with Encoding.Default, the system ANSI code page on .NET Framework, so the
        /// result depends on machine settings; null gives null.
        /// </summary>
        public static String ConvertToString(Byte[] data)
        {
            if (data != null)
            {
                return Encoding.Default.GetString(data);
            }
            return null;
        }

        public static Byte[] FromHexString(String hexString)
        {
            if (hexString == null)
                return null;

            // Spaces are stripped first, so "00 A4 04" and "00A404" give the same three bytes.
            // Other separators are not removed and make byte.Parse fail.
            hexString = hexString.Replace(" ", "");
            // Checked after stripping spaces: "0 A4" becomes "0A4", three characters, and throws.
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException("hex string needs an even number of chars", "hexString");
            }

            int size = hexString.Length / 2;
            byte[] rv = new byte[size];
            for (int i = 0; i < size; i++)
            {
                // Each pair of characters becomes one byte, parsed independently of culture; upper
                // and lower case are both accepted.
                rv[i] = byte.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber,
                                   System.Globalization.CultureInfo.InvariantCulture);
            }

            return rv;
        }

        public static String ToHexString(Byte[] byteArray)
        {
            // BitConverter yields "00-A4-04"; replacing the hyphens gives the space-separated form
            // that FromHexString reads.
            String value = BitConverter.ToString(byteArray);
            value = value.Replace("-", " ");
            return value;
        }

        /// <summary>
        /// https://de.wikipedia.org/wiki/Personal_Identification_Number#PIN-Block
        /// </summary>
        public static Byte[] GetFormat2PUK(String puk)
        {
            return GetFormat2PIN(puk);
        }

        /// <summary>
        /// https://de.wikipedia.org/wiki/Personal_Identification_Number#PIN-Block
        /// </summary>
        public static Byte[] GetFormat2PIN(String pin)
        {
            if (pin.Length < 4 || pin.Length > 12)
            {
                throw new ArgumentException("Wrong PIN length", "pin");
            }

            /*
            https://www.openscdp.org/scripts/cardspecific_slbcos.html#VERIFY

            Format 2 PIN Block

            Format 2 PIN-Block, 1 Byte length, PIN values padded with 0xFF to a 8 byte length.
            2 PIN-Digits are encoded in 1 Byte (1 nibble each). For EMV transaction specific infos see
            http://www.emvco.com/specifications.aspx?id=178 
            
            https://en.wikipedia.org/wiki/Personal_identification_number#PIN_block
            */

            Byte[] pinArr = new byte[8] {

                (byte) (0x20 | pin.Length), 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };

            char[] charArr = pin.ToCharArray();

            // pos_ starts at 1 because byte 0 holds control nibble 2 and the PIN length (0x20 | 4
            // = 0x24 for four digits). Bytes 1 to 7 start as 0xFF padding.
            int pos_ = 1;

            // Two digits are packed per byte, high nibble first, so "1234" gives 24 12 34 FF FF FF
            // FF FF. Each character is taken as its offset from '0', so only the digits 0 to 9
            // give valid nibbles.
            for (int i = 0; i < charArr.Length; i += 2)
            {
                byte b1 = (byte)(charArr[i   ] - '0'); // PIN[0] -> 0x03,  '0' corresponds to 48 == '0' - '0' == binary 0x00
                byte b2 = (byte)(i + 1 < charArr.Length ? charArr[i+ 1] - '0' : 0x0F); // PIN[1] -> 0x00, odd length: F pad
                pinArr[pos_] = (byte)((b1 << 4) | b2); // 0x30
                pos_++;
            }

            return pinArr;
        }

        /// <summary>
        /// Older variant that accepts only 4- or 6-digit PINs and writes each byte explicitly.
        /// "123456" gives 26 12 34 56 FF FF FF FF, while a 4-digit PIN leaves byte 3 as FF. Other
        /// lengths throw a plain Exception.
        /// </summary>
        public static Byte[] GetFormat2PIN_OLD(String pin)
        {
            if (pin.Length != 6 && pin.Length != 4)
            {
                throw new Exception("Wrong PIN length");
            }

            Byte[] pinArr = new Byte[8];

            pinArr[0] = (byte)(0x20 | pin.Length);  // 0x20 codifies the pin length

            char[] charArr = pin.ToCharArray();

            // https://en.wikipedia.org/wiki/Personal_identification_number#PIN_block
            byte c = (byte)(charArr[0] - '0');
            pinArr[1] = (byte)((c << 4) | (charArr[1] - '0'));
            // Subtraction binds tighter than the shift in C#, so charArr[2] - '0' << 4 shifts the
            // digit value.
            pinArr[2] = (byte)((charArr[2] - '0' << 4) | (charArr[3] - '0'));

            if (pin.Length == 6)
            {
                pinArr[3] = (byte)((charArr[4] - '0' << 4) | (charArr[5] - '0'));
            }
            else
            {
                pinArr[3] = 0xff;
            }

            pinArr[4] = 0xff;
            pinArr[5] = 0xff;
            pinArr[6] = 0xff;
            pinArr[7] = 0xff;
            return pinArr;
        }
    }
}
