// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Property)]
    public partial class OutletAttribute : ExportAttribute
    {
        public OutletAttribute() { }
    }
}
