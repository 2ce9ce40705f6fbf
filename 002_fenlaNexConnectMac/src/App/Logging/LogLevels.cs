using System;
using System.Collections.Generic;
using log4net.Core;

namespace fenlaNex.Connect.App.Logging
{
    /// <summary>
    /// Die wählbaren Log-Level, nach ihrem Namen, wie er in der Konfiguration gespeichert wird.
    /// </summary>
    public static class LogLevels
    {
        public static IReadOnlyDictionary<string, Level> Levels { get; } = new Dictionary<string, Level>(StringComparer.OrdinalIgnoreCase)
        {
            { Level.Off.Name, Level.Off },
            { Level.Fatal.Name, Level.Fatal },
            { Level.Error.Name, Level.Error },
            { Level.Warn.Name, Level.Warn },
            { Level.Info.Name, Level.Info },
            { Level.Debug.Name, Level.Debug },
            { Level.All.Name, Level.All }
        };
    }
}
