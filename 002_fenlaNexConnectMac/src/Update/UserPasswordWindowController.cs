/*
 * Controls the modal dialog that asks for the user's password and exposes the username and
 * password text fields as properties. It raises OnLoadDone once the window has loaded and OnClose
 * when the window is about to close. OkClicked is set only when OK is pressed with a non-empty
 * password. Callers subscribe to both events before running the window modally, then read
 * OkClicked and Password in OnClose and stop the modal loop there.
 */
using AppKit;

using Foundation;
using Zenlabex.Client.Mac;

using System;
using System.CodeDom.Compiler;



namespace fenlaNex.Connect.Mac.Update {
    
    [Register ("UserPasswordWindowController")]
    public partial class UserPasswordWindowController : NSWindowController {
        #region Constructors

        // Called when created from unmanaged code
        public UserPasswordWindowController(IntPtr handle) : base (handle) {
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public UserPasswordWindowController(NSCoder coder) : base (coder) {
        }

		/// <summary>
		/// This constructor loads the window from the interface file named "UserPasswordWindow".
		/// </summary>
		public UserPasswordWindowController() : base ("UserPasswordWindow") {
		}

        #endregion

        public event EventHandler OnLoadDone;
        public event EventHandler OnClose;

        /// <summary>
        /// This property stays false when the dialog is closed by cancel or by the window's close
        /// button.
        /// </summary>
        public bool OkClicked { get; private set; }

        public string Username {
            get {
                return this.tb_username.StringValue;
            }
            set {
                this.tb_username.StringValue = value;
            }
        }

        public string Password {
            get {
                return this.tb_password.StringValue;
            }
            set {
                this.tb_password.StringValue = value;
            }
        }
        
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.Window.WindowShouldClose = sender => {
                return true;
            };

            // WillClose is forwarded as OnClose, so closing by either button or by the title bar
            // reaches callers through one event.
            this.Window.WillClose += delegate(object sender, EventArgs e) {
                this.OnClose?.Invoke(sender, e);
            };
        }
        
		public override void WindowDidLoad() {
            // The event is raised after the outlets are connected, so handlers can set Username
            // and Password.
            this.OnLoadDone?.Invoke(this, EventArgs.Empty);
            base.WindowDidLoad();
        }

        partial void btn_cancelClicked(NSObject sender) {
            // The key window is closed without setting OkClicked, so the caller treats this as a
            // cancel.
            NSApplication.SharedApplication.KeyWindow.Close();
        }

        partial void btn_okClicked(NSObject sender) {
            // An empty password shows an error and leaves the dialog open for another try.
            if(string.IsNullOrEmpty(this.Password)) {
                MessageDialogHandler.ShowErrorDialog("Das Passwort darf nicht leer sein.");
            } else {
                this.OkClicked = true;
                NSApplication.SharedApplication.KeyWindow.Close();
            }
        }
    }
}
