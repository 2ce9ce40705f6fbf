/*
 * Outcome of one card exchange: a state plus either response data, the card's SW1/SW2, or a text
 * from the PC/SC layer. StatusText turns the status bytes into a readable message from the
 * ErrorCodes resources.
 */
using System;
using System.Resources;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.PCSC
{
    public class TransmitResult
    {
        public TrasmitResultState State { get; }

        public Byte[] Data { get; }
        public Byte SW1 { get; }

        public Byte SW2 { get; }

        /// <summary>
        /// Used for success; SW1 and SW2 stay 0, so StatusText reads "Status: 00 00".
        /// </summary>
        public TransmitResult(TrasmitResultState state, Byte[] data)
        {
            this.State = state;
            Data = data;
            SW1 = 0;
            SW2 = 0;
        }

        public TransmitResult(TrasmitResultState state, byte SW1, byte SW2)
        {
            this.State = state;
            Data = new byte[] { };
            this.SW1 = SW1;
            this.SW2 = SW2;
        }

        public TransmitResult(TrasmitResultState state, string statusText)
        {
            this.State = state;
            Data = new byte[] { };
            this._statusText = statusText;
        }

        private string _statusText;



        public string StatusText
        {
            get
            {
                // An explicit text from the PC/SC layer takes priority over the status bytes.
                if (!string.IsNullOrEmpty(_statusText)) return _statusText;

                String text = "";
                try
                {
                    // The key is "err" plus the status in hex joined by an underscore, so 69 82
                    // gives "err69_82". A missing key yields null, which concatenates as empty and
                    // leaves "Status: 69 82".
                    var key = ("err" + SCUtils.ToHexString(new byte[] { SW1, SW2 })).Replace(" ", "_");
                    text = ErrorCodes.ResourceManager.GetString(key);

                }
                catch (Exception)
                {
                }
                text = "Status: " + SCUtils.ToHexString(new byte[] { SW1, SW2 }) + " " + text;
                return text.Trim();
            }
        }
    }
}
