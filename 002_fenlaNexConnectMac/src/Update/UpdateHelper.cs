/*
 * Runs an in-place update of the running macOS app bundle. StartUpdate asks the user to confirm,
 * then shows a modal wait window while a background worker runs PrepareAndStart. PrepareAndStart
 * downloads an archive if none is present, unzips it, re-downloads when a previously present
 * archive holds the wrong version, and asks for the user's password. It then backs up the current
 * bundle and calls SwitchToOtherApplication. That method launches the extracted app with the
 * current process id, password and target path, and kills the current process. Dialogs from the
 * worker thread go through AppDelegate.PluginInvoker.InvokeOnMainThread, and shell commands run
 * through AppleScript "do shell script" using QuoteForShell and then EscapeForAppleScript.
 */
using AppKit;
using Foundation;
using Zenlabex.Client.License;
using Zenlabex.Client.Mac;
using Zenlabex.Client.Mac.Forms;
using fenlaNex.Connect.App;
using fenlaNex.Connect.App.Update;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Mac.Forms;
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace fenlaNex.Connect.Mac.Update
{
    public class UpdateHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdateHelper));

        /// <summary>
        /// The result is the user profile followed by ClientName, the product name and "Update",
        /// e.g. "/Users/u/&lt;ClientName&gt;/&lt;ProductName&gt;/Update".
        /// </summary>
        public static string GetDefaultUpdateDownloadFolder(FileVersionInfo versionInfo) {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                AssemblyAttributeProvider.ClientName, versionInfo.ProductName, "Update");
        }

        public void StartUpdate(string srcVersion, string destVersion, string productName) {
            // Empty strings are rejected as well as null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(srcVersion)) {
                throw new ArgumentNullException("srcVersion");
            }

            if (string.IsNullOrEmpty(destVersion)) {
                throw new ArgumentNullException("destVersion");
            }

            if (string.IsNullOrEmpty(productName)) {
                throw new ArgumentNullException("productName");
            }

            string message = "Eine neue Version von " + AssemblyAttributeProvider.Title + " ist verfügbar." + Environment.NewLine + Environment.NewLine +
                                 "Möchten Sie von Ihrer Version " + srcVersion + " auf die Version " + destVersion + " aktualisieren?";
            // If the user cancels the confirmation, the method returns without any further action.
            if(MessageDialogHandler.ShowOkCancelWarningDialog(message)) {
                using (var waitForm = new WaitFormController()) {
                    // StopModal ends the modal loop started below, so RunModalForWindow returns
                    // and the using block disposes the wait window.
                    waitForm.OnClose += (senderObj, e) => {
                        NSApplication.SharedApplication.StopModal();
                    };

                    // The work starts only after the window has loaded, so the title and
                    // description can be set. The BackgroundWorker keeps the modal loop responsive
                    // while the update is prepared.
                    waitForm.OnLoadDone += (senderObj, e) => {
                        waitForm.Txt_title = "Bitte warten!";
                        waitForm.Txt_description = "Das Update wird vorbereitet.";
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += (a, bwe) => {
                            // PrepareAndStart runs on the worker thread, which is why it routes
                            // every dialog through InvokeOnMainThread.
                            this.PrepareAndStart(destVersion, productName);
                        };
                        // überwache Ende von DoWork
                        bw.RunWorkerCompleted += (a, bwe) => {
                            // RunWorkerCompleted also fires when DoWork ends with an exception, so
                            // the wait window closes in that case too. A successful switch kills
                            // the process before this point.
                            waitForm.Close();
                        };
                        bw.RunWorkerAsync();
                    };

                    // This call blocks until StopModal is called from OnClose.
                    NSApplication.SharedApplication.RunModalForWindow(waitForm.Window);
                }
            }
        }

        public void PrepareAndStart(string destVersion, string productName) {
            if (string.IsNullOrEmpty(destVersion)) {
                throw new ArgumentNullException("destVersion");
            }
            if (string.IsNullOrEmpty(productName)) {
                throw new ArgumentNullException("productName");
            }

            try {
                // The configured download folder may contain environment variables, and these are
                // expanded before the folder is used.
                var updatePath = Environment.ExpandEnvironmentVariables(AppData.UpdateDownloadFolder);
                // This value records whether an archive existed before any download in this call.
                // Only such a pre-existing archive triggers the version recheck after extraction.
                bool updateFileExists = UpdateFileExists(updatePath);
                if (!updateFileExists) {
                    UpdateDownloader downloader = new UpdateDownloader(new Zenlabex.Client.Mac.Forms.LicenseManager(AssemblyAttributeProvider.ClientName), AppDelegate.PluginInvoker);
                    // The download runs only when no zip file is present at the top level of the
                    // update folder.
                    downloader.ProcessUpdateMode(UpdateMode.Files);
                }

                var archivFilePaths = Directory.EnumerateFiles(updatePath, "*.zip", SearchOption.TopDirectoryOnly);
                if (!archivFilePaths.Any()) {
                    AppDelegate.PluginInvoker.InvokeOnMainThread(delegate {
                        MessageDialogHandler.ShowErrorDialog("Es wurde keine Update-Datei gefunden. Das Update wird abgebrochen.");
                    });
                    return;
                }

                // With several archives, the first one enumerated is used and the others are only
                // reported in the log.
                var archivePath = archivFilePaths.First();
                if (archivFilePaths.Count() > 1) {
                    Log.Warn($"[Update] Es ist mehr als ein Update-Archiv vorhanden. Es wird {archivePath} verwendet.");
                }

                // The archive is extracted into a subfolder named after the target version, e.g.
                // "<update folder>/2.1.0".
                var extractPath = Path.Combine(updatePath, destVersion);
                // DecompressArchive logs unzip errors but does not throw. A failed extraction is
                // only detected later, when the .app folder is missing.
                DecompressArchive(archivePath, extractPath);

                /* Es kann vorgekommen sein, dass die existierende Version initial einen zu hohen Build Parameter hat.
                 * Da wird dann die neue Version heruntergeladen und als Update entpacktierend die status quo Version gefunden.
                 * In dem Fall wird der Download der Update Datei wiederholt.
                 */
                if (updateFileExists && !ExtractedVersionIsDestVersion(extractPath, destVersion)) {
                    // Deleting the archives makes UpdateFileExists false on the recursive call.
                    // That call then downloads again and skips this check, so recursion goes one
                    // level deeper as long as the deletion succeeds.
                    RemoveExistingArchives(updatePath);
                    PrepareAndStart(destVersion, productName);
                    return;
                }

                var result = false;
                var password = string.Empty;
                // The dialog has to run on the main thread, and its result and password are
                // captured by this delegate.
                AppDelegate.PluginInvoker.InvokeOnMainThread(delegate {
                    result = this.ShowUserPasswordDialog(out password);
                });

                if (!result) {                    
                    AppDelegate.PluginInvoker.InvokeOnMainThread(delegate {
                        MessageDialogHandler.ShowErrorDialog("Das Update wird aufgrund fehlender Eingaben abgebrochen.");
                    });
                    return;
                }

                // The expected bundle name is the assembly title plus ".app", e.g. "<Title>.app"
                // inside the extract folder.
                var appFileName = AssemblyAttributeProvider.Title + ".app";

                // The app bundle is found from the assembly location, e.g.
                // "X.app/Contents/<dir>/a.dll". GetDirectoryName gives "X.app/Contents/<dir>",
                // GetParent gives "X.app/Contents", and .Parent gives "X.app".
                var appFilePath = Directory.GetParent(Path.GetDirectoryName(typeof(UpdateHelper).Assembly.Location)).Parent.FullName;

                if (Directory.Exists(appFilePath)) {
                    // The current bundle is backed up before anything is removed, and a failed
                    // backup is only logged and does not stop the update.
                    BackupExistingVersion(appFilePath, productName);
                }

                // Only the zip files are deleted, and the extracted folder under extractPath stays
                // for the launch below.
                RemoveExistingArchives(updatePath);

                var appPath = Path.Combine(extractPath, appFileName);

                // Test ob Applicationordner existiert
                if (!Directory.Exists(appPath)) {
                    // This case also covers an unzip that failed without throwing, or an archive
                    // whose top-level bundle has a different name.
                    var errorMessage = "[Update] Das Update wird abgebrochen. Die Update-Datei wurde nicht gefunden.";
                    Log.Error(errorMessage + " " + appPath);
                    AppDelegate.PluginInvoker.InvokeOnMainThread(delegate {
                        MessageDialogHandler.ShowErrorDialog(errorMessage);
                    });
                    return;
                }

                // aktueller executable path

                string executablePath = typeof(UpdateHelper).Assembly.Location;

                string applicationPath = Path.GetDirectoryName(executablePath);
                applicationPath = Directory.GetParent(applicationPath).Parent.FullName;

                // host Anwendung neu starten
                var args = String.Format("-update -pid={0} -pass={1} -target='{2}'", Process.GetCurrentProcess().Id, QuoteForShell(password), applicationPath);
                // The arguments tell the new app which process to replace, the password and the
                // target bundle, e.g. "-update -pid=4711 -pass='abc'
                // -target='/Applications/X.app'".
                SwitchToOtherApplication(appPath, productName, args);
            }
            catch (UpdateException ex) {
                // An UpdateException shows its own message. Any other exception shows a fixed text
                // followed directly by the exception message.
                Log.Error($"[Update] {ex.Message}");
                AppDelegate.PluginInvoker.InvokeOnMainThread(delegate {
                    MessageDialogHandler.ShowErrorDialog(ex.Message);
                });
            }
            catch (Exception ex) {
                Log.Error($"[Update] {ex.Message}");
                AppDelegate.PluginInvoker.InvokeOnMainThread(delegate {
                    MessageDialogHandler.ShowErrorDialog("Fehler beim Update. Das Update wird abgebrochen." + ex.Message);
                });
            }
        }

        public void SwitchToOtherApplication(string destPath, string productName, string args = null) {
            // The fixed executable name is tried first, and the product name is the fallback when
            // no such file exists. Each failure path below returns before the final kill, so the
            // current app keeps running unless the launch succeeded.
            string executablePath = Path.Combine(destPath, "Contents", "MacOS", "fenlaNex.Connect.Mac");

            if (!File.Exists(executablePath)) {
                executablePath = Path.Combine(destPath, "Contents", "MacOS", productName);
            }

            //starte app
            Version minimumOsVersion = new Version("11.0.0.0");

            // When the OS version is at least 11.0, the executable is started directly. Otherwise
            // it goes through AppleScript, e.g. "open -a '<path>' --args -update ...".
            // EscapeForAppleScript makes the command fit inside the double-quoted script string.
            if (minimumOsVersion <= Environment.OSVersion.Version) {
                Log.Debug($"[Update] starte App: {executablePath} {(args != null ? "mit Argumenten" : "")}");
                try {
                    Process process = new Process();
                    process.StartInfo.FileName = executablePath;
                    process.StartInfo.Arguments = args;
                    // Start returning false is handled like an exception: the failure is logged
                    // and the method returns.
                    if (process.Start()) {
                        Log.Debug($"[Update] App gestartet '{executablePath}'");
                    } else {
                        Log.Error($"[Update] Fehler beim Starten von '{executablePath}'");
                        return;
                    }
                } catch (Exception ex) {
                    Log.Error($"[Update] Fehler beim Starten von '{executablePath}'", ex);
                    return;
                }
            } else {
                string command = "open -a " + QuoteForShell(executablePath);
                Log.Debug($"[Update] starte App: {command} {(args != null ? "mit Argumenten" : "")}");
                if (!string.IsNullOrEmpty(args)) {
                    args = " --args " + args;
                    command += args;
                }
                string script = "do shell script \"" + EscapeForAppleScript(command) + "\"";
                NSAppleScript openApp = new NSAppleScript(script);
                NSDictionary error;
                using (NSAppleEventDescriptor result = openApp.ExecuteAndReturnError(out error)) {
                    // A non-null error dictionary means the script failed, so the method returns
                    // and leaves the current process alive.
                    if (error != null) {
                        Log.Error($"[Update] Fehler beim Starten der Update-Datei. {error.Description}");
                        return;
                    }
                }
            }

            // aktuelle Anwendung schliessen
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Runs the password dialog modally and returns true only when OK was pressed. On cancel or
        /// window close, the result is false and the password stays empty.
        /// </summary>
        private bool ShowUserPasswordDialog(out string password) {
            bool dialogResult = false;
            var userPassword = string.Empty;
            using (var window = new UserPasswordWindowController()) {
                window.OnClose += delegate (object sender, EventArgs e) {
                    // OkClicked is read in OnClose because the window closes on both OK and
                    // cancel.
                    if (window.OkClicked) {
                        userPassword = window.Password;
                        dialogResult = true;
                    }
                    NSApplication.SharedApplication.StopModal();
                };

                window.OnLoadDone += delegate (object sender, EventArgs e) {
                    // Setze Text nach dem laden der Oberfläche
                    window.Username = System.Environment.UserName;
                    window.Password = userPassword;
                };

                NSApplication.SharedApplication.RunModalForWindow(window.Window);
            }

            password = userPassword;
            return dialogResult;
        }

        /// <summary>
        /// Copies the running bundle to
        /// "&lt;profile&gt;/&lt;ClientName&gt;/&lt;productName&gt;/Backup/&lt;Title&gt;.app". The
        /// backup location is passed to ReplaceApp first and the current bundle second.
        /// </summary>
        private void BackupExistingVersion(string appFilePath, string productName) {
            var appFileName = AssemblyAttributeProvider.Title + ".app";
            // Backup der vorhanden Version
            var destContentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), AssemblyAttributeProvider.ClientName, productName, "Backup", appFileName);

            AppReplacer appReplacer = new AppReplacer();
            if (appReplacer.ReplaceApp(destContentPath, appFilePath)) {
                Log.Debug("[Update] Backup erfolgreich");
            } else {
                Log.Debug("[Update] Backup nicht erfolgreich");
            }
        }

        private bool UpdateFileExists(string updatePath) {
            // Checking the folder first returns false instead of letting EnumerateFiles throw
            // DirectoryNotFoundException on a missing folder.
            if (!Directory.Exists(updatePath)) {
                return false;
            }

            return Directory.EnumerateFiles(updatePath, "*.zip", SearchOption.TopDirectoryOnly).Any();
        }

        /// <summary>
        /// Runs "unzip -o", which overwrites existing files without prompting, into extractPath.
        /// The folder is created first if needed. Errors are only logged.
        /// </summary>
        private void DecompressArchive(string archivePath, string extractPath) {
            if (!Directory.Exists(extractPath)) {
                Directory.CreateDirectory(extractPath);
            }
            Log.Info("[Update] Unzip from " + archivePath + " to" + Environment.NewLine + extractPath);

            // extract
            string command = "unzip -o " + QuoteForShell(archivePath) + " -d " + QuoteForShell(extractPath);
            string script = "do shell script \"" + EscapeForAppleScript(command) + "\"";
            NSAppleScript unzipScript = new NSAppleScript(script);
            NSDictionary error;
            using (NSAppleEventDescriptor result = unzipScript.ExecuteAndReturnError(out error)) {
                if (error != null) {
                    Log.Error($"[Update] Fehler beim Entpacken der Update-Datei. {error.Description}");
                } else {
                    Log.Debug("[Update] Entpacken der Update-Datei erfolgreich.");
                }
            }
        }

        internal static string QuoteForShell(string value) {
            // Wraps the value in single quotes and turns each embedded quote into '\'' (close,
            // escaped quote, reopen). For example, it's becomes 'it'\''s', and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        internal static string EscapeForAppleScript(string value) {
            // Backslashes are doubled before double quotes are escaped, so the backslashes added
            // for quotes are not doubled again. For example, a"b\c becomes a\"b\\c.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private bool ExtractedVersionIsDestVersion(string extractPath, string destVersion) {
            // Only the first top-level .app folder is inspected. Without one, or without a
            // readable version, the method returns false and the caller downloads again.
            var extractedAppFolder = Directory.EnumerateDirectories(extractPath, "*.app", SearchOption.TopDirectoryOnly).FirstOrDefault();
            if (extractedAppFolder != null) {
                var appInfoListPath = Path.Combine(extractPath, extractedAppFolder, "Contents", "Info.plist");
                var extractedVersion = VersionProvider.GetVersionByPropertyList(appInfoListPath);
                if (!string.IsNullOrEmpty(extractedVersion)) {
                    var v1 = new Version(extractedVersion);
                    var v2 = new Version(destVersion);
                    Log.Debug($"[Update] Compare already downloaded version... extracted:{v1} <> destVersion:{destVersion}");
                    return  v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Build == v2.Build;
                }
            }

            return false;
        }

        private void RemoveExistingArchives(string updatePath) {
            try {
                // Deletion errors are logged and not rethrown, so files that could not be deleted
                // stay in the folder.
                var archivFilePaths = Directory.EnumerateFiles(updatePath, "*.zip", SearchOption.TopDirectoryOnly);

                foreach (var archivFilePath in archivFilePaths) {
                    File.Delete(archivFilePath);
                }
            } 
            catch(Exception ex) {
                Log.Error($"[Update] Fehler beim Löschen aus dem Update-Verzeichnis '{updatePath}'", ex);
            }
        }
    }
}
