using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using fenlaNex.Connect.Core;

namespace fenlaNex.Connect.Mac.Plugins
{
    /// <summary>
    /// Findet Plugin-Klassen in den Assemblies eines Verzeichnisses, die dem Suchmuster entsprechen.
    /// </summary>
    public class DirectoryPluginSource : IPluginSource
    {
        private readonly string directory;
        private readonly string searchPattern;

        public DirectoryPluginSource(string directory, string searchPattern)
        {
            this.directory = directory;
            this.searchPattern = searchPattern;
        }

        public IEnumerable<Type> GetPluginTypes()
        {
            if (!Directory.Exists(directory))
            {
                return Enumerable.Empty<Type>();
            }

            return Directory.GetFiles(directory, searchPattern)
                .Select(Assembly.LoadFrom)
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(IPluginCommon).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                .ToList();
        }
    }
}
