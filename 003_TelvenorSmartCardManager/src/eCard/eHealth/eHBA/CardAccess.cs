/*
 * Card access layer for the eHBA that implements IQesSupport. It reads the QES certificate files,
 * signs a hash, and checks, resets and changes the QES PIN, all as hex APDU strings sent through
 * the reader. Every public QES method selects the QES application before its command. Signing is a
 * fixed sequence: security environment, PIN verification, PIN status, algorithm selection, then
 * the signing command. SignMode and EncryptAlgorithm pick the branches, QesPin supplies the PIN,
 * and only the final command's TransmitResult is returned.
 */
using System;
using System.Diagnostics;
using PCSC.Iso7816;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.eCard.eHealth.eHBA
{
    /// <summary>
    /// Card Access Layer - CAL
    /// 
    /// Datenzugriff auf eHBA
    /// </summary>
    public class CardAccess : AbstractCardAccess, IQesSupport
    {
        /// <summary>
        /// Chooses both the parameter byte appended to the algorithm selection and the signing
        /// command; PKCS1_V1_5 and PSS share one signing command.
        /// </summary>
        public enum EncryptAlgorithms { signPKCS1_V1_5, signPSS, sign9796_2_DS2 };
        /// <summary>
        /// Only Single is handled; GenerateQesSignature throws NotImplementedException for Comfort.
        /// </summary>
        public enum SignModes { Single, Comfort };

        public const string ATR = "3B D0 96 FF 81 B1 FE 45 1F C7 EA";

        #region Getter/Setter
        /// <summary>
        /// Read at the start of GenerateQesSignature to choose the setup branch.
        /// </summary>
        public SignModes SignMode { get; set; }

        /// <summary>
        /// Used by CheckQesPin and GenerateQesSignature, so it must be set before either is called.
        /// </summary>
        public string QesPin { get; set; }

        /// <summary>
        /// Read twice during signing: once for the parameter byte and once for the signing command.
        /// </summary>
        public EncryptAlgorithms EncryptAlgorithm { get; set; }

        #endregion

        public CardAccess(ISmartCardManager reader) : base(reader)
        {
            // Defaults are the single-signature mode and PSS.
            this.SignMode = SignModes.Single;
            this.EncryptAlgorithm = EncryptAlgorithms.signPSS;
        }

        #region Comands and Data

        /// <summary>
        /// Health Professional Application Identifier (HPA)
        /// </summary>
        public static string APP_HPA = "D2 76 00 01 46 02";

        /// <summary>
        /// Select command made by appending APP_HPA to the base prefix CMD_SELECT_IDLEN6.
        /// </summary>
        public static string CMD_SELECT_APP_HPA = CMD_SELECT_IDLEN6 + APP_HPA;

        public static string CMD_READ_HPD = "00 B0 81 00 00";

        public static string APP_QES = "D2 76 00 00 66 01";
        /// <summary>
        /// Same value as APP_QES; selection uses CMD_SELECT_APP_QES, which is built from APP_QES.
        /// </summary>
        public static string DF_QES = "D2 76 00 00 66 01";

        public static string CMD_SELECT_APP_QES = CMD_SELECT_IDLEN6 + APP_QES;
        private const string CMD_SELECT_SECURE_ENV = "00 22 F3 ";
        private const string CMD_SELECT_SECURE_ENV_SINGLE = "00 22 F3 01";
        private const string CMD_SELECT_SECURE_ENV_COMFORT = "00 22 F3 02";

        public static CommandApduTemplate CMD_READ_C_HP_QES = new CommandApduTemplate(
            ClaHighPart.Iso0, InstructionCode.ReadBinary, 0x90, 0x00, 0);


        /// <summary>
        /// Dediziertes File (DF) QES
        /// 
        /// Elementary File (EF)
        /// EF.C.HP.QES
        /// </summary>
        public static string EF_C_HP_QES = "02";
        /// <summary>
        /// Certificate read commands; the AC1 string equals CMD_READ_HPD, so the file it reads
        /// depends on which application was selected before it.
        /// </summary>
        public static string CMD_READ_EF_C_HP_QES = "00 B0 90 00 00";
        public static string CMD_READ_EF_C_HP_QES_AC1 = "00 B0 81 00 00";
        public static string CMD_READ_EF_C_HP_QES_AC2 = "00 B0 82 00 00";
        public static string CMD_READ_EF_C_HP_QES_AC3 = "00 B0 83 00 00";

        #region PIN
        /// <summary>
        /// The trailing space lets the hex of the format-2 PIN block be appended directly.
        /// </summary>
        private const string CMD_VERIFY_QES_PIN = "00 20 00 81 08 ";
        /// <summary>
        /// Same first four bytes as CMD_VERIFY_QES_PIN, but with no data; it is used to query the
        /// PIN status.
        /// </summary>
        private const string CMD_GET_QES_PIN_STATUS = "00 20 00 81";

        /// <summary>
        /// Followed by the hex of the format-2 PUK block.
        /// </summary>
        private const string CMD_RESET_QES_RETRY_COUNTER = "00 2C 01 81 08 ";
        /// <summary>
        /// Followed by the old and new format-2 PIN blocks, joined by a space in ChangeQesPin.
        /// </summary>
        private const string CMD_CHANGE_QES_PIN = "00 24 00 81 10 ";
        #endregion

        #region Signature
        private const string PARAM_SIGN_PKCS1_V1_5 = "02";
        private const string PARAM_SIGN_PSS = "05";
        private const string PARAM_SIGN_9796_2_DS2 = "07";
        /// <summary>
        /// Key and algorithm selection prefix; one PARAM_SIGN value is appended as its last byte.
        /// </summary>
        private const string CMD_SELECT_QES_SIGN_KEY_ALG = "00 22 41 B6 06 84 01 84 80 01 ";
        #endregion
        #endregion


        #region CAL Functions
        /// <summary>
        /// Health Professional Application (HPA)
        /// </summary>
        /// <returns></returns>
        public TransmitResult SelectAppHPA()
        {
            // Sends the whole select command as hex through Reader.SendAPDU, not through
            // SendSelectAID as the eGK layer does.
            return this.Reader.SendAPDU(CMD_SELECT_APP_HPA);
        }

        public TransmitResult SelectAppQES()
        {
            return this.Reader.SendAPDU(CMD_SELECT_APP_QES);
        }

        #region Read C_HP_QES
        public TransmitResult ReadQesCertificate()
        {
            try
            {
                // The select result is discarded; only the certificate read's result is returned.
                this.SelectAppQES();
                return this.Reader.GetBuffer(SCUtils.FromHexString(CMD_READ_EF_C_HP_QES));
            }
            finally
            {
            }
        }

        public TransmitResult ReadQesCertificateAC1()
        {
            try
            {
                this.SelectAppQES();
                // Same pattern with the AC1 read command, sent after the QES selection.
                return this.Reader.GetBuffer(SCUtils.FromHexString(CMD_READ_EF_C_HP_QES_AC1));
            }
            finally
            {
            }
        }

        public TransmitResult ReadQesCertificateAC2()
        {
            try
            {
                this.SelectAppQES();
                // Same pattern with the AC2 read command.
                return this.Reader.GetBuffer(SCUtils.FromHexString(CMD_READ_EF_C_HP_QES_AC2));
            }
            finally
            {
            }
        }

        public TransmitResult ReadQesCertificateAC3()
        {
            try
            {
                this.SelectAppQES();
                // Same pattern with the AC3 read command.
                return this.Reader.GetBuffer(SCUtils.FromHexString(CMD_READ_EF_C_HP_QES_AC3));
            }
            finally
            {
            }
        }
        #endregion

        #region QES Signature
        public TransmitResult GenerateQesSignature(byte[] hash)
        {
            try
            {
                // QES is selected before the security environment, so all the setup commands below
                // go to that application.
                this.SelectAppQES();

                TransmitResult result = null;

                if (SignMode == SignModes.Single)
                {
                    // In single mode the environment is set and the PIN verified before the key
                    // and algorithm are chosen; the signing command comes only after these steps.
                    this.SendAPDUWithErrorCheck(CMD_SELECT_SECURE_ENV_SINGLE);
                    this.SendAPDUWithErrorCheck(CMD_VERIFY_QES_PIN + SCUtils.ToHexString(SCUtils.GetFormat2PIN(QesPin)));

                    // The status answer is only written to the debug output; result is cleared
                    // afterwards.
                    result = SendAPDU(CMD_GET_QES_PIN_STATUS);
                    Debug.WriteLine("GenerateQesSignature Get Pin Status: " + result.StatusText);
                }
                else if (SignModes.Comfort == this.SignMode)
                {
                    // Comfort mode is rejected before any algorithm selection or signing command
                    // is sent.
                    throw new NotImplementedException("SignMode: " + SignMode);
                }
                else
                {
                    throw new NotImplementedException("Unbekannter SignMode: " + SignMode);
                }
                // Appends the parameter byte that matches EncryptAlgorithm; for example, signPSS
                // sends CMD_SELECT_QES_SIGN_KEY_ALG followed by "05".
                if (EncryptAlgorithm == EncryptAlgorithms.signPKCS1_V1_5)
                {
                    this.SendAPDUWithErrorCheck(CMD_SELECT_QES_SIGN_KEY_ALG + PARAM_SIGN_PKCS1_V1_5);
                }
                else if (EncryptAlgorithms.signPSS == EncryptAlgorithm)
                {
                    this.SendAPDUWithErrorCheck(CMD_SELECT_QES_SIGN_KEY_ALG + PARAM_SIGN_PSS);
                }
                else if (EncryptAlgorithms.sign9796_2_DS2 == EncryptAlgorithm)
                {
                    this.SendAPDUWithErrorCheck(CMD_SELECT_QES_SIGN_KEY_ALG + PARAM_SIGN_9796_2_DS2);
                }
                else
                {
                    throw new NotImplementedException("EncryptAlgorithm: " + EncryptAlgorithm);
                }

                result = null;
                // The hash is sent as command data with an expected length of 256. PKCS1_V1_5 and
                // PSS use the command ending 9A, and 9796-2 uses the one ending AC.
                if (EncryptAlgorithms.signPKCS1_V1_5 == EncryptAlgorithm || EncryptAlgorithms.signPSS == EncryptAlgorithm)
                {
                    result = this.SendAPDU("00 2A 9E 9A", hash, 256);
                }
                else if (EncryptAlgorithms.sign9796_2_DS2 == EncryptAlgorithm)
                {
                    result = this.SendAPDU("00 2A 9E AC", hash, 256);
                }
                else
                {
                    throw new NotImplementedException("EncryptAlgorithm: " + EncryptAlgorithm);
                }
                return result;
            }
            finally
            {

            }
        }
        #endregion
        #region QES PIN
        public TransmitResult GetQesPinStatus()
        {
            try
            {
                this.SelectAppQES();
                // Queries the status without sending a PIN, after selecting QES.
                return this.SendAPDU(CMD_GET_QES_PIN_STATUS);
            }
            finally
            {
            }
        }

        public TransmitResult CheckQesPin()
        {
            try
            {
                this.SelectAppQES();

                // Sends the stored QesPin, formatted by SCUtils.GetFormat2PIN and appended as hex.
                return this.SendAPDU(CMD_VERIFY_QES_PIN + SCUtils.ToHexString(SCUtils.GetFormat2PIN(this.QesPin)));
            }
            finally
            {
            }
        }
        public TransmitResult ResetQesRetryCounter(string puk)
        {
            try
            {
                this.SelectAppQES();

                // The PUK is passed in rather than stored; it is formatted with GetFormat2PUK and
                // appended to the reset command.
                return this.SendAPDU(CMD_RESET_QES_RETRY_COUNTER + SCUtils.ToHexString(SCUtils.GetFormat2PUK(puk)));
            }
            finally
            {
            }
        }

        public TransmitResult ChangeQesPin(string oldPin, string newPin)
        {
            try
            {
                this.SelectAppQES();

                // Both blocks travel in one command, old PIN first, then new; neither value is
                // written to QesPin.
                return this.SendAPDU(CMD_CHANGE_QES_PIN + SCUtils.ToHexString(SCUtils.GetFormat2PIN(oldPin)) + " " + SCUtils.ToHexString(SCUtils.GetFormat2PIN(newPin)));
            }
            finally
            {
            }
        }
    }


    #endregion
    #endregion
}
