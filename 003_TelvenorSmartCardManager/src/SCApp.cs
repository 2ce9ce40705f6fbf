/*
 * Base for a card application: it keeps the card access given to the constructor for subclasses,
 * which supply Name.
 */
using Telvenor.SmartCardManager.eCard;

namespace Telvenor.SmartCardManager
{
    public abstract class SCApp<T> : ISCApp where T : ICardAccess
    {
        public abstract string Name { get; }

        protected T CardAccess { get; private set; }


        public SCApp(T cardAccess)
        {
            this.CardAccess = cardAccess;
        }
    }
}
