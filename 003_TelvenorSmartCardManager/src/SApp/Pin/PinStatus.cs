/*
 * Card-independent PIN state, filled by card-specific subclasses such as EHealthPinStatus.
 * ErrorKey holds a text key when the status could not be interpreted, and HasError is true
 * whenever that key is non-empty.
 */
namespace Telvenor.SmartCardManager.SApp.Pin
{
    public class PinStatus
    {
        public bool Active { get; set; }

        public bool RegularPassword { get; set; }

        public int TransportStatus { get; set; }

        public int RetryCounter { get; set; }

        public string ErrorKey { get; set; }

        public bool HasError
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorKey);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: Active={1} RegularPassword={2} TransportStatus: {3} RetryCounter: {4} ErrorKey={5}",
            GetType().Name, Active, RegularPassword, TransportStatus, RetryCounter, ErrorKey);
        }
    }
}
