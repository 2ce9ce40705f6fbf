/*
 * Base for a detected card type. It holds the card access passed to the constructor and a list of
 * applications that subclasses add with RegisterApp and that callers look up by name.
 */
using System;
using System.Collections.Generic;
using Telvenor.SmartCardManager.eCard;

namespace Telvenor.SmartCardManager
{
    public abstract class SCard<T> : ISCard where T : AbstractCardAccess
    {
        public abstract SCType Type
        {
            get;
        }

        protected T CardAccess { get; private set; }

        private List<ISCApp> AppList = new List<ISCApp>();

        public SCard(T cardAccess)
        {
            this.CardAccess = cardAccess;
        }

        public List<ISCApp> Apps { get { return AppList; } }

        protected void RegisterApp(ISCApp app)
        {
            AppList.Add(app);
        }

        /// <summary>
        /// Matches the exact, case-sensitive name. A null or empty name, or no match, returns null,
        /// and with duplicate names the first registered app wins.
        /// </summary>
        public ISCApp GetApp(string appName)
        {
            if (!string.IsNullOrEmpty(appName))
            {
                foreach (ISCApp i in AppList)
                {
                    if (appName.Equals(i.Name))
                    {
                        return i;
                    }
                }
            }
            return null;
        }
    }
}
