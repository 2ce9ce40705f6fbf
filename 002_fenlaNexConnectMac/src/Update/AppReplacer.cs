using System;
using Foundation;
using log4net;

namespace fenlaNex.Connect.Mac.Update
{
    /// <summary>
    /// Ersetzt eine installierte Anwendung durch eine andere.
    /// </summary>
    public class AppReplacer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AppReplacer));

        /// <summary>
        /// Kopiert die Anwendung über die installierte. Darf der Benutzer das Ziel nicht beschreiben (z. B. in /Applications),
        /// holt das Passwort wie unter macOS üblich Administratorrechte, um es ihm zu übertragen, und es wird erneut kopiert.
        /// </summary>
        public bool ReplaceApp(string destPath, string sourcePath, string password = null) {
            if (AppCopier.CopyApp(sourcePath, destPath)) {
                return true;
            }

            if (string.IsNullOrEmpty(password)) {
                return false;
            }

            string command = "mkdir -p " + UpdateHelper.QuoteForShell(destPath) + " && chown -R " + UpdateHelper.QuoteForShell(Environment.UserName) + " " + UpdateHelper.QuoteForShell(destPath);
            string script = "do shell script \"" + UpdateHelper.EscapeForAppleScript(command) + "\" user name \"" + UpdateHelper.EscapeForAppleScript(Environment.UserName) + "\" password \"" + UpdateHelper.EscapeForAppleScript(password) + "\" with administrator privileges";
            NSDictionary error;
            using (new NSAppleScript(script).ExecuteAndReturnError(out error)) {
            }

            if (error != null) {
                Log.Error($"[Update] Keine Administratorrechte für {destPath}. {error.Description}");
                return false;
            }

            return AppCopier.CopyApp(sourcePath, destPath);
        }
    }
}
