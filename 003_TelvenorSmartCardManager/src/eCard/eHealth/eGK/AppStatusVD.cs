/*
 * Reads a small eGK status file and parses fixed positions of it: byte 0 is a one-character
 * status, and bytes 1 to 14 hold a timestamp text. The raw bytes are fetched once through
 * CardAccess.ReadStatusVD and reused by every property. A failed read throws SmartcardException
 * and leaves nothing cached. Unlike the other eGK data apps, nothing here is decompressed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.SApp;

namespace Telvenor.SmartCardManager.eCard.eHealth.eGK
{
    public class AppStatusVD : SCApp<CardAccess>, ISDataApp
    {
        /// <summary>
        /// Raw card bytes; this stays null until a read succeeds.
        /// </summary>
        private byte[] data = null;

        #region ISSApp
        public override string Name => "VSD Status (EF.StatusVD)";

        public AppStatusVD(CardAccess cardAccess) : base(cardAccess)
        {
        }

        public byte[] GetRawData()
        {
            if (this.data == null)
            {
                var result = this.CardAccess.ReadStatusVD();
                if (result.State == TrasmitResultState.OK)
                {
                    this.data = result.Data;
                }
                else throw new SmartcardException(result.StatusText);
            }
            return this.data;
        }
        #endregion
        public string Status
        {
            get
            {
                var buff = GetRawData();
                // An empty buffer cannot hold the status byte.
                if (buff.Length < 1)
                {
                    throw new InvalidDataException("ungültige Daten!");
                }
                // Decoded with the system default encoding, not ISO-8859-15 as the other eGK apps
                // use.
                return Encoding.Default.GetString(buff, 0, 1);
            }
        }
        public string Timestamp
        {
            get
            {
                var buff = GetRawData();
                // Needs the status byte plus fourteen timestamp characters, which makes 15 bytes.
                if (buff.Length < 15)
                {
                    throw new InvalidDataException("ungültige Daten!");
                }
                // Fourteen characters, matching the length of the yyyyMMddHHmmss pattern used by
                // TimestampDT.
                return Encoding.Default.GetString(buff, 1, 14);
            }
        }

        public DateTime TimestampDT
        {
            get
            {

                // ParseExact throws FormatException when the text does not fit the pattern.
                // SpecifyKind only labels the value as UTC and shifts no hours.
                return DateTime.SpecifyKind(
                    DateTime.ParseExact(this.Timestamp, "yyyyMMddHHmmss",
                                        CultureInfo.InvariantCulture),
                    DateTimeKind.Utc);
            }
        }
    }
}
