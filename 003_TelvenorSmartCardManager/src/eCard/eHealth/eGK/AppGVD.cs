/*
 * Reads one eGK data file through the shared CardAccess and unpacks it into bytes and text.
 * GetRawData fetches the card bytes once and keeps them. ReadData takes a two-byte length prefix
 * and gunzips that many bytes after it. GVD caches the unpacked bytes, and GVDAsString decodes
 * them as ISO-8859-15. A failed card read throws SmartcardException and caches nothing, so the
 * next access asks the card again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.SApp;

namespace Telvenor.SmartCardManager.eCard.eHealth.eGK
{
    public class AppGVD : SCApp<CardAccess>, ISDataApp
    {
        /// <summary>
        /// Raw card bytes; this stays null until a read succeeds.
        /// </summary>
        private byte[] data = null;
        /// <summary>
        /// Unpacked content; it is filled on the first GVD access and then reused.
        /// </summary>
        private byte[] _GVD = null;

        #region ISSApp
        public override string Name => "Geschützte Versichertendaten (EF.GVD)";

        public AppGVD(CardAccess cardAccess) : base(cardAccess)
        {
        }

        public byte[] GetRawData()
        {
            // Only a null cache triggers a card read, so later calls return the same array without
            // talking to the card.
            if (this.data == null)
            {
                var result = this.CardAccess.ReadGVD();
                if (result.State == TrasmitResultState.OK)
                {
                    this.data = result.Data;
                }
                else
                {
                    Debug.WriteLine("Fehler ReadGVD: " + result.StatusText);
                    // Nothing is stored here, so a failed read is retried on the next call instead
                    // of being remembered.
                    throw new SmartcardException(result.StatusText);
                }
            }
            return this.data;
        }
        #endregion

        /// <summary>
        /// Extract Zip File from Buffer
        /// </summary>
        /// <returns></returns>
        private byte[] ReadData()
        {
            var buff = GetRawData();

            // read 2 bytes for Zip-Size
            if (buff.Length < 3)
            {
                throw new InvalidDataException("ungültige Daten!");
            }
            // Big-endian length in the first two bytes: 0x01 0x2C gives 300, so the buffer must
            // hold at least 302 bytes.
            int size = (buff[1] | (buff[0] << 8));
            // Rejects a length that runs past the buffer end; without this check, the MemoryStream
            // constructor below would throw its own argument exception.
            if (size > buff.Length - 2)
            {
                throw new InvalidDataException("ungültige Daten!");
            }

            // Zip Extractor
            using (MemoryStream outStream = new MemoryStream())
            {
                // Only the size bytes after the prefix are decompressed; any bytes beyond them are
                // ignored.
                using (GZipStream stream = new GZipStream(new MemoryStream(buff, 2, size), CompressionMode.Decompress))
                {
                    stream.CopyTo(outStream);
                    stream.Close();
                }
                outStream.Close();
                return outStream.ToArray();
            }
        }
        #region GVD
        public byte[] GVD
        {

            get
            {
                // ReadData goes through GetRawData, so the first access may cause a card read and
                // can throw either SmartcardException or InvalidDataException.
                if (this._GVD == null)
                {
                    this._GVD = this.ReadData();
                }
                return this._GVD;
            }
        }

        public string GVDAsString
        {
            get
            {
                // The text is decoded again on every call; only the bytes are cached.
                return Encoding.GetEncoding("ISO-8859-15").GetString(this.GVD);
            }
        }
        #endregion
    }
}
