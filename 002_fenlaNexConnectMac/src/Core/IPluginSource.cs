using System;
using System.Collections.Generic;

namespace fenlaNex.Connect.Core
{
    /// <summary>
    /// Liefert die Plugin-Klassen, aus denen der PluginLoader die Plugins erzeugt.
    /// </summary>
    public interface IPluginSource
    {
        IEnumerable<Type> GetPluginTypes();
    }
}
