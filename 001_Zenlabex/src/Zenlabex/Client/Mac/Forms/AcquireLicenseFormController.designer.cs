// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace Zenlabex.Client.Mac.Forms
{
	partial class AcquireLicenseFormController
	{
		[Outlet]
		AppKit.NSButton BtnBack { get; set; }

		[Outlet]
		AppKit.NSButton BtnCancel { get; set; }

		[Outlet]
		AppKit.NSButton BtnNext { get; set; }

		[Outlet]
		AppKit.NSTextField FinishLabel { get; set; }

		[Outlet]
		AppKit.NSImageView ImageHeader { get; set; }

		[Outlet]
		AppKit.NSTextField LoginDataKeyLabel { get; set; }

		[Outlet]
		AppKit.NSTextField LoginDataKeyTextField { get; set; }

		[Outlet]
		AppKit.NSTextField LoginDataMainLabel { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator LoginDataProgressIndicator { get; set; }

		[Outlet]
		AppKit.NSTextField LoginDataProgressLabel { get; set; }

		[Outlet]
		AppKit.NSTextField LoginDataServerLabel { get; set; }

		[Outlet]
		AppKit.NSTextField LoginDataServerTextField { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabFinish { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabLoginData { get; set; }

		[Outlet]
		AppKit.NSTabView TabView { get; set; }

		[Outlet]
		AppKit.NSTabViewItem TabWelcome { get; set; }

		[Outlet]
		AppKit.NSTextField txtExternalDescription { get; set; }

		[Outlet]
		AppKit.NSTextField WelcomeLabel { get; set; }

		[Action ("BtnBack_Clicked:")]
		partial void BtnBack_Clicked (Foundation.NSObject sender);

		[Action ("BtnCancel_Clicked:")]
		partial void BtnCancel_Clicked (Foundation.NSObject sender);

		[Action ("BtnNext_Clicked:")]
		partial void BtnNext_Clicked (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (BtnBack != null) {
				BtnBack.Dispose ();
				BtnBack = null;
			}

			if (BtnCancel != null) {
				BtnCancel.Dispose ();
				BtnCancel = null;
			}

			if (BtnNext != null) {
				BtnNext.Dispose ();
				BtnNext = null;
			}

			if (FinishLabel != null) {
				FinishLabel.Dispose ();
				FinishLabel = null;
			}

			if (ImageHeader != null) {
				ImageHeader.Dispose ();
				ImageHeader = null;
			}

			if (LoginDataKeyLabel != null) {
				LoginDataKeyLabel.Dispose ();
				LoginDataKeyLabel = null;
			}

			if (LoginDataKeyTextField != null) {
				LoginDataKeyTextField.Dispose ();
				LoginDataKeyTextField = null;
			}

			if (LoginDataMainLabel != null) {
				LoginDataMainLabel.Dispose ();
				LoginDataMainLabel = null;
			}

			if (LoginDataProgressIndicator != null) {
				LoginDataProgressIndicator.Dispose ();
				LoginDataProgressIndicator = null;
			}

			if (txtExternalDescription != null) {
				txtExternalDescription.Dispose ();
				txtExternalDescription = null;
			}

			if (LoginDataProgressLabel != null) {
				LoginDataProgressLabel.Dispose ();
				LoginDataProgressLabel = null;
			}

			if (LoginDataServerLabel != null) {
				LoginDataServerLabel.Dispose ();
				LoginDataServerLabel = null;
			}

			if (LoginDataServerTextField != null) {
				LoginDataServerTextField.Dispose ();
				LoginDataServerTextField = null;
			}

			if (TabFinish != null) {
				TabFinish.Dispose ();
				TabFinish = null;
			}

			if (TabLoginData != null) {
				TabLoginData.Dispose ();
				TabLoginData = null;
			}

			if (TabView != null) {
				TabView.Dispose ();
				TabView = null;
			}

			if (TabWelcome != null) {
				TabWelcome.Dispose ();
				TabWelcome = null;
			}

			if (WelcomeLabel != null) {
				WelcomeLabel.Dispose ();
				WelcomeLabel = null;
			}
		}
	}
}
