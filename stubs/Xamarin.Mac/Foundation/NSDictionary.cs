// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public partial class NSDictionary : NSObject
    {
        internal readonly Dictionary<NSObject, NSObject> Items = new Dictionary<NSObject, NSObject>();

        public NSDictionary() { }

        public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys)
        {
            var result = new NSDictionary();
            for (int i = 0; i < keys.Length; i++)
            {
                result.Items[Wrap(keys[i])] = Wrap(objects[i]);
            }

            return result;
        }

        /// <summary>
        /// Values that are not NSObjects become NSString text here, so a number stays text.
        /// Xamarin.Mac would make it an NSNumber.
        /// </summary>
        internal static NSObject Wrap(object o) => o as NSObject ?? new NSString(o?.ToString());

        public NSObject this[NSObject key] => key != null && Items.TryGetValue(key, out var value) ? value : null;

        public NSObject this[string key] => this[(NSObject)new NSString(key)];

        public NSObject[] Keys => Items.Keys.ToArray();

        public override string Description => "{" + string.Join("; ", Items.Select(i => i.Key + " = " + i.Value.Description)) + "}";

        public override string ToString() => Description;
    }
}
