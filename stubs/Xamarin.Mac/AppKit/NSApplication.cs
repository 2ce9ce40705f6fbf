// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>The main thread is the one that called <see cref="Init"/>; it runs a loop of queued actions
    /// (<see cref="Run"/>), and every modal session runs a nested loop of the same queue. Windows and alerts
    /// are not drawn: each one shown writes one line to stdout.</summary>
    public partial class NSApplication : NSResponder
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static Thread mainThread;
        private static volatile bool terminated;
        private readonly Stack<ModalSession> modalSessions = new Stack<ModalSession>();
        private readonly List<NSWindow> windows = new List<NSWindow>();

        public static NSApplication SharedApplication { get; } = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }

        /// <summary>The event being dispatched by <see cref="SendEvent"/>, else null.</summary>
        public NSEvent CurrentEvent { get; private set; }

        /// <summary>The windows on screen, front-most last (DESIGN: tests and tries drive the UI through Windows and KeyWindow).</summary>
        public NSWindow[] Windows { get { lock (windows) return windows.ToArray(); } }

        public NSWindow KeyWindow { get { lock (windows) return windows.LastOrDefault(); } }

        public NSWindow ModalWindow { get { lock (modalSessions) return modalSessions.Count > 0 ? modalSessions.Peek().Window : null; } }

        public static void Init()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
            NSRunningApplication.RegisterCurrent();
        }

        /// <summary>Loads the main nib (Info.plist NSMainNibFile) with the application as its owner, calls
        /// DidFinishLaunching from the loop and runs it until <see cref="Terminate"/>; button titles read from
        /// stdin press that button in the key window, and a line NAME=TEXT types TEXT into its text field with outlet NAME.</summary>
        public static void Main(string[] args)
        {
            new Thread(ReadUserInput) { IsBackground = true }.Start();
            var mainNib = NSBundle.MainBundle.ObjectForInfoDictionary("NSMainNibFile")?.ToString();
            if (!string.IsNullOrEmpty(mainNib))
            {
                new NSNib(mainNib, NSBundle.MainBundle).InstantiateNibWithOwner(SharedApplication, out _);
            }

            SharedApplication.BeginInvokeOnMainThread(() =>
                SharedApplication.Delegate?.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", SharedApplication)));
            SharedApplication.Run();
            Environment.Exit(0);
        }

        public void Run()
        {
            terminated = false;
            Pump(() => terminated);
            Delegate?.WillTerminate(NSNotification.FromName("NSApplicationWillTerminateNotification", this));
        }

        public void Terminate(NSObject sender)
        {
            terminated = true;
            queue.Add(() => { });
        }

        public long RunModalForWindow(NSWindow window)
        {
            if (mainThread == null)
            {
                Init();
            }

            var session = new ModalSession { Window = window };
            lock (modalSessions)
            {
                modalSessions.Push(session);
            }

            try
            {
                window.MakeKeyAndOrderFront(this);
                Pump(() => session.Stopped || terminated);
            }
            finally
            {
                lock (modalSessions)
                {
                    modalSessions.Pop();
                }
            }

            return session.Response;
        }

        public void StopModal() => StopModalWithCode(-1000);

        public void StopModalWithCode(long returnCode)
        {
            lock (modalSessions)
            {
                if (modalSessions.Count > 0)
                {
                    modalSessions.Peek().Response = returnCode;
                    modalSessions.Peek().Stopped = true;
                }
            }

            queue.Add(() => { });
        }

        public void ActivateIgnoringOtherApps(bool flag) { }

        /// <summary>Dispatches an event as the current event. A key down goes to the key window's first responder,
        /// a text field (the only one played): its field editor finds no command for the key (key equivalents such as
        /// Cmd+V are not bound without an Edit menu) and asks the field's delegate with "noop:" (DoCommandBySelector);
        /// typing itself comes from stdin (see Main).</summary>
        public void SendEvent(NSEvent theEvent)
        {
            CurrentEvent = theEvent;
            try
            {
                if (theEvent.Type == NSEventType.KeyDown && KeyWindow?.FirstResponder is NSTextField field)
                {
                    field.Delegate?.DoCommandBySelector(field, null, new Selector("noop:"));
                }
            }
            finally
            {
                CurrentEvent = null;
            }
        }

        /// <summary>Calls the target's [Action]/[Export] method for the selector (the nib sets a target with every action).</summary>
        public bool SendAction(Selector action, NSObject target, NSObject sender)
        {
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>(true).Any(a => a.Selector == action.Name));
                if (method != null)
                {
                    method.Invoke(target, method.GetParameters().Length == 1 ? new object[] { sender } : null);
                    return true;
                }
            }

            return false;
        }

        internal void Show(NSWindow window)
        {
            lock (windows)
            {
                if (windows.Remove(window))
                {
                    windows.Add(window);
                    return;
                }

                windows.Add(window);
            }

            Console.WriteLine(window.ScreenLine ?? "[window] " + window.Title);
        }

        internal void Hide(NSWindow window)
        {
            lock (windows)
            {
                windows.Remove(window);
            }
        }

        internal static void RunOnMainLoop(Action action, bool wait)
        {
            if (mainThread == null || (wait && Thread.CurrentThread == mainThread))
            {
                action();
                return;
            }

            if (!wait)
            {
                queue.Add(action);
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw new TargetInvocationException(error);
            }
        }

        private static void Pump(Func<bool> done)
        {
            while (!done())
            {
                if (queue.TryTake(out var action, 100))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            }
        }

        private static void ReadUserInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var input = line.Trim();
                var split = input.IndexOf('=');
                var outlet = split > 0 ? input.Substring(0, split) : null;
                SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    var views = SharedApplication.KeyWindow?.ContentView.Reachable().ToList() ?? new List<NSView>();
                    var field = views.OfType<NSTextField>().FirstOrDefault(f => outlet != null && f.Outlet == outlet && f.Editable && f.Enabled);
                    if (field != null)
                    {
                        field.Type(input.Substring(split + 1));
                        return;
                    }

                    views.OfType<NSButton>().FirstOrDefault(b => b.Title == input)?.PerformClick(null);
                });
            }
        }

        private class ModalSession
        {
            public NSWindow Window;
            public volatile bool Stopped;
            public long Response;
        }

        private class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => RunOnMainLoop(() => d(state), false);

            public override void Send(SendOrPostCallback d, object state) => RunOnMainLoop(() => d(state), true);
        }
    }
}
