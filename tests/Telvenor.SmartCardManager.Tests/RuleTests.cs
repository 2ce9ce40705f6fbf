/*
 * Checks single rules of the card library: how a PIN becomes a format-2 block, and how a PIN
 * status word maps to active flag, retry counter, transport status and error key. With a virtual
 * card process it also checks three things: EF.PD read over several pages, errors when eGK files
 * are read on a card without them, and a signature attempt with a wrong PIN.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Telvenor.SmartCardManager.eCard.eHealth.eGK;
using Telvenor.SmartCardManager.eCard.eHealth.eHBA;
using Telvenor.SmartCardManager.eCard.eHealth.SApp.Pin;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.Utils;
using Xunit;

namespace Telvenor.SmartCardManager.Tests
{
    /// <summary>
    /// Regeln, auf denen die Aufgaben ruhen
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A format-2 block starts with nibble 2 and the PIN length, then packs the digits as
        /// nibbles and pads with F to eight bytes: for 12345 that gives 25, then 12 34 5F, then
        /// four FF.
        /// </summary>
        [Theory]
        [InlineData("123456", "26 12 34 56 FF FF FF FF")]
        [InlineData("12345", "25 12 34 5F FF FF FF FF")]
        public void PinBlockIsFormat2(string pin, string block)
        {
            Assert.Equal(block, SCUtils.ToHexString(SCUtils.GetFormat2PIN(pin)));
        }

        [Fact]
        public void PinBlockRefusesTooShortPin()
        {
            // Three digits must throw rather than be padded into a block.
            Assert.Throws<System.ArgumentException>(() => SCUtils.GetFormat2PIN("123"));
        }

        /// <summary>
        /// 63 C2 gives a retry counter of 2. 62 C1 and 62 C7 give transport status 1 and 7, but 62
        /// C3 keeps 0 and sets TransportStatusUnknown C3. 62 D0 is inactive with no key, and an
        /// unmapped word such as 6A 82 becomes StatusUnknown with both bytes.
        /// </summary>
        [Theory]
        [InlineData(0x90, 0x00, true, 0, 0, null)]
        [InlineData(0x63, 0xC2, true, 2, 0, null)]
        [InlineData(0x62, 0xC1, true, 0, 1, null)]
        [InlineData(0x62, 0xC7, true, 0, 7, null)]
        [InlineData(0x62, 0xD0, false, 0, 0, null)]
        [InlineData(0x62, 0xC3, true, 0, 0, "TransportStatusUnknown C3")]
        [InlineData(0x69, 0x82, false, 0, 0, "SecurityStatusNotSatisfied")]
        [InlineData(0x6A, 0x88, false, 0, 0, "PasswordNotFound")]
        [InlineData(0x6A, 0x82, false, 0, 0, "StatusUnknown: 6A 82")]
        public void PinStatusFollowsStatusWord(int sw1, int sw2, bool active, int retries, int transport, string error)
        {
            var status = new EHealthPinStatus((byte)sw1, (byte)sw2);
            Assert.Equal(active, status.Active);
            Assert.Equal(retries, status.RetryCounter);
            Assert.Equal(transport, status.TransportStatus);
            Assert.Equal(error, status.ErrorKey);
        }

        [Fact]
        public void EgkDataOverSeveralPagesIsUnpacked()
        {
            // zufälliger Text packt schlecht: EF.PD wird über mehrere 256-Byte-Seiten gelesen
            string file = Path.Combine(Path.GetTempPath(), "VirtualCard-PD-gross.xml");
            // A fixed seed keeps the text the same on every run, so a failure repeats.
            var random = new Random(1);
            // 300 eight-digit hex numbers make 2400 characters plus the tags.
            string text = "<PD>" + string.Concat(Enumerable.Range(0, 300).Select(i => random.Next().ToString("X8"))) + "</PD>";
            File.WriteAllText(file, text);
            using (var card = CardProcess.EGK("--pd " + file))
            {
                var egk = (SCardEGK)card.Reader.GetCard();
                // More than 768 raw bytes shows the read went beyond three pages before unpacking.
                Assert.True(egk.PD.GetRawData().Length > 3 * 256);
                Assert.Equal(text, egk.PD.PDAsString);
            }
        }

        [Fact]
        public void EgkReadOnACardWithoutTheFilesThrowsTheCardStatus()
        {
            using (var card = CardProcess.EHBA())
            {
                // An eHBA has no eGK files, so the eGK object is built on the reader directly
                // instead of through GetCard.
                var egk = new SCardEGK(card.Reader);
                // 6A 82 is the ISO 7816 file-not-found status, carried at the start of the
                // exception message.
                Assert.StartsWith("Status: 6A 82", Assert.Throws<SmartcardException>(() => egk.StatusVD.Status).Message);
                Assert.Throws<SmartcardException>(() => egk.PD.PD);
                Assert.Throws<SmartcardException>(() => egk.VD.VD);
                Assert.Throws<SmartcardException>(() => egk.GVD.GVD);
            }
        }

        [Fact]
        public void SignatureNeedsTheRightPin()
        {
            using (var card = CardProcess.EHBA())
            {
                var qes = ((SCardEHBA)card.Reader.GetCard()).QES;
                // The card rejects this PIN with 63 C2, wrong PIN with two tries left, and the
                // message carries that status as is.
                qes.Pin = "654321";
                var error = Assert.Throws<SmartcardException>(() => qes.GenerateSignature(new MemoryStream(new byte[] { 1 })));
                Assert.Equal("Status: 63 C2", error.Message);
            }
        }
    }
}
