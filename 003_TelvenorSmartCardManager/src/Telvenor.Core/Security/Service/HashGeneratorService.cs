/*
 * Computes the hash of a stream with the chosen algorithm.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Telvenor.Core.Security.Service
{
    public class HashGeneratorService
    {
        public enum HashAlgorithms { SHA256 };

        /// <summary>
        /// ComputeHash reads the stream from its current position to the end and leaves it there,
        /// so a stream that was already read must be rewound before it is passed in.
        /// </summary>
        public byte[] GenerateHash(HashAlgorithms algorithm, Stream stream)
        {
            switch (algorithm)
            {
                case HashAlgorithms.SHA256:
                    using (SHA256 sha = SHA256.Create())
                    {
                        return sha.ComputeHash(stream);
                    }
                default:
                    // Reached only for a value cast outside the enum, such as (HashAlgorithms)5.
                    throw new ArgumentException("Unbekannter Hash-Algorithmus: " + algorithm, nameof(algorithm));
            }
        }
    }
}
