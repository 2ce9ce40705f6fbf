#pragma warning disable 1591

using System;
using AppKit;
using Foundation;

namespace fenlaNex.Connect.Mac.Update
{
	[global::Foundation.Register ("UpdateReminderWindow")]
	public class UpdateReminderWindow : global::AppKit.NSWindow
	{
		public UpdateReminderWindow (global::System.IntPtr handle) : base (handle)
		{
		}

		[global::Foundation.Export ("initWithCoder:")]
		public UpdateReminderWindow (global::Foundation.NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}

	[global::Foundation.Register ("UpdateReminderWindowController")]
	public class UpdateReminderWindowController : global::AppKit.NSWindowController
	{
		public bool StartUpdateResult { get; private set; }

		public event EventHandler OnClose;
		public event EventHandler OnLoadDone;

		public string CurrentVersion { get; set; }
		public string DestVersion { get; set; }

		[global::Foundation.Outlet]
		global::AppKit.NSButton btn_remindLater { get; set; }

		[global::Foundation.Outlet]
		global::AppKit.NSButton btn_startUpdate { get; set; }

		[global::Foundation.Outlet]
		global::AppKit.NSTextField lbl_reminderText { get; set; }

		public UpdateReminderWindowController (global::System.IntPtr handle) : base (handle)
		{
		}

		[global::Foundation.Export ("initWithCoder:")]
		public UpdateReminderWindowController (global::Foundation.NSCoder coder) : base (coder)
		{
		}

		public UpdateReminderWindowController () : base ("UpdateReminderWindow")
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			Window.WindowShouldClose = (_) => {
				return true;
			};

			this.Window.WillClose += (sender, e) => {
				OnClose?.Invoke (sender, e);
			};
		}

		public override void WindowDidLoad ()
		{
			OnLoadDone?.Invoke (this, EventArgs.Empty);

			base.WindowDidLoad ();

			lbl_reminderText.StringValue = "Für fenlaNex #iConnect steht ein Update zur Verfügung." + Environment.NewLine + Environment.NewLine + "Möchten Sie von Ihrer Version " + CurrentVersion + " auf die Version " + DestVersion + " aktualisieren?";

			btn_startUpdate.Activated += (_, __) => btn_startUpdateClicked();
			btn_remindLater.Activated += (_, __) => btn_remindLaterClicked();
		}

		void btn_startUpdateClicked()
		{
			StartUpdateResult = true;

			NSApplication.SharedApplication.KeyWindow.Close();
		}

		void btn_remindLaterClicked()
		{
			NSApplication.SharedApplication.KeyWindow.Close();
		}

		void ReleaseDesignerOutlets()
		{
			if (btn_remindLater != null) {
				btn_remindLater.Dispose ();
				btn_remindLater = null;
			}

			if (btn_startUpdate != null) {
				btn_startUpdate.Dispose ();
				btn_startUpdate = null;
			}

			if (lbl_reminderText != null) {
				lbl_reminderText.Dispose ();
				lbl_reminderText = null;
			}
		}
	}
}
#pragma warning restore 1591
