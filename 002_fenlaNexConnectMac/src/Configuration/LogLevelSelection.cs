using log4net.Core;

namespace fenlaNex.Connect.Mac.Configuration
{
    public class LogLevelSelection : GenericSelection<Level>
    {
        public LogLevelSelection(Level level) : base(level, level.Name)
        {
        }

        public Level Level => Value;
    }
}
