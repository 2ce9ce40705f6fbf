/*
 * Adapts the shared license manager to macOS. The client ID is the MD5 hash of the machine's
 * platform UUID, read by running ioreg and passing its output through awk, and the UUID is cached
 * per instance. License files are rooted in the user's home folder. The version helper reduces the
 * system version string to its numeric part.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Foundation;
using Zenlabex.Client.License;

namespace Zenlabex.Client.Mac.Forms
{
    public class LicenseManager : License.LicenseManager
    {
        public LicenseManager()
            : this(string.Empty)
        {

        }

        /// <summary>
        /// Filled on the first GetMacSerialNumber call, so later calls on the same instance start
        /// no processes.
        /// </summary>
        private string macSerialNumberCache = null;

        public LicenseManager(string clientName)
            : base(clientName)
        {

        }

        /// <summary>Creates a client ID based on macOS hardware ID.</summary>
        public override Guid GetClientId()
        {
            // The hash is deterministic, so the same machine always yields the same client ID.
            return GetHashAsGuid(GetMacSerialNumber());
        }

        public override string GetLicenseFilePathRoot() => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        /// <summary>Reads the Mac's platform UUID from the I/O kit subsystem.</summary>
        private string GetMacSerialNumber()
        {
            if (macSerialNumberCache != null)
            {
                return macSerialNumberCache;
            }

            using (var output = new NSPipe())
            using (var task = new NSTask())
            {
                // ioreg's standard output feeds the pipe that becomes awk's standard input below.
                task.LaunchPath = "/usr/sbin/ioreg";
                task.Arguments = new string[] { "-rd1", "-c", "IOPlatformExpertDevice", "|", "grep", "model" };
                task.StandardOutput = output;

                task.Launch();

                using (var awk = new NSPipe())
                using (var grpe = new NSTask())
                {
                    grpe.LaunchPath = "/usr/bin/awk";
                    // On lines containing IOPlatformUUID, awk splits on double quotes and prints
                    // the fourth piece. For a line like "IOPlatformUUID" = "X", the pieces are the
                    // leading text, the key, " = " and X.
                    grpe.Arguments = new string[] { "/IOPlatformUUID/ { split($0, line, \"\\\"\"); printf(\"%s\\n\", line[4]); }" };
                    grpe.StandardInput = output;
                    grpe.StandardOutput = awk;

                    // The read handle is taken before awk starts, so its output can be read to the
                    // end.
                    var readHandle = awk.ReadHandle;

                    grpe.Launch();

                    // Reads until awk closes its output, then strips newlines to leave the bare
                    // value.
                    using (var rawData = readHandle.ReadDataToEndOfFile())
                    using (var output2 = NSString.FromData(rawData, NSStringEncoding.UTF8))
                    {
                        macSerialNumberCache = output2.ToString().Replace("\n", "");
                    }
                }
            }

            // Checked only in debug builds; release builds return whatever was read, even empty.
            Debug.Assert(!string.IsNullOrWhiteSpace(macSerialNumberCache));

            return macSerialNumberCache;
        }

        /// <summary>Reads a reduced version of the macOS OperatingSystemVersion string. E.g.: Version 10.13.6 (Build 17G65) -> 10.13.6</summary>
        /// <remarks>Since the version string itself is not documented by Apple, this function may be unstable.</remarks>
        private string GetOperatingSystemVersionReduced()
        {
            var result = NSProcessInfo.ProcessInfo.OperatingSystemVersionString;

            try
            {
                // Captures the text after "Version" up to the whitespace before "("; "Version
                // 10.13.6 (Build 17G65)" yields "10.13.6". If nothing matches, the group's Value
                // is empty, so an empty string is returned instead of the original.
                result = Regex.Match(result, @"^(\bVersion\s{0,})(?<version>.*?(?=\s{0,}\())", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups["version"].Value;
            }
            catch (Exception ex)
            {
                Debug.Fail($"Regex.Match für Version fehlgeschlagen: {ex}");
            }

            return result;
        }

        private static Guid GetHashAsGuid(string s)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                // Characters outside ASCII become '?' before hashing.
                var buffer = Encoding.ASCII.GetBytes(s);
                // MD5 produces 16 bytes, exactly the length the Guid byte-array constructor
                // requires.
                return new Guid(md5.ComputeHash(buffer));
            }
        }
    }
}
