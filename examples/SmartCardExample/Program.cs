/*
 * Beispiel: listet die Kartenleser, verbindet sich mit der ersten Karte (oder dem genannten
 * Leser) und gibt je nach Kartentyp die eGK-Daten oder QES-Zertifikat, PIN-Status, PIN-Prüfung
 * und eine geprüfte Signatur des eHBA aus.
 *
 * Mit --apdu wird zusätzlich ein APDU (hex) gesendet und Antwort und Statustext ausgegeben.
 *
 *   mono SmartCardExample.exe [--reader NAME] [--apdu HEX] [PIN] [TEXT]
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.X509;
using Telvenor.SmartCardManager;
using Telvenor.SmartCardManager.eCard.eHealth.eGK;
using Telvenor.SmartCardManager.eCard.eHealth.eHBA;
using Telvenor.SmartCardManager.Exceptions;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.Utils;

namespace SmartCardExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string readerName = null;
            string apdu = null;
            // Options come in pairs and must come before the positional arguments. An unknown
            // option is skipped together with its value. A single remaining argument ends parsing,
            // so "--reader" alone is taken as the PIN.
            while (args.Length > 1 && args[0].StartsWith("--"))
            {
                if (args[0] == "--reader") readerName = args[1];
                if (args[0] == "--apdu") apdu = args[1];
                args = args.Skip(2).ToArray();
            }
            // E.g. "--reader R1 4711" gives readerName R1, PIN 4711 and the default text.
            string pin = args.Length > 0 ? args[0] : "123456";
            string text = args.Length > 1 ? args[1] : "Hallo eHBA";

            // The outer using releases the PC/SC context after the inner using has disconnected
            // the reader.
            using (ISmartCardManagement management = new PCSCSmartCardManagement())
            {
                Console.WriteLine("Leser: " + string.Join(", ", management.ReaderNames));
                ISmartCardManager reader = null;
                foreach (ISmartCardManager candidate in management.Readers)
                {
                    // With --reader, every other reader is skipped; a name that matches none
                    // leaves reader null and ends with exit code 1.
                    if (readerName != null && candidate.ReaderName != readerName) continue;
                    try
                    {
                        candidate.Connect();
                        reader = candidate;
                        // The first reader that connects is used; the readers after it are not
                        // tried.
                        break;
                    }
                    catch (NoSmartcardException)
                    {
                        Console.WriteLine(candidate.ReaderName + ": keine Karte");
                    }
                }
                if (reader == null)
                {
                    Console.WriteLine("Keine Karte gefunden");
                    return 1;
                }

                // Disposing the manager disconnects it and leaves the card as it is.
                using (reader)
                {
                    Console.WriteLine("Verbunden: " + reader.ReaderName);
                    ISCard card = reader.GetCard();
                    // An unrecognised card gives null, shown as Unknown; the raw APDU below is
                    // still sent then.
                    Console.WriteLine("Kartentyp: " + (card == null ? SCType.Unknown : card.Type));
                    if (apdu != null)
                    {
                        TransmitResult result = reader.SendAPDU(apdu);
                        Console.WriteLine("APDU " + result.State + ": " + (result.Data == null ? "" : SCUtils.ToHexString(result.Data)) + " " + result.StatusText);
                    }
                    if (card is SCardEGK egk)
                    {
                        Console.WriteLine("StatusVD Zeitstempel: " + egk.StatusVD.Timestamp);
                        Console.WriteLine("PD: " + egk.PD.PDAsString);
                        Console.WriteLine("VD: " + egk.VD.VDAsString);
                        Console.WriteLine("GVD: " + egk.GVD.GVDAsString);
                    }
                    else if (card is SCardEHBA ehba)
                    {
                        X509Certificate certificate = new X509CertificateParser().ReadCertificate(ehba.QES.Certificate);
                        Console.WriteLine("QES-Zertifikat: " + certificate.SubjectDN);
                        Console.WriteLine("PIN-Status: " + ehba.QES.GetStatus());
                        var check = ehba.QES.CheckPin(pin);
                        Console.WriteLine(check.Correct ? "PIN korrekt" : "PIN falsch, verbleibende Versuche: " + check.TryCounter);
                        // Signing is attempted only after a correct PIN; otherwise TryCounter
                        // shows how many attempts remain.
                        if (check.Correct)
                        {
                            byte[] data = Encoding.UTF8.GetBytes(text);
                            // Each step gets its own MemoryStream over the same bytes, since
                            // hashing reads a stream to its end and a reused stream would be empty
                            // for the check.
                            byte[] signature = ehba.QES.GenerateSignature(new MemoryStream(data));
                            Console.WriteLine("Signatur: " + (signature == null ? "-" : Convert.ToBase64String(signature)));
                            Console.WriteLine("Algorithmus: " + ehba.QES.AlgorithmName);
                            // The null test comes first, so VerifySignature is never called with a
                            // null signature.
                            Console.WriteLine("Signatur gültig: " + (signature != null && ehba.QES.VerifySignature(signature, new MemoryStream(data))));
                        }
                    }
                }
            }
            // Exit code 0 means a card was connected, whatever its type or the PIN result; 1 is
            // returned when no card could be connected.
            return 0;
        }
    }
}
