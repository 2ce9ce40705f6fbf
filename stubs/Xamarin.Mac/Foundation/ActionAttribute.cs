// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Method)]
    public partial class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector) { }
    }
}
