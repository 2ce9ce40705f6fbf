/*
 * SmartcardException carrying the fixed message "NoSmartCard".
 */
using System;

namespace Telvenor.SmartCardManager.Exceptions
{
    [Serializable]
    public class NoSmartcardException : SmartcardException
    {

        public NoSmartcardException() : base("NoSmartCard")
        {

        }

    }
}
