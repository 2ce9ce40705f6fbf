/*
 * Requests licences from the licence server, stores the returned licence file and validates it.
 * AcquireNewLicenseFromRemote posts client id, client name, product name and description. It
 * writes the server's answer as received to GetLicenseFilePathRoot/ClientName/License.lic.
 * LoadLicense later reads that file and checks its RSA-SHA256 signature against the public key of
 * the first LicenseKeyAttribute found by reflection. Subclasses supply the client id and the
 * storage root. SendAsync and Refusal are shared with the update requests; both turn HTTP error
 * responses into LicenseException with the server's message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Zenlabex.Client.License.Errors;

namespace Zenlabex.Client.License
{
    /// <summary>
    /// Fordert Lizenzen beim Lizenzserver an und lädt die gespeicherte Lizenzdatei.
    /// Die Lizenzdatei liegt unter GetLicenseFilePathRoot()/ClientName/License.lic:
    /// &lt;License&gt;&lt;Data&gt;Base64(&lt;Components&gt;&lt;Component&gt;Name&lt;/Component&gt;…&lt;/Components&gt;)&lt;/Data&gt;&lt;Signature&gt;Base64(RSA-SHA256, PKCS#1)&lt;/Signature&gt;&lt;/License&gt;,
    /// signiert für den öffentlichen Schlüssel aus dem [LicenseKey]-Attribut des Produkts.
    /// </summary>
    public abstract partial class LicenseManager
    {
        private const string LicenseFileName = "License.lic";

        protected LicenseManager(string clientName)
        {
            // A null client name becomes empty; Path.Combine then skips that segment and puts the
            // licence file directly under the root.
            ClientName = clientName ?? string.Empty;
        }

        public string ClientName { get; }

        /// <summary>
        /// Sent as the clientId query or form value on each server request made by this class.
        /// </summary>
        public abstract Guid GetClientId();

        public abstract string GetLicenseFilePathRoot();

        /// <summary>Liest die Beschreibung, die für die Lizenz beim Lizenzserver hinterlegt ist (leer, wenn keine).</summary>
        public async Task<string> GetExternalDescriptionForLicenseAsync(Uri serverUri, Guid licenseId, CancellationToken cancellationToken)
        {
            // Without form data SendAsync issues a GET, and the raw response text is returned as
            // the description.
            return await SendAsync(serverUri, $"licenses/{licenseId}/description?clientId={GetClientId()}", null, cancellationToken);
        }

        /// <summary>Fordert die Lizenz beim Lizenzserver an und speichert die erhaltene Lizenzdatei.</summary>
        public void AcquireNewLicenseFromRemote(Uri serverUri, Guid licenseId, string externalDescription)
        {
            // Null values are replaced by empty strings because Uri.EscapeDataString throws on
            // null. Without a LicenseKeyAttribute the product is sent empty.
            var form = new Dictionary<string, string>
            {
                ["clientId"] = GetClientId().ToString(),
                ["clientName"] = ClientName,
                ["product"] = FindLicenseKey()?.ProductName ?? string.Empty,
                ["description"] = externalDescription ?? string.Empty,
            };
            // Builds a URL-encoded form body, e.g. clientName "A B" becomes clientName=A%20B, with
            // pairs joined by &.
            var body = string.Join("&", form.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));

            // Waits synchronously and cannot be cancelled. A server refusal throws a
            // LicenseException before anything is written.
            var licenseFile = SendAsync(serverUri, $"licenses/{licenseId}", body, CancellationToken.None).GetAwaiter().GetResult();

            Directory.CreateDirectory(Path.GetDirectoryName(GetLicenseFilePath()));
            // The answer is not verified here; an unusable file only shows up when LoadLicense
            // reports the licence invalid.
            File.WriteAllText(GetLicenseFilePath(), licenseFile);
        }

        /// <summary>Lädt die Lizenzdatei; ohne Datei oder bei ungültiger Signatur ist die Lizenz ungültig (nie null).</summary>
        public License LoadLicense()
        {
            var licenseKey = FindLicenseKey();
            var path = GetLicenseFilePath();
            // A missing product key or licence file yields an invalid licence, not an exception.
            if (licenseKey == null || !File.Exists(path))
            {
                return new License(false, null);
            }

            try
            {
                // Missing Data or Signature elements and bad Base64 throw and are caught below,
                // giving an invalid licence.
                var root = XDocument.Load(path).Root;
                var data = Convert.FromBase64String(root.Element("Data").Value);
                var signature = Convert.FromBase64String(root.Element("Signature").Value);

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(licenseKey.PublicKeyXml);
                    // The signature covers the decoded Data bytes, so any change to the Components
                    // XML invalidates the licence.
                    if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        return new License(false, null);
                    }
                }

                // Only direct Component children of the root are taken. The sequence is lazy, but
                // the License constructor runs ToList inside this try, so XML errors are still
                // caught.
                var components = XDocument.Parse(Encoding.UTF8.GetString(data)).Root.Elements("Component").Select(c => c.Value);
                return new License(true, components);
            }
            catch (Exception ex)
            {
                // Every failure is logged as a Trace warning and reported as an invalid licence,
                // so callers get no exception from reading.
                Trace.TraceWarning($"Lizenzdatei {path} konnte nicht gelesen werden: {ex.Message}");
                return new License(false, null);
            }
        }

        private string GetLicenseFilePath() => Path.Combine(GetLicenseFilePathRoot(), ClientName, LicenseFileName);

        /// <summary>Das [LicenseKey]-Attribut des Produkts: zuerst an einem Typ der Einstiegs-Assembly, dann der geladenen Assemblies.</summary>
        private static LicenseKeyAttribute FindLicenseKey()
        {
            // The entry assembly is searched first and then again among the loaded assemblies. A
            // null entry assembly and dynamic assemblies are skipped.
            var assemblies = new[] { Assembly.GetEntryAssembly() }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null && !a.IsDynamic);
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When some types fail to load, the ones that did load are still searched.
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                // The first type returned by GetTypes that carries the attribute wins; attributes
                // found later are ignored.
                var attribute = types.Select(t => t.GetCustomAttribute<LicenseKeyAttribute>()).FirstOrDefault(a => a != null);
                if (attribute != null)
                {
                    return attribute;
                }
            }

            return null;
        }

        /// <summary>Die Ablehnung des Lizenzservers als LicenseException mit seiner Meldung.</summary>
        private static LicenseException Refusal(HttpWebResponse response, WebException ex)
        {
            // The error response is disposed after its body has been read as UTF-8.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var message = reader.ReadToEnd().Trim();
                // An empty body falls back to a message with the numeric status, e.g. 403. The
                // WebException is kept as the inner exception.
                return new LicenseException(message.Length > 0 ? message : $"Der Lizenzserver hat die Anfrage abgelehnt ({(int)response.StatusCode}).", ex);
            }
        }

        /// <summary>Sendet eine Anfrage an den Lizenzserver (mit Formulardaten als POST, sonst GET); eine Ablehnung wird
        /// zur LicenseException mit der Meldung des Servers.</summary>
        private static async Task<string> SendAsync(Uri serverUri, string path, string form, CancellationToken cancellationToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(serverUri.AbsoluteUri.TrimEnd('/') + "/" + path);
            // Cancellation aborts the request. The pending call then fails with a WebException
            // that carries no response, which the filter below lets through.
            using (cancellationToken.Register(request.Abort))
            {
                try
                {
                    // Any non-null form, even an empty one, switches the request to POST.
                    if (form != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(form);
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        using (var stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        {
                            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                        }
                    }

                    // An HTTP error status makes GetResponseAsync throw a WebException that
                    // carries the response, handled below.
                    using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        return await reader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    throw Refusal(response, ex);
                }
            }
        }
    }
}
