/*
 * Reads one eGK file that holds two gzip blocks, located by a header of four big-endian 16-bit
 * values. ReadData unpacks both blocks in one pass into _VD and _GVD. The VD and GVD getters call
 * ReadData only while their own field is null, so the first access to either one fills both. Raw
 * bytes come once from CardAccess.ReadVD and stay cached. A failed read throws SmartcardException
 * and is retried on the next access.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.SApp;

namespace Telvenor.SmartCardManager.eCard.eHealth.eGK
{
    public class AppVD : SCApp<CardAccess>, ISDataApp
    {
        /// <summary>
        /// Raw card bytes; this stays null until a read succeeds.
        /// </summary>
        private byte[] data = null;
        /// <summary>
        /// First unpacked block; it is set by ReadData together with _GVD.
        /// </summary>
        private byte[] _VD = null;
        /// <summary>
        /// Second block of this same buffer, separate from the bytes AppGVD reads through ReadGVD.
        /// </summary>
        private byte[] _GVD = null;

        #region ISSApp
        public override string Name => "Allgemeine Versicherungsdaten(EF.VD)";

        public AppVD(CardAccess cardAccess) : base(cardAccess)
        {
        }

        public byte[] GetRawData()
        {
            if (this.data == null)
            {
                // Read only while the cache is empty, so VD and GVD access share one card read.
                var result = this.CardAccess.ReadVD();
                if (result.State == TrasmitResultState.OK)
                {
                    this.data = result.Data;
                }
                else throw new SmartcardException(result.StatusText);
            }
            return this.data;
        }
        #endregion
        /// <summary>
        /// Extract Zip File from Buffer
        /// </summary>
        /// <returns></returns>
        private void ReadData()
        {
            var buff = GetRawData();

            // Offsets
            if (buff.Length < 10)
            {
                throw new InvalidDataException("ungültige Daten!");
            }

            // read 2 bytes for Zip Offset 1 SIZE
            int offset1 = (buff[1] | (buff[0] << 8));

            // read 2 bytes for Zip Offset 2 SIZE
            int offset2 = (buff[3] | (buff[2] << 8));
            // The header holds start and end positions, so each block size is their difference.
            int size1 = offset2 - offset1;

            // read 2 bytes for Zip Offset 3 SIZE
            int offset3 = (buff[5] | (buff[4] << 8));

            // read 2 bytes for Zip Offset 4 SIZE
            int offset4 = (buff[7] | (buff[6] << 8));
            int size2 = offset4 - offset3;

            // Both blocks must end inside the buffer. Example: a header of 0x0008, 0x0064, 0x0064
            // and 0x00C8 gives size1 92 and size2 100. The second block ends at 200, so a buffer
            // shorter than 200 bytes is rejected.
            if (size1 < 0 || offset1 > buff.Length - size1 ||
                size2 < 0 || offset3 > buff.Length - size2)
            {
                throw new InvalidDataException("ungültige Daten!");
            }

            // Zip Extractor
            using (MemoryStream outStream = new MemoryStream())
            {
                // Unpacks the bytes from offset1 up to offset2.
                using (GZipStream stream = new GZipStream(new MemoryStream(buff, offset1, size1), CompressionMode.Decompress))
                {
                    stream.CopyTo(outStream);
                    stream.Close();
                }
                outStream.Close();
                this._VD = outStream.ToArray();
            }

            // Zip Extractor
            using (MemoryStream outStream = new MemoryStream())
            {
                // Unpacks the bytes from offset3 up to offset4.
                using (GZipStream stream = new GZipStream(new MemoryStream(buff, offset3, size2), CompressionMode.Decompress))
                {
                    stream.CopyTo(outStream);
                    stream.Close();
                }
                outStream.Close();
                this._GVD = outStream.ToArray();
            }
        }
        #region VD
        public byte[] VD
        {
            get
            {
                if (this._VD == null)
                {
                    // Fills both fields. If the second block fails to unpack, _VD is already set
                    // but _GVD stays null, and a later GVD access reruns the whole read.
                    this.ReadData();
                }
                return this._VD;
            }
        }

        public string VDAsString
        {
            get
            {
                // Decoded as ISO-8859-15 on each call; only the bytes are cached.
                return Encoding.GetEncoding("ISO-8859-15").GetString(this.VD);
            }
        }
        #endregion

        #region GVD
        public byte[] GVD
        {
            get
            {
                if (this._GVD == null)
                {
                    this.ReadData();
                }
                return this._GVD;
            }
        }

        public string GVDAsString
        {
            get
            {
                // Same decoding as VDAsString, applied to the second block.
                return Encoding.GetEncoding("ISO-8859-15").GetString(this.GVD);
            }
        }
        #endregion
    }
}
