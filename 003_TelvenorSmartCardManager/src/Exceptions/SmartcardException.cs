/*
 * Base exception of the smart card layer; the message carries the card's status text or the
 * PC/SC error.
 */
using System;

namespace Telvenor.SmartCardManager.Exceptions
{
    [Serializable]
    public class SmartcardException : Exception
    {

        public SmartcardException(string message) : base(message)
        {

        }

    }
}
