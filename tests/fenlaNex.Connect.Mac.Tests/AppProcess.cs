/*
 * Runs the app as a child process with HOME and TMPDIR set to a given folder. It queues the app's
 * output lines and writes button titles to its input. WaitFor uses up lines until one holds the
 * wanted text, so earlier lines are gone, and waits must follow the order the app prints in.
 * Started brings a fresh app past the licence wizard, and Dispose kills a process still running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace fenlaNex.Connect.Mac.Tests
{
    /// <summary>The app started as README says, in its own home and temp folder; stdin presses buttons.</summary>
    sealed class AppProcess : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public AppProcess(string home, string arguments = "")
        {
            var info = new ProcessStartInfo("mono", "fenlaNex.Connect.Mac.exe " + arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["TMPDIR"] = home;
            process = Process.Start(info);
            // Lines arrive on another thread; null marks the end of output and is not queued.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
        }

        /// <summary>
        /// Each call makes a new empty folder under the temp path, so the app starts without
        /// settings or licence.
        /// </summary>
        public static string NewHome() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenlaNex.Connect.Mac.Tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>Started and past the licence wizard, which opens soon after the start without a licence.</summary>
        public static AppProcess Started(string home)
        {
            var app = new AppProcess(home);
            app.WaitFor("[statusmenu]");
            app.WaitFor("[window] Lizenz anfordern");
            app.Press("Abbrechen");
            return app;
        }

        public string WaitFor(string part)
        {
            // All takes share one 30-second deadline; each waits only for what remains, never
            // below zero.
            var end = DateTime.Now.AddSeconds(30);
            while (lines.TryTake(out var line, (int)Math.Max(0, (end - DateTime.Now).TotalMilliseconds)))
            {
                if (line.Contains(part))
                {
                    return line;
                }
            }

            throw new TimeoutException("Nicht ausgegeben: " + part);
        }

        public void Press(params string[] titles)
        {
            foreach (var title in titles)
            {
                // One title per line; each line presses the button with that title.
                process.StandardInput.WriteLine(title);
            }

            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits up to 15 seconds and reports whether the process has exited.
        /// </summary>
        public bool Ended() => process.WaitForExit(15000);

        public static bool Eventually(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart, and returns the last check, so a late true
            // still counts.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }

            process.Dispose();
        }
    }
}
