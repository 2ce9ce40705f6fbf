// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.IO;

namespace Foundation
{
    public partial class NSFileHandle : NSObject
    {
        private readonly NSPipe pipe;

        internal NSFileHandle(NSPipe pipe) { this.pipe = pipe; }

        public NSData ReadDataToEndOfFile()
        {
            using (var result = new MemoryStream())
            {
                pipe.CopyTo(result);
                return new NSData(result.ToArray());
            }
        }
    }
}
