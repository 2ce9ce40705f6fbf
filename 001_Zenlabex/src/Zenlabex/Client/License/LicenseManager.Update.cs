/*
 * Fetches update data from the licence server named in the stored licence file. Both public
 * methods use RequestUpdate. It first needs LoadLicense to report a valid licence. It then decodes
 * the Data element of the licence file to read the server attribute of its root element. Finally
 * it downloads {server}/updates/{product}/{part} with the client id as query. An HTTP error
 * response becomes a LicenseException through Refusal.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Zenlabex.Client.License.Errors;

namespace Zenlabex.Client.License
{
    /// <summary>
    /// Update-Informationen und -Archive vom Lizenzserver, den die gespeicherte Lizenz nennt
    /// (Attribut server am Element Components der signierten Daten).
    /// </summary>
    public abstract partial class LicenseManager
    {
        /// <summary>Die neueste Version des Produkts laut Lizenzserver.</summary>
        public string GetNewestVersion(string productName)
        {
            // The body is decoded as UTF-8 and trimmed, so a trailing newline from the server does
            // not end up in the version string.
            return Encoding.UTF8.GetString(RequestUpdate(productName, "version")).Trim();
        }

        /// <summary>Lädt das Update-Archiv der neuesten Version in die angegebene Datei.</summary>
        public void DownloadUpdate(string productName, string archivePath)
        {
            var data = RequestUpdate(productName, "archive");
            // The target folder is created first because WriteAllBytes fails on a missing
            // directory. The file is written only after the whole download has succeeded.
            Directory.CreateDirectory(Path.GetDirectoryName(archivePath));
            File.WriteAllBytes(archivePath, data);
        }

        private byte[] RequestUpdate(string productName, string part)
        {
            if (!LoadLicense().IsValid)
            {
                throw new LicenseException("Es ist keine gültige Lizenz vorhanden.");
            }

            var data = Convert.FromBase64String(XDocument.Load(GetLicenseFilePath()).Root.Element("Data").Value);
            // A licence without the server attribute gives no target, so the request fails here
            // with a LicenseException.
            var server = (string)XDocument.Parse(Encoding.UTF8.GetString(data)).Root.Attribute("server")
                ?? throw new LicenseException("Die Lizenz nennt keinen Lizenzserver.");

            using (var client = new WebClient())
            {
                try
                {
                    return client.DownloadData($"{server.TrimEnd('/')}/updates/{Uri.EscapeDataString(productName)}/{part}?clientId={GetClientId()}");
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    // Only failures that carry an HTTP response are converted; connection failures
                    // leave as WebException.
                    throw Refusal(response, ex);
                }
            }
        }
    }
}
