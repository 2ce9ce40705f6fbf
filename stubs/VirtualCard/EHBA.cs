/*
 * Stand-in für ein Gerät: eHBA mit den Anwendungen HPA und QES. Die QES hält das Zertifikat
 * EF.C.HP.QES (SFI 10), die PIN.QES (Referenz 81) mit Fehlbedienungszähler und PUK, MSE SET für das
 * Signaturverfahren (02 PKCS#1 v1.5, 05 PSS) und PSO COMPUTE DIGITAL SIGNATURE über einen Hashwert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace VirtualCard
{
    public class EHBA : Card
    {
        public const string HPA = "D2 76 00 01 46 02";
        public const string QES = "D2 76 00 00 66 01";

        private string pin, puk;
        private int pinRetries = 3, pukRetries = 10;
        private bool verified;
        private byte algorithm;
        private AsymmetricKeyParameter key;

        public override byte[] ATR => new byte[] { 0x3B, 0xD0, 0x96, 0xFF, 0x81, 0xB1, 0xFE, 0x45, 0x1F, 0xC7, 0xEA };

        public EHBA(Dictionary<string, string> options)
        {
            string keyFile;
            options.TryGetValue("pin", out pin);
            options.TryGetValue("puk", out puk);
            options.TryGetValue("key", out keyFile);
            pin = pin ?? "123456";
            puk = puk ?? "12345678";

            // The HPA application holds no files here, unlike a real eHBA's, whose HPA carries
            // certificates, so every READ BINARY by SFI in it answers 6A 82.
            Apps[HPA] = new Dictionary<int, byte[]>();
            Apps[QES] = new Dictionary<int, byte[]> { { 0x10, LoadOrMakeKey(keyFile).GetEncoded() } };
        }

        public override void Reset()
        {
            base.Reset();
            verified = false;
            algorithm = 0;
        }

        private X509Certificate LoadOrMakeKey(string file)
        {
            if (file != null && File.Exists(file))
            {
                using (var reader = new StreamReader(file))
                {
                    var pem = new PemReader(reader);
                    key = ((AsymmetricCipherKeyPair)pem.ReadObject()).Private;
                    return (X509Certificate)pem.ReadObject();
                }
            }
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            key = pair.Private;

            var name = new X509Name("CN=Virtueller eHBA, O=VirtualCard, C=DE");
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(5));
            certificateGenerator.SetPublicKey(pair.Public);
            // The certificate is self-signed with the card's own key and carries no extensions,
            // unlike a real eHBA's QES certificate, which a certification authority issues.
            X509Certificate certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", key));
            if (file != null)
            {
                using (var writer = new StreamWriter(file))
                {
                    var pem = new PemWriter(writer);
                    pem.WriteObject(pair);
                    pem.WriteObject(certificate);
                }
            }
            return certificate;
        }

        protected override byte[] Command(byte ins, byte p1, byte p2, byte[] data, int ne)
        {
            byte[] error;
            // Only PIN.QES (reference 81 in the QES application) exists here; a real eHBA also has
            // PIN.CH, and any PIN command aimed at it is answered 6A 88 by this stub.
            if ((ins == 0x20 || ins == 0x24 || ins == 0x2C) && (App != QES || p2 != 0x81))
            {
                return SW(0x6A, 0x88);
            }
            switch (ins)
            {
                case 0x20:
                    // VERIFY; ohne Daten: PIN-Status
                    if (data.Length == 0) return pinRetries == 0 ? SW(0x69, 0x83) : verified ? SW(0x90, 0x00) : SW(0x63, 0xC0 | pinRetries);
                    verified = (error = Check(data, pin, ref pinRetries, 3)) == null;
                    return error ?? SW(0x90, 0x00);
                case 0x24:
                    // CHANGE REFERENCE DATA: alte und neue PIN
                    string newPin = data.Length == 16 ? Decode(data, 8) : null;
                    if (newPin == null) return SW(0x6A, 0x80);
                    if ((error = Check(data, pin, ref pinRetries, 3)) != null) return error;
                    pin = newPin;
                    return SW(0x90, 0x00);
                case 0x2C:
                    // RESET RETRY COUNTER mit PUK (P1 01)
                    if (p1 != 1 || data.Length != 8) return SW(0x6A, 0x80);
                    if ((error = Check(data, puk, ref pukRetries, 10)) != null) return error;
                    pinRetries = 3;
                    return SW(0x90, 0x00);
                case 0x22:
                    return ManageSecurityEnvironment(p1, p2, data);
                case 0x2A:
                    return (p1 == 0x9E && p2 == 0x9A) ? Sign(data) : SW(0x6A, 0x86);
            }
            return base.Command(ins, p1, p2, data, ne);
        }

        /// <summary>
        /// Prüft einen Format-2-PIN-Block gegen das Geheimnis; null, wenn er stimmt.
        /// </summary>
        private static byte[] Check(byte[] data, string secret, ref int retries, int max)
        {
            if (retries == 0) return SW(0x69, 0x83);
            string given = Decode(data, 0);
            if (given == null) return SW(0x6A, 0x80);
            if (given != secret)
            {
                retries--;
                return SW(0x63, 0xC0 | retries);
            }
            retries = max;
            return null;
        }

        /// <summary>
        /// Format-2-PIN-Block: 2L, dann L Ziffern (je ein Halbbyte), aufgefüllt mit F
        /// </summary>
        private static string Decode(byte[] data, int at)
        {
            if (data.Length < at + 8 || data[at] >> 4 != 2) return null;
            int length = data[at] & 0x0F;
            var digits = new StringBuilder();
            for (int i = 0; i < 14; i++)
            {
                int nibble = data[at + 1 + i / 2] >> (i % 2 == 0 ? 4 : 0) & 0x0F;
                if (i < length && nibble > 9 || i >= length && nibble != 0x0F) return null;
                if (i < length) digits.Append((char)('0' + nibble));
            }
            return length < 4 || length > 12 ? null : digits.ToString();
        }

        private byte[] ManageSecurityEnvironment(byte p1, byte p2, byte[] data)
        {
            // RESTORE (F3): Sicherheitsumgebung p2, nichts weiter zu merken
            if (p1 == 0xF3) return SW(0x90, 0x00);
            if (p1 != 0x41 || p2 != 0xB6) return SW(0x6A, 0x86);
            // SET für DST: Schlüsselreferenz (84) und Algorithmus (80) als TLV
            for (int i = 0; i + 2 < data.Length; i += 2 + data[i + 1])
            {
                if (data[i] == 0x80) algorithm = data[i + 2];
            }
            if (algorithm != 0x02 && algorithm != 0x05)
            {
                algorithm = 0;
                return SW(0x6A, 0x80);
            }
            return SW(0x90, 0x00);
        }

        /// <summary>
        /// Signiert den übergebenen Hash: PKCS#1 v1.5 mit DigestInfo oder PSS (MGF1, Salz = Hashlänge).
        /// </summary>
        private byte[] Sign(byte[] hash)
        {
            if (App != QES || !verified) return SW(0x69, 0x82);
            if (algorithm == 0) return SW(0x69, 0x85);
            // die Bibliothek hasht mit SHA-256
            if (hash.Length != 32) return SW(0x6A, 0x80);
            const string digestName = "SHA-256";

            if (algorithm == 0x05)
            {
                PssSigner signer = PssSigner.CreateRawSigner(new RsaBlindedEngine(), DigestUtilities.GetDigest(digestName));
                signer.Init(true, key);
                signer.BlockUpdate(hash, 0, hash.Length);
                return SW(0x90, 0x00, signer.GenerateSignature());
            }
            byte[] digestInfo = new DigestInfo(new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(digestName), Org.BouncyCastle.Asn1.DerNull.Instance), hash).GetDerEncoded();
            var rsa = new Pkcs1Encoding(new RsaBlindedEngine());
            rsa.Init(true, key);
            return SW(0x90, 0x00, rsa.ProcessBlock(digestInfo, 0, digestInfo.Length));
        }
    }
}
