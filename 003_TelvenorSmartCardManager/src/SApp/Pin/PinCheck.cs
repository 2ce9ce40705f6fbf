/*
 * Result of a PIN verification: whether the card accepted the PIN and, if it did not, how many
 * tries remain.
 */
namespace Telvenor.SmartCardManager.SApp.Pin
{
    public class PinCheck
    {
        public bool Correct { get; set; }

        public int TryCounter { get; set; }

        public PinCheck(bool correct, int tryCounter)
        {
            Correct = correct;
            TryCounter = tryCounter;
        }

        public override string ToString()
        {
            return string.Format("{0}: Correct={1} TryCounter={2}", GetType().Name, Correct, TryCounter);
        }
    }
}
