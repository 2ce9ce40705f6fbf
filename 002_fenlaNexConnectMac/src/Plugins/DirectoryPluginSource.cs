/*
 * Resolves the configured directory against the application's base directory and returns an empty
 * sequence if it does not exist. Otherwise it loads every matching file as an assembly, scans all
 * of their types and keeps the concrete classes that implement IPluginCommon.
 */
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

        /// <summary>Ein relatives Verzeichnis gilt vom Verzeichnis der Anwendung aus.</summary>
        public IEnumerable<Type> GetPluginTypes()
        {
            // Path.Combine returns the second part unchanged when it is absolute, so an absolute
            // directory ignores the base directory.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);
            if (!Directory.Exists(path))
            {
                return Enumerable.Empty<Type>();
            }

            // ToList runs the whole chain now, so every matching file is loaded during this call,
            // and a file that fails to load throws here rather than later during enumeration.
            return Directory.GetFiles(path, searchPattern)
                .Select(Assembly.LoadFrom)
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(IPluginCommon).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                .ToList();
        }
    }
}
