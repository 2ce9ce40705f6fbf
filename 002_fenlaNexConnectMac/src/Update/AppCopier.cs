/*
 * Recursively copies a directory tree from a source folder into a destination folder, overwriting
 * files that already exist there, and reports success as a boolean. CopyApp logs the request and
 * hands off to CopyDirectory. CopyDirectory copies the top-level files first and then calls itself
 * for each subdirectory. Any exception is logged and turned into a false result rather than thrown
 * to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;

namespace fenlaNex.Connect.Mac.Update {
    /// <summary>
    /// Diese Klasse kopiert eine Anwendung vom download Pfad in das angegebene Zielverzeichnis
    /// </summary>
    public static class AppCopier {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AppCopier));

        /// <summary>
        /// Kopieren der Anwendung zum Zielverzeichnis
        /// </summary>
        /// <param name="sourcePath">Quellverzeichnis</param>
        /// <param name="destinationPath">Zielverzeichnis</param>
        /// <returns>Rückgabe true/false</returns>
        public static bool CopyApp(string sourcePath, string destinationPath) {
            Log.Debug($"[Update] Copy application from source={sourcePath} to destination={destinationPath}");
            return CopyDirectory(sourcePath, destinationPath);
        }

        private static bool CopyDirectory(string sourcePath, string destinationPath) {
            // Both paths get a trailing separator when they lack one, e.g. "/tmp/Update" becomes
            // "/tmp/Update/", and a path that already ends in it stays unchanged.
            sourcePath = sourcePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? sourcePath : sourcePath + Path.DirectorySeparatorChar;
            destinationPath = destinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? destinationPath : destinationPath + Path.DirectorySeparatorChar;
            try {
                // A missing source raises DirectoryNotFoundException on purpose, so the catch
                // below logs it and the method returns false instead of throwing.
                if (Directory.Exists(sourcePath)) {
                    if (!Directory.Exists(destinationPath)) {
                        Directory.CreateDirectory(destinationPath);
                    }

                    string[] files = Directory.GetFiles(sourcePath);
                    foreach (string fileName in files) {
                        FileInfo file = new FileInfo(fileName);
                        // Passing true overwrites files of the same name at the destination; files
                        // that exist only at the destination are left in place.
                        file.CopyTo(Path.Combine(destinationPath, file.Name), true);
                    }

                    string[] subDirs = Directory.GetDirectories(sourcePath);
                    foreach (string dirName in subDirs) {
                        DirectoryInfo destinationSubDir = new DirectoryInfo(dirName);
                        // Copying stops at the first subdirectory that fails, and whatever was
                        // copied up to then stays at the destination.
                        if (!CopyDirectory(dirName, Path.Combine(destinationPath, destinationSubDir.Name))) {
                            return false;
                        }
                    }
                    return true;
                } else throw new DirectoryNotFoundException("[Update] source path not exists " + sourcePath);
            } catch (Exception ex) {
                // Every failure in this call or its recursion ends here and falls through to
                // return false.
                Log.Error($"[Update] Error on copying directory from {sourcePath} to {destinationPath}.", ex);
            }

            return false;
        }
    }
}
