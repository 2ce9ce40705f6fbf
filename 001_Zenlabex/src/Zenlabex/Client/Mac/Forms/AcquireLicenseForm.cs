/*
 * A native window class registered with the Objective-C runtime under this name, so the interface
 * file can create it. It adds nothing beyond the base window.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace Zenlabex.Client.Mac.Forms
{
    [Register ("AcquireLicenseForm")]
    public class AcquireLicenseForm : NSWindow
    {
		public AcquireLicenseForm(IntPtr handle) : base(handle)
        {
        }

        [Export ("initWithCoder:")]
        public AcquireLicenseForm (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
