/*
 * Runs each library task end to end against a virtual card process. The tasks are listing readers
 * and detecting the card type, an empty reader, and reading eGK status and insurance files
 * compared with the XML they came from. They also cover reading the eHBA QES certificate, the
 * whole PIN cycle, signing and verifying in two schemes, and raw APDUs with their status texts.
 * Each card test opens its own CardProcess in a using block, so it is disposed when the test ends.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.OpenSsl;
using Telvenor.Core.Security;
using Telvenor.SmartCardManager.eCard.eHealth.eGK;
using Telvenor.SmartCardManager.eCard.eHealth.eHBA;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.SApp.Pin;
using CardAccess = Telvenor.SmartCardManager.eCard.eHealth.eHBA.CardAccess;
using Xunit;

namespace Telvenor.SmartCardManager.Tests
{
    /// <summary>
    /// Die Aufgaben der Bibliothek, jeweils mit der virtuellen Karte an pcscd
    /// </summary>
    public class SmartCardTests
    {
        /// <summary>
        /// Loads a reference XML file from the card process folder and decodes it as ISO-8859-15,
        /// the text the library's strings must equal.
        /// </summary>
        private static string Xml(string file)
        {
            return Encoding.GetEncoding("ISO-8859-15").GetString(File.ReadAllBytes(Path.Combine(CardProcess.Dir, file)));
        }

        private static AppQES Qes(CardProcess card)
        {
            return ((SCardEHBA)card.Reader.GetCard()).QES;
        }

        [Theory]
        [InlineData("egk", SCType.eGK)]
        [InlineData("ehba", SCType.eHBA)]
        public void ListsReadersConnectsAndDetectsCard(string kind, SCType type)
        {
            using (var card = kind == "egk" ? CardProcess.EGK() : CardProcess.EHBA())
            {
                // The reader holding the virtual card must be among the names the management
                // object lists.
                Assert.Contains(card.Reader.ReaderName, card.Management.ReaderNames);
                Assert.True(card.Reader.IsConnected);
                Assert.Equal(type, card.Reader.GetCard().Type);
            }
        }

        [Fact]
        public void EmptyReaderHasNoCard()
        {
            using (var management = new PCSCSmartCardManagement())
            {
                // VpcdReader gives a reader with no card inserted, so Connect must throw
                // NoSmartcardException and leave the reader unconnected.
                ISmartCardManager reader = management.GetReader(CardProcess.VpcdReader(management));
                Assert.Throws<NoSmartcardException>(() => reader.Connect());
                Assert.False(reader.IsConnected);
            }
        }

        [Fact]
        public void ReadsEgkStatusAndInsuranceData()
        {
            // The status and a timestamp in yyyyMMddHHmmss form are passed to the card; the
            // timestamp must come back as a UTC DateTime.
            using (var card = CardProcess.EGK("--status 1 --timestamp 20261218093000"))
            {
                var egk = (SCardEGK)card.Reader.GetCard();
                Assert.Equal("1", egk.StatusVD.Status);
                Assert.Equal(new DateTime(2026, 12, 18, 9, 30, 0, DateTimeKind.Utc), egk.StatusVD.TimestampDT);
                Assert.Equal(Xml("Data/PD.xml"), egk.PD.PDAsString);
                Assert.Contains("Müller", egk.PD.PDAsString);
                Assert.Equal(Xml("Data/VD.xml"), egk.VD.VDAsString);
                Assert.Equal(Xml("Data/GVD.xml"), egk.VD.GVDAsString);
                // GetApp finds the application by its display name, and its GVD text must equal
                // what the VD app gives.
                Assert.Equal(Xml("Data/GVD.xml"), ((AppGVD)egk.GetApp("Geschützte Versichertendaten (EF.GVD)")).GVDAsString);
            }
        }

        [Fact]
        public void ReadsEhbaQesCertificate()
        {
            using (var card = CardProcess.EHBA())
            {
                var qes = Qes(card);
                var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(qes.Certificate);
                Assert.Contains("CN=Virtueller eHBA", certificate.Subject);
                using (var pem = new StreamReader(CardProcess.KeyFile))
                {
                    // The first object in the key file is read and dropped, so the second, the
                    // certificate, is compared as DER bytes with the card's.
                    new PemReader(pem).ReadObject();
                    Assert.Equal(((Org.BouncyCastle.X509.X509Certificate)new PemReader(pem).ReadObject()).GetEncoded(), qes.Certificate);
                }
                // die Karte hat keine Attributzertifikate: Fehler beim ersten Lesen
                Assert.Null(qes.CertificateAC1);
            }
        }

        [Fact]
        public void ManagesEhbaPin()
        {
            using (var card = CardProcess.EHBA("--pin 1234 --puk 12345678"))
            {
                var qes = Qes(card);
                // A fresh PIN has three tries and a wrong one leaves two. After the right PIN the
                // status word is 90 00, which carries no count, so 0 is reported.
                Assert.Equal(3, qes.GetStatus().RetryCounter);
                PinCheck check = qes.CheckPin("9999");
                Assert.False(check.Correct);
                Assert.Equal(2, check.TryCounter);
                Assert.True(qes.CheckPin("1234").Correct);
                Assert.Equal(0, qes.GetStatus().RetryCounter);

                // After ChangePin the old PIN fails and the new one works; changing again with the
                // old PIN throws.
                qes.ChangePin("1234", "567890");
                Assert.False(qes.CheckPin("1234").Correct);
                Assert.True(qes.CheckPin("567890").Correct);
                Assert.Throws<SmartcardException>(() => qes.ChangePin("1234", "4321"));

                // Three wrong tries use up the counter.
                for (int i = 0; i < 3; i++) qes.CheckPin("0000");
                // gesperrt: auch die richtige PIN wird abgewiesen, ohne verbleibende Versuche
                check = qes.CheckPin("567890");
                Assert.Equal((false, 0), (check.Correct, check.TryCounter));
                // 69 83 is not one of the mapped status words, so it shows up only as
                // StatusUnknown.
                Assert.Equal("StatusUnknown: 69 83", qes.GetStatus().ErrorKey);
                // Reset needs the PUK given at start, 12345678. A wrong PUK throws; the right one
                // restores three tries and keeps the changed PIN.
                Assert.Throws<SmartcardException>(() => qes.ResetRetryCounter("87654321"));
                qes.ResetRetryCounter("12345678");
                Assert.Equal(3, qes.GetStatus().RetryCounter);
                Assert.True(qes.CheckPin("567890").Correct);
            }
        }

        /// <summary>
        /// Both schemes hash with SHA-256; AlgorithmName is read after a successful verify.
        /// </summary>
        [Theory]
        [InlineData(CardAccess.EncryptAlgorithms.signPSS, "SHA256WITHRSAANDMGF1")]
        [InlineData(CardAccess.EncryptAlgorithms.signPKCS1_V1_5, "SHA256WITHRSA")]
        public void SignsAndVerifies(CardAccess.EncryptAlgorithms algorithm, string algorithmName)
        {
            using (var card = CardProcess.EHBA())
            {
                var qes = Qes(card);
                qes.EncryptAlgorithm = algorithm;
                qes.Pin = "123456";
                byte[] text = Encoding.UTF8.GetBytes("Arztbrief vom 18.12.2026");
                byte[] other = Encoding.UTF8.GetBytes("Arztbrief vom 19.12.2026");
                byte[] signature = qes.GenerateSignature(new MemoryStream(text));

                Assert.True(qes.VerifySignature(signature, new MemoryStream(text)));
                Assert.Equal(algorithmName, qes.AlgorithmName);
                Assert.False(qes.VerifySignature(signature, new MemoryStream(other)));
                // FindAlgorithm finds no scheme that fits the changed text with this signature and
                // certificate.
                Assert.Equal("", SignAlgorithmFinder.FindAlgorithm(other, signature, qes.Certificate));
            }
        }

        [Fact]
        public void SendsRawApdusWithStatusText()
        {
            using (var card = CardProcess.EHBA())
            {
                // Selecting the QES application first gives the READ BINARY below the file context
                // it reads in.
                Assert.Equal(TrasmitResultState.OK, card.Reader.SendAPDU(CardAccess.CMD_SELECT_APP_QES).State);
                // READ BINARY geht an GetBuffer und liest seitenweise bis zum Dateiende
                Assert.Equal(Qes(card).Certificate, card.Reader.SendAPDU("00 B0 90 00 00").Data);

                // PSO COMPUTE DIGITAL SIGNATURE over 32 zero bytes with no PIN verified is refused
                // with 69 82, security status not satisfied, and the state is ERROR.
                TransmitResult result = card.Reader.SendAPDU("00 2A 9E 9A 20 " + BitConverter.ToString(new byte[32]).Replace("-", " "));
                Assert.Equal(TrasmitResultState.ERROR, result.State);
                Assert.StartsWith("Status: 69 82 Abgebrochen, Fehlereingabe 3.", result.StatusText);
                // 00 84 is GET CHALLENGE; 6D 00 means the instruction is not supported, and no
                // extra text follows.
                Assert.Equal("Status: 6D 00", card.Reader.SendAPDU("00 84 00 00 08").StatusText);
                // VERIFY with no data asks for the PIN state only; 63 C3 means three tries are
                // left.
                Assert.Equal("Status: 63 C3", card.Reader.SendAPDU("00 20 00 81").StatusText);
            }
        }
    }
}
