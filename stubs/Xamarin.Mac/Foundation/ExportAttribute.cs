// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public partial class ExportAttribute : Attribute
    {
        public ExportAttribute() { }

        public ExportAttribute(string selector) { Selector = selector; }

        public string Selector { get; set; }
    }
}
