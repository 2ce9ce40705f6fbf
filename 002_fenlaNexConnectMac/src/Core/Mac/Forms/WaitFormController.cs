using System;
using AppKit;

namespace fenlaNex.Connect.Core.Mac.Forms
{
    public class WaitFormController : NSWindowController
    {
        public WaitFormController() : base("WaitForm")
        {
        }

        public event EventHandler OnLoadDone;
        public event EventHandler OnClose;

        public string Txt_title { get; set; }

        public string Txt_description { get; set; }
    }
}
