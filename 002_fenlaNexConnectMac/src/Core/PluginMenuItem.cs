using System;
using System.Collections.Generic;

namespace fenlaNex.Connect.Core
{
    public class PluginMenuItem
    {
        public string Title { get; set; }

        /// <summary>Wird beim Klick ausgeführt; ohne Action ist der Eintrag nur ein Titel oder ein Untermenü.</summary>
        public Action Action { get; set; }

        /// <summary>Liefert false, wenn der Eintrag samt Untereinträgen ausgeblendet werden soll.</summary>
        public Func<bool> BeforeShow { get; set; }

        public List<PluginMenuItem> SubItems { get; set; } = new List<PluginMenuItem>();
    }
}
