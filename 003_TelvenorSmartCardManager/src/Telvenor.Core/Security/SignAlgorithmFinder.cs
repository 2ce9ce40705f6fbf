/*
 * Finds the algorithm of a signature by checking it with each algorithm a card can produce over
 * the SHA-256 hash that the QES sends (HashGeneratorService) against the public key of the
 * certificate. The name is the one BouncyCastle's SignerUtilities
 * knows; none fitting gives an empty string.
 */
using System;
using System.Diagnostics;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Telvenor.Core.Security
{
    public static class SignAlgorithmFinder
    {
        private static readonly string[] Algorithms = new string[] { "SHA-256withRSA", "SHA-256withRSAandMGF1" };

        public static string FindAlgorithm(byte[] data, byte[] signature, byte[] certificate)
        {
            if (data == null || signature == null || certificate == null)
            {
                return "";
            }
            X509Certificate cert = new X509CertificateParser().ReadCertificate(certificate);
            if (cert == null)
            {
                return "";
            }
            foreach (string algorithm in Algorithms)
            {
                try
                {
                    var signer = SignerUtilities.GetSigner(algorithm);
                    signer.Init(false, cert.GetPublicKey());
                    signer.BlockUpdate(data, 0, data.Length);
                    if (signer.VerifySignature(signature))
                    {
                        return algorithm;
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("FindAlgorithm " + algorithm + ": " + e.Message);
                }
            }
            return "";
        }
    }
}
