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
        public bool ReplaceApp(string destPath, string sourcePath, string password = null)
        {
            if (AppCopier.CopyApp(sourcePath, destPath)) {
                return true;
            }

            if (string.IsNullOrEmpty(password)) {
                return false;
            }

            string command = "mkdir -p " + Quote(destPath) + " && chown -R " + Quote(Environment.UserName) + " " + Quote(destPath);
            string script = "do shell script \"" + Escape(command) + "\" user name \"" + Escape(Environment.UserName) + "\" password \"" + Escape(password) + "\" with administrator privileges";
            NSDictionary error;
            using (new NSAppleScript(script).ExecuteAndReturnError(out error)) {
            }

            if (error != null) {
                Log.Error($"[Update] Keine Administratorrechte für {destPath}. {error.Description}");
                return false;
            }

            return AppCopier.CopyApp(sourcePath, destPath);
        }

        private static string Quote(string value) => "'" + value.Replace("'", "'\\''") + "'";

        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
