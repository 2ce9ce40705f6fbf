/*
 * Translates the status bytes of a PIN status query into PinStatus fields; unknown combinations
 * become an ErrorKey, which sets HasError.
 */
using System;
using Telvenor.SmartCardManager.SApp.Pin;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.eCard.eHealth.SApp.Pin
{
    public class EHealthPinStatus : PinStatus
    {

        public EHealthPinStatus(byte sw1, byte sw2)
        {


            // 90 00 means the PIN is active with no transport status.
            if (sw1 == 0x90 && sw2 == 0x00)
            {
                this.Active = true;
                this.RegularPassword = false;
                this.TransportStatus = 0;
            }
            else if (sw1 == 0x62)
            {
                // For 62 xx, SW2 C1 gives TransportStatus 1, C7 gives 7, and D0 marks the PIN
                // inactive; any other SW2 sets an error key.
                this.Active = true;
                this.RegularPassword = false;

                if (sw2 == 0xC1)
                {
                    this.TransportStatus = 1;
                }
                else if (sw2 == 0xC7)
                {
                    this.TransportStatus = 7;
                }
                else if (sw2 == 0xD0)
                {
                    this.Active = false;
                    this.RegularPassword = false;
                }
                else
                {
                    this.ErrorKey = "TransportStatusUnknown " + SCUtils.ToHexString(new Byte[] { sw2 });
                }
            }
            else if (sw1 == 0x63)
            {
                // The remaining tries come from SW2: 63 C3 gives 3. RegularPassword stays false
                // and TransportStatus stays 0.
                this.Active = true;
                RetryCounter = Convert.ToInt16(sw2 - 0xC0);
            }
            else if (sw1 == 0x69 && sw2 == 0x82)
            {
                this.ErrorKey = "SecurityStatusNotSatisfied";
            }
            else if (sw1 == 0x6A && sw2 == 0x88)
            {
                this.ErrorKey = "PasswordNotFound";
            }
            else
            {
                // Any unlisted pair becomes an error key containing the bytes, such as
                // "StatusUnknown: 6A 82".
                ErrorKey = "StatusUnknown: " + SCUtils.ToHexString(new Byte[] { sw1, sw2 });
            }
        }
    }
}
