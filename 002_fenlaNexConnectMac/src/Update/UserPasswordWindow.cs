/*
 * Window class registered under the name "UserPasswordWindow" so the interface file can
 * instantiate it. Both constructors only forward to NSWindow.
 */
using AppKit;

using Foundation;

using System;
using System.CodeDom.Compiler;



namespace fenlaNex.Connect.Mac.Update {
    [Register ("UserPasswordWindow")]
    public class UserPasswordWindow : NSWindow {
        public UserPasswordWindow(IntPtr handle) : base(handle) {
        }

        [Export ("initWithCoder:")]
        public UserPasswordWindow(NSCoder coder) : base(coder) {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
        }
    }
}
