namespace Telvenor.SmartCardManager.SApp.Pin
{
    public interface IPinManagementSupport
    {
        PinStatus GetStatus();

        PinCheck CheckPin(string pin);

        void ResetRetryCounter(string puk);

        /// <summary>
        /// Wechsel der PIN
        /// </summary>
        /// <param name="oldPin">Altes PIN</param>
        /// <param name="newPin">NeuesPin</param>
        void ChangePin(string oldPin, string newPin);
    }
}
