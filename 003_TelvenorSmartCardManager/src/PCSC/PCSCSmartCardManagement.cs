/*
 * ISmartCardManagement over PC/SC: holds one context of the PC/SC service, lists its readers and
 * hands out a PCSCSmartCardManager per reader. Dispose releases the context.
 */
using System;
using System.Collections.Generic;
using PCSC;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.PCSC
{
    public class PCSCSmartCardManagement : ISmartCardManagement
    {
        private readonly ISCardContext context;

        public PCSCSmartCardManagement(SCScope scope = SCScope.User)
        {
            context = new SCardContext();
            context.Establish((SCardScope)scope);
        }

        public List<String> ReaderNames
        {
            get
            {
                return new List<String>(context.GetReaders());
            }
        }

        public List<ISmartCardManager> Readers
        {
            get
            {
                List<ISmartCardManager> readers = new List<ISmartCardManager>();
                foreach (String name in ReaderNames)
                {
                    readers.Add(new PCSCSmartCardManager(context, name));
                }
                return readers;
            }
        }

        /// <summary>
        /// Liefert null, wenn es keinen Leser dieses Namens gibt.
        /// </summary>
        public ISmartCardManager GetReader(String name)
        {
            List<String> names = ReaderNames;
            if (SCUtils.NoReaderFound(names) || !names.Contains(name))
            {
                return null;
            }
            return new PCSCSmartCardManager(context, name);
        }

        public void Dispose()
        {
            context.Dispose();
        }
    }
}
