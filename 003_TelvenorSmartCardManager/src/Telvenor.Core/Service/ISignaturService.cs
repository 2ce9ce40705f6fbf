using System.IO;

namespace Telvenor.Core.Service
{
    /// <summary>
    /// Signaturdienst: signiert Daten und prüft Signaturen
    /// </summary>
    public interface ISignaturService
    {
        /// <summary>
        /// Name des Signaturalgorithmus, wie ihn BouncyCastle kennt
        /// </summary>
        string AlgorithmName { get; }

        byte[] GenerateSignature(Stream data);

        bool VerifySignature(byte[] signature, Stream data);
    }
}
