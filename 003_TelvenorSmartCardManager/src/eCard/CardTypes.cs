/*
 * Detects the inserted card by sending each known application SELECT command in turn. The first
 * one the card accepts decides the ISCard type, which is created with the reader as its only
 * constructor argument. Returns null when no select succeeds.
 */
using System;
using System.Collections.Generic;
using Telvenor.SmartCardManager.eCard.eHealth.eGK;
using Telvenor.SmartCardManager.eCard.eHealth.eHBA;

namespace Telvenor.SmartCardManager.eCard
{
    public static class CardTypes
    {
        /// <summary>
        /// The keys are complete SELECT commands in hex, so each card type is identified by its
        /// application.
        /// </summary>
        private static Dictionary<string, Type> types = new Dictionary<string, Type>()
        {
            {Telvenor.SmartCardManager.eCard.eHealth.eGK.CardAccess.CMD_SELECT_APP_EGK, typeof(SCardEGK) },
            {Telvenor.SmartCardManager.eCard.eHealth.eHBA.CardAccess.CMD_SELECT_APP_HPA, typeof(SCardEHBA) }
        };



        public static ISCard Find(ISmartCardManager reader)
        {
            Type type = null;
            foreach (String key in types.Keys)
            {
                Telvenor.SmartCardManager.PCSC.TransmitResult result = reader.SendAPDU(key, "Find");
                if (result.State == Telvenor.SmartCardManager.PCSC.TrasmitResultState.OK)
                {
                    type = types[key];
                    break;
                }
            }

            if (type != null)
            {
                // The registered type needs a public constructor that accepts the
                // ISmartCardManager.
                return (ISCard)Activator.CreateInstance(type, new Object[] { reader });
            }

            return null;
        }
    }
}
