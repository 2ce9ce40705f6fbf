/*
 * Builds what the macOS tests share in one process. The static constructor runs once per
 * AppDomain: it publishes the stubs folder, runs the test assembly as entry assembly and starts
 * the AppKit loop. Each fixture instance starts its own licence server and kills it in Dispose.
 * OnMain, WaitFor and AnswerAlert let test threads run code on the loop, poll it and close alerts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Zenlabex.Client.Mac.Tests
{
    /// <summary>The macOS stand-in's main loop on a thread of its own, its program folder (MACOS_STUBS_DIR)
    /// and the licence-server stand-in on a free port of this machine.</summary>
    public sealed class StandIns : IDisposable
    {
        private static readonly Thread mainThread;
        private readonly Process server;

        static StandIns()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder until one holds stubs/macos/ioreg.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "macos", "ioreg")))
            {
                dir = dir.Parent;
            }

            Environment.SetEnvironmentVariable("MACOS_STUBS_DIR", Path.Combine(dir.FullName, "stubs", "macos"));
            // as in the app, an exe is the entry assembly (xunit's AppDomain has none)
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(StandIns).Assembly.Location);
            // OnMain treats this thread as the main one. Run blocks on it for the life of the
            // process, and IsBackground lets the test host exit anyway.
            mainThread = new Thread(() => { NSApplication.Init(); NSApplication.SharedApplication.Run(); }) { IsBackground = true };
            mainThread.Start();
        }

        public StandIns()
        {
            // Port 0 lets the system pick a free port, which is released and then given to the
            // server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            server = Process.Start(new ProcessStartInfo("mono", $"LicenseServer.exe {port}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true,
            });
            // The server's first output line is waited for before the address is handed out.
            server.StandardOutput.ReadLine();
            ServerAddress = $"http://127.0.0.1:{port}";
        }

        public string ServerAddress { get; }

        /// <summary>
        /// The empty Main gives the assembly the entry point that ExecuteAssembly needs.
        /// </summary>
        public static void Main() { }

        public static NSApplication App => NSApplication.SharedApplication;

        public static T OnMain<T>(Func<T> f)
        {
            // On the loop's own thread f runs at once, since queuing it and waiting there would
            // deadlock.
            if (Thread.CurrentThread == mainThread)
            {
                return f();
            }

            var result = new TaskCompletionSource<T>();
            App.BeginInvokeOnMainThread(() =>
            {
                try { result.SetResult(f()); }
                catch (Exception ex) { result.SetException(ex); }
            });
            // An exception from f comes back wrapped by Task.Result; with no answer within ten
            // seconds a TimeoutException is thrown.
            return result.Task.Wait(TimeSpan.FromSeconds(10)) ? result.Task.Result : throw new TimeoutException();
        }

        public static T WaitFor<T>(Func<T> f) where T : class
        {
            // Polls up to 100 times with 100 ms pauses, about ten seconds plus the time of each
            // call.
            for (var i = 0; i < 100; i++)
            {
                var result = OnMain(f);
                if (result != null)
                {
                    return result;
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException();
        }

        /// <summary>Waits for an alert, presses its first button and gives its texts.</summary>
        public static string AnswerAlert(NSWindow over)
        {
            // The alert is any modal window other than the given one.
            var alert = WaitFor(() => App.ModalWindow != over ? App.ModalWindow : null);
            var text = string.Join(" ", alert.ContentView.Subviews.OfType<NSTextField>().Select(t => t.StringValue));
            // The first button among the alert's content subviews is pressed on the main loop.
            OnMain(() => { alert.ContentView.Subviews.OfType<NSButton>().First().PerformClick(null); return 0; });
            return text;
        }

        public void Dispose()
        {
            server.Kill();
        }
    }
}
