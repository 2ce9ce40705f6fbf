using System;
using AppKit;
using Foundation;

namespace fenlaNex.Connect.Core.Mac.Forms
{
    /// <summary>
    /// Fenster mit Titel, Beschreibung und Fortschrittsanzeige, das während einer längeren Arbeit offen bleibt.
    /// </summary>
    [Register("WaitFormController")]
    public class WaitFormController : NSWindowController
    {
        public WaitFormController() : base("WaitForm")
        {
        }

        public event EventHandler OnLoadDone;
        public event EventHandler OnClose;

        [Outlet]
        NSTextField lbl_title { get; set; }

        [Outlet]
        NSTextField lbl_description { get; set; }

        [Outlet]
        NSProgressIndicator progressIndicator { get; set; }

        public string Txt_title
        {
            get { return lbl_title.StringValue; }
            set { lbl_title.StringValue = Window.Title = value; }
        }

        public string Txt_description
        {
            get { return lbl_description.StringValue; }
            set { lbl_description.StringValue = value; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            Window.WillClose += (sender, e) => {
                progressIndicator.StopAnimation(this);
                OnClose?.Invoke(sender, e);
            };
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            progressIndicator.StartAnimation(this);
            OnLoadDone?.Invoke(this, EventArgs.Empty);
        }
    }
}
