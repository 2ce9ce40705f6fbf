/*
 * Three scopes, user, terminal and system, each carrying a text in a Description attribute.
 */
using System.ComponentModel;

namespace Telvenor.SmartCardManager
{
    public enum SCScope
    {
        [Description("Scope in user space")]
        User,
        [Description("Scope in terminal")]
        Terminal,
        [Description("Scope in system")]
        System
    }
}
