// Stand-in for the licence server: listens on 127.0.0.1 and refuses every request (403, short German message).
// Port: first argument, else 8470.
using System;
using System.Net;
using System.Text;

namespace LicenseServer
{
    /// <summary>
    /// Handles requests one by one in an endless loop, sending the same UTF-8 body with its byte
    /// length before closing each response.
    /// </summary>
    public static class Program
    {
        private const string Refusal = "Der Lizenzserver lehnt die Anfrage ab: keine Lizenz verfügbar.";

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : "8470";
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Lizenzserver (Stand-in) auf http://127.0.0.1:{port}/ - lehnt jede Anfrage ab.");

            while (true)
            {
                var context = listener.GetContext();
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> 403");
                var body = Encoding.UTF8.GetBytes(Refusal);
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
