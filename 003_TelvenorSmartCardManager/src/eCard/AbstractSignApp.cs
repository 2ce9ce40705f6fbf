/*
 * Base for signing applications. Subclasses supply Certificate and GenerateSignature, and this
 * class checks signatures with BouncyCastle. The algorithm name is not configured. On first use of
 * AlgorithmName a fixed test text is signed on the card, and SignAlgorithmFinder picks the
 * algorithm from that text, the signature and the certificate. The name is then cached, so later
 * verifications need no extra card signature.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Telvenor.Core.Security;
using Telvenor.Core.Service;

namespace Telvenor.SmartCardManager.eCard
{
    public abstract class AbstractSignApp<T> : SCApp<T>, SApp.ISSignApp, ISignaturService where T : ICardAccess
    {

        public abstract Byte[] Certificate { get; }

        private string _AlgorithmName;

        public AbstractSignApp(T cardAccess) : base(cardAccess)
        {

        }

        public string AlgorithmName {
            get {
                // The first read issues a real card signature and a certificate read, so it needs
                // the same card state as a normal signature. If the finder returns an empty name,
                // nothing is cached and the next read tries again.
                if (string.IsNullOrEmpty(_AlgorithmName))
                {
                    FindAlgorithmByTestSignature();
                }
                return _AlgorithmName;
            }
            
        }
        

        public bool VerifySignature(Byte[] signature, Stream data)
        {


            bool verified = false;
            // The normalized name, such as "SHA256WITHRSA", selects the BouncyCastle signer.
            var signer = SignerUtilities.GetSigner(AlgorithmName);

            if (signer != null)
            {

                try
                {
                    /*
                    BouncyCastle does supply DotNetUtilities which provides the method FromX509Certificate. 
                    It expects a System.Security.Cryptography.X509Certificates::X509Certificate, which exposes 
            		:  GetPublicKey : returns a RSACryptoServiceProvider. Thus you can simplify the process in two steps.
                    */

                    var certificate = this.Certificate;
                    // The certificate is read from the card on every call and converted to a
                    // BouncyCastle certificate only to take its public key.
                    var bcCertificate = DotNetUtilities.FromX509Certificate(new System.Security.Cryptography.X509Certificates.X509Certificate(certificate));
                    AsymmetricKeyParameter publicKey = bcCertificate.GetPublicKey();
                    byte[] byteSource = null;
                    if (data is MemoryStream)
                    {
                        // MemoryStream.ToArray returns the whole contents whatever the position,
                        // while other streams are copied from their current position on.
                        byteSource = ((MemoryStream)data).ToArray();
                    }
                    else
                    {
                        using (MemoryStream msTemp = new MemoryStream())
                        {
                            data.CopyTo(msTemp);
                            // ToArray still works after the stream is closed.
                            msTemp.Close();
                            byteSource = msTemp.ToArray();
                        }
                    }

                    signer.Reset();
                    signer.Init(false, publicKey);
                    signer.BlockUpdate(byteSource, 0, byteSource.Length);
                    verified = signer.VerifySignature(signature);
                }
                catch (Exception e)
                {
                    // Any failure while parsing the certificate, reading the data or verifying is
                    // only logged, and the method returns false.
                    Debug.WriteLine("Error VerifySignature: " + e.Message);
                }

            }

            Debug.WriteLine("VerifySignature with " + AlgorithmName + " " + verified);
            
            return verified;
        }

        private void FindAlgorithmByTestSignature()
        {
            Debug.WriteLine("FindAlgorithmByTestSignature - START");
            String testText = "Das ist ein Beispieltext der anstelle eines PDFs signiert wird ...";
            byte[] testData = System.Text.Encoding.UTF8.GetBytes(testText);
            // The certificate is read before the test signature and passed to the finder with it.
            byte[] signCertCMS = this.Certificate;
            byte[] testSignature;

            using (MemoryStream msTemp = new MemoryStream(testData))
            {

                testSignature = GenerateSignature(msTemp);
                msTemp.Close();
            }

            _AlgorithmName = SignAlgorithmFinder.FindAlgorithm(testData, testSignature, signCertCMS);
            if (!string.IsNullOrWhiteSpace(_AlgorithmName)) {
                // Hyphens are removed and the name is upper-cased, so "SHA-256withRSA" becomes
                // "SHA256WITHRSA".
                _AlgorithmName = _AlgorithmName.Replace("-", "");
                _AlgorithmName = _AlgorithmName.ToUpper();
            }
            
            Debug.WriteLine("FindAlgorithmByTestSignature - ENDE: " + _AlgorithmName);
            
        }


        public abstract byte[] GenerateSignature(Stream data) ;
    }
}
