// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;

namespace AppKit
{
    [Flags]
    public enum NSEventModifierMask : ulong
    {
        CommandKeyMask = 1 << 20,
        DeviceIndependentModifierFlagsMask = 0xffff0000,
    }
}
