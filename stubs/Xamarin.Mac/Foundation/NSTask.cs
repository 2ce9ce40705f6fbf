// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Foundation
{
    /// <summary>Starts a real process. A macOS program that is not on this machine is taken from the stand-in
    /// folder named by the environment variable MACOS_STUBS_DIR (stubs/macos): a program is run from there
    /// when a file with its name lies there, else from its own path.</summary>
    public partial class NSTask : NSObject
    {
        private const string StandInFolderVariable = "MACOS_STUBS_DIR";

        private Process process;

        public string LaunchPath { get; set; }

        public string[] Arguments { get; set; }

        public NSObject StandardInput { get; set; }

        public NSObject StandardOutput { get; set; }

        public void Launch()
        {
            var arguments = string.Join(" ", (Arguments ?? new string[0]).Select(Quote));
            process = Process.Start(new ProcessStartInfo(MapToStandIn(LaunchPath), arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = StandardInput is NSPipe,
                RedirectStandardOutput = StandardOutput is NSPipe,
            });

            if (StandardInput is NSPipe input)
            {
                Background(() => input.CopyTo(process.StandardInput.BaseStream));
            }

            if (StandardOutput is NSPipe output)
            {
                Background(() => output.CopyFrom(process.StandardOutput.BaseStream));
            }
        }

        private static void Background(ThreadStart start) => new Thread(start) { IsBackground = true }.Start();

        /// <summary>The stand-in for a macOS program (by its file name) when MACOS_STUBS_DIR holds one, else the program itself.</summary>
        internal static string MapToStandIn(string program)
        {
            var folder = Environment.GetEnvironmentVariable(StandInFolderVariable);
            var standIn = string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(program) ? null : Path.Combine(folder, Path.GetFileName(program));
            return standIn != null && File.Exists(standIn) ? standIn : program;
        }

        /// <summary>Quotes one argument for the shell-like splitting of the command line (/bin/sh and Mono's Process).</summary>
        internal static string Quote(string argument) => "'" + (argument ?? "").Replace("'", "'\\''") + "'";
    }
}
