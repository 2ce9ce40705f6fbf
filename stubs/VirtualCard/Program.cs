/*
 * Stand-in für ein Gerät: virtuelle Chipkarte (eGK oder eHBA) im Kartenleser "Virtual PCD" von pcscd.
 *
 * Aufruf:
 *   mono VirtualCard.exe egk --pd PD.xml --vd VD.xml --gvd GVD.xml [--status 1] [--timestamp 20261218100000] [--port 35963]
 *   mono VirtualCard.exe ehba [--pin 123456] [--puk 12345678] [--key eHBA.pem] [--port 35963]
 *
 * egk:  PD, VD und GVD sind XML-Dateien; die Karte legt sie gzip-gepackt in EF.PD, EF.VD und EF.GVD ab,
 *       EF.StatusVD aus --status (Standard 0) und --timestamp (yyyyMMddHHmmss, Standard: jetzt, UTC).
 * ehba: PIN/PUK der QES (3 bzw. 10 Fehlversuche). --key: PEM-Datei mit RSA-Schlüssel und selbst signiertem
 *       Zertifikat; fehlt die Datei, werden beide erzeugt (RSA-2048) und dort gespeichert. Ohne --key bei
 *       jedem Start neu. Die Attributzertifikate EF.C.HP.QES-AC1..3 fehlen.
 *
 * Die Karte verbindet sich als TCP-Client mit dem vpcd-Treiber von pcscd auf 127.0.0.1 (Port aus
 * /etc/reader.conf.d/vpcd, 0x8C7B = 35963). Jede Nachricht: 2 Byte Länge (big endian), dann die Daten.
 * Ein Byte ist ein Steuercode (0 aus, 1 ein, 2 Reset, 4 ATR holen), alles andere ein APDU, das mit
 * Antwortdaten + SW1 SW2 beantwortet wird.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace VirtualCard
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || (args[0] != "egk" && args[0] != "ehba") || args.Length % 2 == 0)
            {
                Console.Error.WriteLine("Aufruf: VirtualCard.exe egk|ehba [--option wert ...] (siehe Program.cs)");
                return 2;
            }
            var options = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            int port = options.ContainsKey("port") ? int.Parse(options["port"]) : 35963;
            Card card = args[0] == "egk" ? (Card)new EGK(options) : new EHBA(options);

            using (TcpClient client = Connect(port))
            {
                NetworkStream stream = client.GetStream();
                Console.WriteLine("Virtuelle Karte ({0}) mit vpcd auf 127.0.0.1:{1} verbunden", args[0], port);
                byte[] message;
                while ((message = Read(stream, 2)) != null && (message = Read(stream, message[0] << 8 | message[1])) != null)
                {
                    byte[] answer = null;
                    if (message.Length == 1)
                    {
                        // 0 aus, 1 ein, 2 Reset: die Karte verliert ihren Sitzungszustand
                        if (message[0] == 4) answer = card.ATR; else card.Reset();
                    }
                    else
                    {
                        answer = card.Process(message);
                    }
                    if (answer != null)
                    {
                        stream.Write(new byte[] { (byte)(answer.Length >> 8), (byte)answer.Length }, 0, 2);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            return 0;
        }

        private static TcpClient Connect(int port)
        {
            // pcscd kann gerade erst starten: einige Versuche
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port) { NoDelay = true };
                }
                catch (SocketException) when (i < 20)
                {
                    Thread.Sleep(500);
                }
            }
        }

        private static byte[] Read(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            for (int read = 0, n; read < length; read += n)
            {
                if ((n = stream.Read(buffer, read, length - read)) <= 0) return null;
            }
            return buffer;
        }
    }
}
