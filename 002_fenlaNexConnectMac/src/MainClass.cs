using System;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using AppKit;
using Foundation;
using System.Net;

namespace fenlaNex.Connect.Mac
{
    static class MainClass
    {
        public static string ApplicationName
        {
            get
            {
                // Prefers the display name and falls back to the bundle name; if both are missing,
                // name is null and ToString throws, since Debug.Assert is compiled out of release
                // builds.
                NSObject name = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleDisplayName") ?? NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleName");
                Debug.Assert(name != null && name.ToString().Length > 0);
                return name.ToString();
            }
        }

        static void Main(string[] args)
        {
            try
            {
                ServicePointManager.FindServicePoint(new Uri("protocol://host.tld"));
                // Accepts a server certificate only when no SSL policy errors are reported; +=
                // keeps any handler registered earlier.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            }
            catch { }

            // Init must run before Main, which runs the event loop until the app quits.
            NSApplication.Init();
            NSApplication.Main(args);
        }

        public static void Alert(string message, string title = "")
        {
            using (var alert = new NSAlert())
            {
                alert.InformativeText = message;
                alert.MessageText = title;
                alert.RunModal();
            }
        }
    }
}
