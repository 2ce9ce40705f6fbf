using System;
using Telvenor.SmartCardManager.PCSC;
using Telvenor.SmartCardManager.eCard;

namespace Telvenor.SmartCardManager
{
    /// <summary>
    /// Smart Card Manager
    /// 
    /// Stellt den Zugriff auf die Kartenprotokolle und PCSC bereit
    /// </summary>
    public interface ISmartCardManager : IDisposable
    {
        #region Settings
        /// <summary>
        /// Leser Name
        /// </summary>
        /// <value>The name of the reader.</value>
        string ReaderName { get; }
        bool WasConnected { get; }
        bool IsConnected { get; }

        #endregion
        #region SmartCard
       
        /// <summary>
        /// Connect Reader to Chip
        /// </summary>
        void Connect();

        void Disconnect();

        /// <summary>
        /// Gibt die erkannte Karte zurück
        /// (muss vorher Connect aufgerufen werden)
        /// </summary>
        /// <returns>The card.</returns>
        ISCard GetCard();
        #endregion

        #region ICardAccess
        /// <summary>
        /// Führt ein APDU Befehl aus
        /// </summary>
        TransmitResult SendAPDU(byte[] cmd, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        TransmitResult SendAPDU(string cmdHex, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        /// <summary>
        /// Führt ein APDU Befehl aus
        /// und uninterpretierte Ausgabe wird direkt zurück geben.
        /// </summary>
        TransmitResult GetBuffer(byte[] cmd, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        TransmitResult GetBuffer(string cmdHex, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);

        TransmitResult SendAPDU(byte[] command, byte[] data, int le, [System.Runtime.CompilerServices.CallerMemberName] string caller = null);
        #endregion
    }
}
