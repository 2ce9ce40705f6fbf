// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace Foundation
{
    public partial class NSData : NSObject
    {
        private readonly byte[] bytes;

        public NSData(byte[] bytes) { this.bytes = bytes ?? new byte[0]; }

        public byte[] ToArray() => (byte[])bytes.Clone();
    }
}
