// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Foundation
{
    /// <summary>Runs only scripts of the form <c>do shell script "…"</c>, through /bin/sh; the first word of the
    /// command is looked up in the macOS stand-in folder (see <see cref="NSTask"/>). The clauses <c>user name "…"
    /// password "…" with administrator privileges</c> are accepted and not checked: the command runs as this user.</summary>
    public partial class NSAppleScript : NSObject
    {
        private readonly string source;

        public NSAppleScript(string source) { this.source = source; }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            errorInfo = null;
            var match = Regex.Match(source ?? "", "^\\s*do shell script \"((?:[^\"\\\\]|\\\\.)*)\"(?:\\s+user name \"(?:[^\"\\\\]|\\\\.)*\")?(?:\\s+password \"(?:[^\"\\\\]|\\\\.)*\")?(?:\\s+with administrator privileges)?\\s*$", RegexOptions.Singleline);
            if (!match.Success)
            {
                errorInfo = Error(-2740, "Nur \"do shell script\" wird unterstützt: " + source);
                return null;
            }

            var command = Regex.Replace(match.Groups[1].Value, "\\\\(.)", "$1").Trim();
            var firstWord = command.Split(' ')[0];
            var program = NSTask.MapToStandIn(firstWord);
            command = (program == firstWord ? firstWord : NSTask.Quote(program)) + command.Substring(firstWord.Length);

            var startInfo = new ProcessStartInfo("/bin/sh", "-c " + NSTask.Quote(command)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(startInfo))
            {
                var errorText = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    errorInfo = Error(process.ExitCode, errorText.Result.Trim());
                    return null;
                }

                return new NSAppleEventDescriptor();
            }
        }

        private static NSDictionary Error(int number, string message) =>
            NSDictionary.FromObjectsAndKeys(new object[] { number, message }, new object[] { "NSAppleScriptErrorNumber", "NSAppleScriptErrorMessage" });
    }
}
