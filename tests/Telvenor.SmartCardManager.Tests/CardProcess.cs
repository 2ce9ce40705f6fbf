/*
 * Starts the virtual card under mono in the test output folder and waits for its first output line
 * to report a connection. It then opens the vpcd reader and retries Connect until pcscd sees the
 * card. EGK and EHBA build the argument lines for the two card types, and EHBA passes a key file
 * in the temp folder. Dispose releases the reader before stopping the card.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Telvenor.SmartCardManager.PCSC;
using Xunit;

// Es gibt nur einen vpcd-Leser: die Tests laufen nacheinander.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telvenor.SmartCardManager.Tests
{
    /// <summary>
    /// Startet die virtuelle Karte (VirtualCard.exe) am Leser "Virtual PCD 00 00" und verbindet den Leser.
    /// </summary>
    public sealed class CardProcess : IDisposable
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string KeyFile = Path.Combine(Path.GetTempPath(), "VirtualCard-eHBA-Test.pem");

        private readonly Process process;

        public ISmartCardManagement Management { get; } = new PCSCSmartCardManagement();

        public ISmartCardManager Reader { get; }

        public CardProcess(string arguments)
        {
            var start = new ProcessStartInfo("mono", "VirtualCard.exe " + arguments)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(start);
            // ReadLine blocks until the card program writes its first line, and that line must
            // contain "verbunden".
            Assert.Contains("verbunden", process.StandardOutput.ReadLine());
            Reader = Management.GetReader(VpcdReader(Management));
            // pcscd bemerkt die Karte beim nächsten Abfragen
            for (int i = 0; ; i++)
            {
                // Failures on attempts 0 to 49 are swallowed with 100 ms pauses, about five
                // seconds in all. A failure on attempt 50 kills the card process and rethrows.
                try
                {
                    Reader.Connect();
                    break;
                }
                catch (Exception) when (i < 50)
                {
                    Thread.Sleep(100);
                }
                catch (Exception)
                {
                    process.Kill();
                    throw;
                }
            }
        }

        public static CardProcess EGK(string more = "")
        {
            return new CardProcess("egk --pd Data/PD.xml --vd Data/VD.xml --gvd Data/GVD.xml " + more);
        }

        public static CardProcess EHBA(string more = "")
        {
            return new CardProcess("ehba --key " + KeyFile + " " + more);
        }

        public static string VpcdReader(ISmartCardManagement management)
        {
            // First throws when no reader name matches both ends.
            return management.ReaderNames.First(name => name.StartsWith("Virtual PCD") && name.EndsWith("00 00"));
        }

        /// <summary>
        /// The reader and management are released before the process is killed. The wait and the
        /// 1.5 s sleep let the next test start on an empty reader.
        /// </summary>
        public void Dispose()
        {
            Reader.Dispose();
            Management.Dispose();
            process.Kill();
            process.WaitForExit();
            // bis pcscd die Karte als entfernt sieht
            Thread.Sleep(1500);
        }
    }
}
