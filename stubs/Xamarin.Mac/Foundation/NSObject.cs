// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using AppKit;

namespace Foundation
{
    public partial class NSObject : IDisposable
    {
        public virtual string Description => ToString();

        public virtual void AwakeFromNib() { }

        /// <summary>Runs the action on the main thread's run loop and waits; at once when already there.</summary>
        public void InvokeOnMainThread(Action action) => NSApplication.RunOnMainLoop(action, true);

        public void BeginInvokeOnMainThread(Action action) => NSApplication.RunOnMainLoop(action, false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
