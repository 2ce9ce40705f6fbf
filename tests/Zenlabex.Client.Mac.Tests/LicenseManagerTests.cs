/*
 * Tests the licence manager without the wizard. The client id must be stable and differ from the
 * hash of empty input. Registering an https prefix must take the scheme. A missing or altered
 * licence file must load as invalid with no components. The LicenseKey attribute on the class
 * carries an RSA public key under the name Test.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Xunit;
using Zenlabex.Client.License;

namespace Zenlabex.Client.Mac.Tests
{
    [LicenseKey("Test", "<RSAKeyValue><Modulus>vZC7PNjrqXm0kJbVpqhWU50FutDLRVAFBsgsfufH+c9Eeod07Y+D7Qx1vO+LK4pKo3rR8QsvOsmF3QVt22Nn2S7qPJBbBWZ9tqbQe2GjsXAp+3lE08pUenHriY7nB4VNKkGVsvFgHyfpkyls7tBHe9Vc/ITqB/4yNvrxKxMC0pE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>")]
    public class LicenseManagerTests
    {
        /// <summary>
        /// RunClassConstructor runs the StandIns static setup, with MACOS_STUBS_DIR and the main
        /// loop, once per domain before any test here.
        /// </summary>
        public LicenseManagerTests() => RuntimeHelpers.RunClassConstructor(typeof(StandIns).TypeHandle);

        /// <summary>
        /// Each instance gets a new GUID as client name and a root in the temp folder, so no two
        /// tests share a licence folder.
        /// </summary>
        private class TempRootLicenseManager : Forms.LicenseManager
        {
            public TempRootLicenseManager() : base(Guid.NewGuid().ToString()) { }

            public override string GetLicenseFilePathRoot() => Path.GetTempPath();
        }

        [Fact]
        public void ClientIdComesFromIoregTheSameEachTime()
        {
            var id = new Forms.LicenseManager("Test").GetClientId();

            Assert.Equal(id, new Forms.LicenseManager("Test").GetClientId());
            // The id must not equal the GUID built from the MD5 of zero bytes.
            Assert.NotEqual(new Guid(MD5.Create().ComputeHash(new byte[0])), id);
        }

        [Fact]
        public void SecureServerAddressRegistersTheHttpsPrefix()
        {
            UriPrefixRegistration.RegisterUriPrefix("https://lizenz.test:8470");

            // a prefix registered already is refused
            var creator = (IWebRequestCreate)FormatterServices.GetUninitializedObject(typeof(WebRequest).Assembly.GetType("System.Net.HttpRequestCreator"));
            // RegisterPrefix returns false for a prefix already taken, which shows the call above
            // registered it.
            Assert.False(WebRequest.RegisterPrefix(Uri.UriSchemeHttps, creator));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<License><Data>PENvbXBvbmVudHM+PENvbXBvbmVudD5BPC9Db21wb25lbnQ+PC9Db21wb25lbnRzPg==</Data><Signature>AAEC</Signature></License>")]
        public void LicenseWithoutFileOrWithTamperedFileIsNotValid(string licenseFile)
        {
            var manager = new TempRootLicenseManager();
            if (licenseFile != null)
            {
                // The file goes where the manager looks: root, then client name, then License.lic.
                var path = Path.Combine(Path.GetTempPath(), manager.ClientName, "License.lic");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, licenseFile);
            }

            var license = manager.LoadLicense();

            Assert.False(license.IsValid);
            Assert.Empty(license.Components);
        }
    }
}
