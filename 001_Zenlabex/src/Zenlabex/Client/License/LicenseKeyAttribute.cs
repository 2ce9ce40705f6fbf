using System;

namespace Zenlabex.Client.License
{
    /// <summary>Names the product and the public key (RSA, XML form) that its licence files are signed for.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LicenseKeyAttribute : Attribute
    {
        public LicenseKeyAttribute(string productName, string publicKeyXml)
        {
            ProductName = productName;
            PublicKeyXml = publicKeyXml;
        }

        public string ProductName { get; }

        public string PublicKeyXml { get; }
    }
}
