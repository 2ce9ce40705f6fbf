using Telvenor.SmartCardManager.PCSC;

namespace Telvenor.SmartCardManager.eCard
{
    /// <summary>
    /// Karten Protokoll
    /// 
    /// ermöglicht den Zugriff auf die Karte
    /// 
    /// </summary>
    public interface ICardAccess
    {
        void ConnectReader();
        void DisconnectReader();
    }

    public interface IESignSupport: ICardAccess
    {
        string ESignPin { get; set; }
         
        TransmitResult ReadESignCertificate();


        TransmitResult GenerateESignSignature(System.IO.Stream data);

    }
}
