/*
 * Drives a license acquisition wizard whose pages are tabs of one tab view. CurrentStep reads and
 * moves the selected tab, and UpdateControls makes the buttons follow it. On the login step,
 * TextFieldDelegate reports focus, typing and Command-key commands back here. OnTextFieldChanged
 * looks up an existing description once both fields parse. BtnNext_Clicked validates the input,
 * registers the URI prefix and acquires the license. Closing the window for any reason raises
 * OnClose, which lets a modal caller read OkResult.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;
using System.Reflection;
using Zenlabex.Client.License.Errors;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;

namespace Zenlabex.Client.Mac.Forms
{
	[Register ("AcquireLicenseFormController")]
    public partial class AcquireLicenseFormController : NSWindowController
    {
		/// <summary>
		/// Prefilled into the server field in WindowDidLoad.
		/// </summary>
		private const string DefaultServerAddress = "https://licensing.example";

		#region Constructors

		public AcquireLicenseFormController (IntPtr handle) : base(handle)
        {
        }

        [Export ("initWithCoder:")]
        public AcquireLicenseFormController (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// Loads the window from the nib named AcquireLicenseForm; LicenseUtility creates the
        /// wizard through this constructor.
        /// </summary>
        public AcquireLicenseFormController () : base("AcquireLicenseForm")
        {
        }

		#endregion

		#region Überschriebene Methoden

		public override void AwakeFromNib()
        {
            base.AwakeFromNib();

			// Always allows closing, so the Close calls from Cancel and Next are never vetoed.
			Window.WindowShouldClose = new NSObjectPredicate(sender => true);
            // Every close, including the last step's Next, goes through this event; LicenseUtility
            // depends on it to end its modal loop.
            Window.WillClose += (sender, e) => OnClose?.Invoke(sender, e);
        }

        public override void WindowDidLoad()
        {
            // The progress label and indicator stay hidden until BtnNext_Clicked shows them during
            // acquisition.
            LoginDataProgressLabel.Hidden = true;
            LoginDataProgressIndicator.Hidden = true;

            // Must run after the outlets are connected, because it selects the first tab and
            // rewrites the label text.
            LoadProgramInformations();
            LoginDataProgressIndicator.Indeterminate = true;
            LoginDataProgressIndicator.Hidden = true;
            LoginDataProgressIndicator.UsesThreadedAnimation = true;

            // The indeterminate animation is started now, so showing the indicator later needs no
            // restart.
            LoginDataProgressIndicator.StartAnimation(null);
            
            base.WindowDidLoad();

            // Each delegate is bound to its own field, so the controller can tell which login
            // field began editing or pasted.
            LoginDataKeyTextField.Delegate = new TextFieldDelegate(LoginDataKeyTextField, this);
            LoginDataServerTextField.Delegate = new TextFieldDelegate(LoginDataServerTextField, this);
            LoginDataServerTextField.StringValue = DefaultServerAddress;

            // Caps the description length on every edit.
            txtExternalDescription.Changed += OnExternalDescriptionChanged;
        }

        #endregion

        #region Ereignisse

        /// <summary>
        /// Raised from the window's WillClose.
        /// </summary>
        public event EventHandler OnClose;

		#endregion

		#region Privates Feld

		/// <summary>
		/// The two flags record which login field last began editing, and OnStartEditing keeps at
		/// most one of them true. KeyDown uses them to decide where a paste goes.
		/// </summary>
		private bool isKeyFieldEditing;
        private bool isServerFieldEditing;

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Becomes true only after AcquireNewLicenseFromRemote returns without throwing.
        /// </summary>
        public bool OkResult { get; private set; } = false;

		/// <summary>
		/// Passed to every LicenseManager this controller creates.
		/// </summary>
		public string ClientName { get; set; }

		/// <summary>
		/// Mirrors the selected tab's index. The setter ignores out-of-range values; with three
		/// tabs, for example, setting -1 or 3 does nothing. A valid value also refreshes the
		/// buttons.
		/// </summary>
		private int CurrentStep
        {
            get => (int)TabView.IndexOf(TabView.Selected);
            set
            {
                if (value < 0 || value > TabView.Items.Length - 1)
                {
                    return;
                }

                TabView.SelectAt(value);
                UpdateControls();
            }
        }

        #endregion

        #region Methoden

        private void LoadProgramInformations()
        {
            this.CurrentStep = 0;

            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // The label's designed text acts as a composite format string, and the product name
            // from the entry assembly's file version info fills argument 0.
            WelcomeLabel.StringValue = string.Format(WelcomeLabel.StringValue, version.ProductName);
            FinishLabel.StringValue = string.Format(FinishLabel.StringValue, version.ProductName);
        }

        private void UpdateControls()
        {
            // Step 2 is handled as the finish page: Back and Cancel are disabled, and Next is
            // relabelled so it closes the wizard.
            if (CurrentStep == 2)
            {
                BtnBack.Enabled = false;
                BtnNext.Enabled = true;
                BtnNext.StringValue = "Abschließen";
                BtnCancel.Enabled = false;

                return;
            }

            // On other steps Back is enabled after the first tab and Next before the last; at step
            // 0, for example, only Next and Cancel are enabled.
            BtnBack.Enabled = CurrentStep > 0;
            BtnNext.Enabled = CurrentStep < TabView.Items.Length - 1;
            BtnCancel.Enabled = true;
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // Reached from TextFieldDelegate while Command is held. For key code 9, the pasteboard
            // string replaces the whole value of the field marked as editing. If neither flag is
            // set, nothing changes.
            if (theEvent.KeyCode == 9)
            {
                var pasteboard = NSPasteboard.GeneralPasteboard;
                // An empty pasteboard leaves both fields untouched.
                if (pasteboard.PasteboardItems.Any())
                {
                    var itemString = pasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);

                    if (isKeyFieldEditing)
                    {
                        LoginDataKeyTextField.StringValue = itemString;
                    }

                    if (isServerFieldEditing)
                    {
                        LoginDataServerTextField.StringValue = itemString;
                    }
                }
            }
        }

        internal void OnStartEditing(NSTextField textField)
        {
            // A field that is neither login field leaves both flags as they were.
            if (textField == LoginDataKeyTextField)
            {
                isKeyFieldEditing = true;
                isServerFieldEditing = false;
            }

            if (textField == LoginDataServerTextField)
            {
                isServerFieldEditing = true;
                isKeyFieldEditing = false;
            }
        }

        private bool UserInputValuesAreValid(out Uri serverUri, out Guid licenseId)
        {
            // Assigned up front because the out parameter must be set before the early return when
            // the server check fails.
            licenseId = Guid.Empty;

            // The server is checked before the key, so only the first failure is reported in a
            // dialog.
            if (!Uri.TryCreate(LoginDataServerTextField.StringValue, UriKind.Absolute, out serverUri))
            {
                MessageDialogHandler.ShowErrorDialog("Die angegebene Lizenzserver-Adresse ist nicht gültig.");
                return false;
            }

            if (!Guid.TryParse(LoginDataKeyTextField.StringValue, out licenseId))
            {
                MessageDialogHandler.ShowErrorDialog("Der angegebene Lizenz-Schlüssel ist unvollständig oder inkorrekt.");
                return false;
            }

            return true;
        }

        private void OnExternalDescriptionChanged(object sender, EventArgs args)
        {
            // The handler receives the notification as sender, and the edited field is its Object.
            var notification = (NSNotification)sender;
            var textBox = (NSTextField)notification.Object;

            // For example, a 300-character paste is cut to its first 255 characters.
            if (textBox.StringValue.Length > 255)
            {
                textBox.StringValue = textBox.StringValue.Substring(0, 255);
            }
        }

        internal async Task OnTextFieldChanged(NSNotification notification)
        {
            // Runs on every change to either login field and does nothing until the server parses
            // as an absolute URI and the key parses as a GUID.
            if (!Uri.TryCreate(LoginDataServerTextField.StringValue, UriKind.Absolute, out var serverUri) ||
                !Guid.TryParse(LoginDataKeyTextField.StringValue, out var licenseId))
            {
                return;
            }

            try
            {
                // Next stays disabled while the lookup runs; UpdateControls in finally restores it
                // according to the current step.
                BtnNext.Enabled = false;

                var licenseManager = new LicenseManager(ClientName);
                var externalDescription = await licenseManager.GetExternalDescriptionForLicenseAsync(serverUri, licenseId, System.Threading.CancellationToken.None);

                // The description is editable only when the server returned none. An existing
                // description is shown read-only.
                txtExternalDescription.Enabled = string.IsNullOrEmpty(externalDescription);
                txtExternalDescription.StringValue = externalDescription ?? "";
            }
            catch
            {
                // Any failure clears and locks the description field instead of surfacing an
                // error.
                txtExternalDescription.Enabled = false;
                txtExternalDescription.StringValue = "";
            }
            finally
            {
                UpdateControls();
            }
        }

        partial void BtnBack_Clicked(NSObject sender)
        {
            if (CurrentStep > 0)
            {
                CurrentStep--;
            }
        }

        partial void BtnCancel_Clicked(NSObject sender)
        {
            // Closing leaves OkResult false, and WillClose then raises OnClose.
            NSApplication.SharedApplication.KeyWindow.Close();
        }

        partial void BtnNext_Clicked(NSObject sender)
        {
            // On the last tab, Next closes the window.
            if (CurrentStep == TabView.Items.Length - 1)
            {
                NSApplication.SharedApplication.KeyWindow.Close();
                return;
            }

            // Steps other than 1 just advance; only the login step validates and acquires.
            if (CurrentStep != 1)
            {
                CurrentStep++;
                return;
            }

            if (!UserInputValuesAreValid(out var serverUri, out var licenseId))
            {
                return;
            }

            // Both buttons are disabled so the acquisition cannot be started twice or left midway.
            BtnBack.Enabled = false;
            BtnNext.Enabled = false;

            try
            {
                LoginDataProgressLabel.Hidden = false;
                LoginDataProgressIndicator.Hidden = false;

                // The prefix is registered before the license manager makes its requests.
                UriPrefixRegistration.RegisterUriPrefix(LoginDataServerTextField.StringValue);

                // InvokeOnMainThread runs the action synchronously, so the step advances only
                // after the acquisition has returned.
                InvokeOnMainThread(() =>
                {
                    var licenseManager = new LicenseManager(ClientName);
                    licenseManager.AcquireNewLicenseFromRemote(serverUri, licenseId, txtExternalDescription.StringValue);
                    OkResult = true;
                });

                CurrentStep++;
            }
            catch (LicenseException ex)
            {
                // License errors show their own message, and other exceptions get a generic
                // prefix. Either way the wizard stays on step 1.
                MessageDialogHandler.ShowErrorDialog(ex.Message);
            }
            catch (Exception ex)
            {
                MessageDialogHandler.ShowErrorDialog("Es ist ein Fehler aufgetreten...\n" + ex.Message);
            }
            finally
            {
                // Hides the progress again, and UpdateControls re-enables the buttons that fit
                // whichever step is now current.
                LoginDataProgressLabel.Hidden = true;
                LoginDataProgressIndicator.Hidden = true;
                UpdateControls();
            }
        }

        #endregion
    }
}
