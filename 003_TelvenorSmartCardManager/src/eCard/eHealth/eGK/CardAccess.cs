/*
 * Card access layer for the eGK. It holds the application identifier and the read commands as hex
 * strings and sends them through the AbstractCardAccess base. Each read method first selects the
 * eGK application, then sends one read command and returns that result unchanged. Success checks
 * and caching are left to the App classes that call it. The select result is discarded, so only
 * the read's TransmitResult reaches the caller.
 */
using PCSC.Iso7816;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.eCard.eHealth.eGK
{
    /// <summary>
    /// Card Access Layer - CAL
    /// </summary>
    public class CardAccess: AbstractCardAccess
    {
        public const string ATR = "";

        public CardAccess(ISmartCardManager reader): base(reader)
        {
        }

        #region Command and Data
        /// <summary>
        /// Application identifier as spaced hex; SelectAppEGK converts it to bytes for the select.
        /// </summary>
        public static readonly string APP_EGK = "D2 76 00 00 01 02";
        /// <summary>
        /// Full select command made by appending the identifier to the base prefix
        /// CMD_SELECT_IDLEN6.
        /// </summary>
        public static readonly string CMD_SELECT_APP_EGK = CMD_SELECT_IDLEN6 + APP_EGK;

        public static CommandApduTemplate CMD_READ_STATUS_VD = new CommandApduTemplate(ClaHighPart.Iso0, InstructionCode.ReadBinary, 0x08, 0x00, 0);

        public static CommandApduTemplate CMD_READ_PD = new CommandApduTemplate(ClaHighPart.Iso0, InstructionCode.ReadBinary, 0x81, 0x00, 0,
            0x00);

        /// <summary>
        /// Four-byte read commands, one per file, differing only in their third byte; each method
        /// uses the command named after the same file.
        /// </summary>
        public static string CMD2_READ_STATUS_VD = "00 b0 8c 00";
        public static string CMD2_READ_PD = "00 b0 81 00";
        public static string CMD2_READ_VD = "00 b0 82 00";
        public static string CMD2_READ_GVD = "00 b0 83 00";

        public static CommandApduTemplate CMD_READ_VD = new CommandApduTemplate(ClaHighPart.Iso0, InstructionCode.ReadBinary, 0x82, 0x00, 0,
            0x00);

        #endregion
        #region CAL Functions
        public TransmitResult SelectAppEGK()
        {
            // Goes through the base SendSelectAID with the identifier bytes, not through a
            // prebuilt command string.
            return this.SendSelectAID(SCUtils.FromHexString(APP_EGK));
        }

        #region Read Status VD
        public TransmitResult ReadStatusVD()
        {
            try
            {
                // Selecting on every read means a read does not depend on what an earlier command
                // left selected.
                this.SelectAppEGK();
                // Converted from hex on each call; the result comes back unchecked for AppStatusVD
                // to inspect.
                return this.GetBuffer(SCUtils.FromHexString(CMD2_READ_STATUS_VD));
            }
            finally
            {
            }
        }
        #endregion
        #region Read PD
        public TransmitResult ReadPD()
        {
            try
            {
                this.SelectAppEGK();

                // Same pattern with the PD read command; AppPD checks the state and caches the
                // data.
                return this.GetBuffer(SCUtils.FromHexString(CMD2_READ_PD));
            }
            finally
            {
            }
        }
        #endregion
        #region Read VD
        public TransmitResult ReadVD()
        {
            try
            {
                this.SelectAppEGK();
                // Same pattern; AppVD splits the returned buffer into its two blocks.
                return this.GetBuffer(SCUtils.FromHexString(CMD2_READ_VD));
            }
            finally
            {
            }
        }
        #endregion

        #region Read GVD
        public TransmitResult ReadGVD()
        {
            try
            {
                this.SelectAppEGK();
                // Same pattern with the GVD read command; AppGVD checks the state and unpacks the
                // data.
                return this.GetBuffer(SCUtils.FromHexString(CMD2_READ_GVD));
            }
            finally
            {
            }
        }
        #endregion
        #endregion
    }
}
