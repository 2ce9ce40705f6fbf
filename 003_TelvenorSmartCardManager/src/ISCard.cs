/*
 * Contract for a detected card: its card type, its list of applications, and lookup of a single
 * application by name.
 */
using System;
using System.Collections.Generic;

namespace Telvenor.SmartCardManager
{
    public interface ISCard
    {
        /// <summary>
        /// Liste aller Applikationen
        /// </summary>
        List<ISCApp> Apps { get; }

        SCType Type { get; }

        ISCApp GetApp(String appName);
    }
}
