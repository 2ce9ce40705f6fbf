// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Text;

namespace Foundation
{
    public partial class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value) { this.value = value ?? ""; }

        public static NSString FromData(NSData data, NSStringEncoding encoding)
        {
            // The encoding argument is ignored, and the bytes are always decoded as UTF-8.
            return data == null ? null : new NSString(Encoding.UTF8.GetString(data.ToArray()));
        }

        public static implicit operator NSString(string s) => s == null ? null : new NSString(s);

        public static implicit operator string(NSString s) => s?.value;

        public override string ToString() => value;

        public override bool Equals(object obj) => obj is NSString s && s.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}
