// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
namespace Foundation
{
    public partial class NSData : NSObject
    {
        private readonly byte[] bytes;

        public NSData(byte[] bytes) { this.bytes = bytes ?? new byte[0]; }

        public ulong Length => (ulong)bytes.Length;

        public static NSData FromArray(byte[] bytes) => new NSData((byte[])bytes.Clone());

        public byte[] ToArray() => (byte[])bytes.Clone();
    }
}
