using System;

namespace fenlaNex.Connect.Core
{
    /// <summary>
    /// Fähigkeiten eines Plugins; die Anwendung fragt nur die Bits ab, die ein Plugin setzt.
    /// </summary>
    [Flags]
    public enum PluginCapabilities
    {
        Configuration = 1,
        MenuItems = 2,
        HasSettings = 4
    }
}
