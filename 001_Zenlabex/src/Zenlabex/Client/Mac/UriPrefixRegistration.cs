/*
 * Reflectively finds the framework's HTTP request creator and registers it for the scheme the
 * server address uses, before license requests are made.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;

namespace Zenlabex.Client.Mac
{
    public static class UriPrefixRegistration
    {
        public static void RegisterUriPrefix(string serverAddress)
        {
            // Searches the assembly that defines WebRequest for the type by its full name.
            var httpCreatorType = Assembly.GetAssembly(typeof(WebRequest)).GetTypes().FirstOrDefault(t => t.FullName == "System.Net.HttpRequestCreator");

            // Reports a missing type even in release builds, but execution continues and nothing
            // is registered.
            Trace.Assert(httpCreatorType != null);
            if (httpCreatorType != null)
            {
                // Creates the creator without running any constructor.
                var creator = (IWebRequestCreate)FormatterServices.GetUninitializedObject(httpCreatorType);
                if (serverAddress.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.InvariantCultureIgnoreCase))
                {
                    WebRequest.RegisterPrefix(Uri.UriSchemeHttp, creator);
                }
                else if (serverAddress.StartsWith(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase))
                {
                    WebRequest.RegisterPrefix(Uri.UriSchemeHttps, creator);
                }
            }
        }
    }
}
