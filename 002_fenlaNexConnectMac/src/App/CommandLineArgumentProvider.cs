/*
 * Parses the start arguments for a trigger start and for an update start from the raw argument
 * array. Each method starts from neutral out values. It returns false when its marker argument or
 * a required value is missing, so callers can try both in turn.
 */
using System;
using System.Linq;

namespace fenlaNex.Connect.App
{
    /// <summary>
    /// Liest die Startargumente für einen Trigger-Start (-trigger HASH [ARGUMENTE...]) und einen
    /// Update-Start (-update -pid=N -pass=P -target='PFAD').
    /// </summary>
    public static class CommandLineArgumentProvider
    {
        private const string TriggerArgument = "-trigger";
        private const string UpdateArgument = "-update";

        /// <summary>Alles nach dem Hash wird unverändert als Argument weitergegeben.</summary>
        public static bool GetTriggerArgumentsFromCommandLine(string[] commandLineArgs, out string hash, out string[] arguments)
        {
            hash = null;
            arguments = new string[0];

            // Null arguments count as empty, and the first -trigger is used. E.g. [-trigger, abc,
            // x, y] gives hash abc and arguments [x, y].
            var index = Array.IndexOf(commandLineArgs ?? new string[0], TriggerArgument);
            // A -trigger that is last or followed by a blank value is no trigger start.
            if (index < 0 || index + 1 >= commandLineArgs.Length || string.IsNullOrWhiteSpace(commandLineArgs[index + 1]))
            {
                return false;
            }

            hash = commandLineArgs[index + 1];
            arguments = commandLineArgs.Skip(index + 2).ToArray();
            return true;
        }

        /// <summary>
        /// Ein Ziel in einfachen Anführungszeichen darf Leerzeichen enthalten, auch wenn es dadurch auf
        /// mehrere Argumente verteilt ankommt; die Anführungszeichen werden entfernt.
        /// </summary>
        public static bool GetUpdateArgumentsFromCommandLine(string[] commandLineArgs, out int pid, out string password, out string destPath)
        {
            pid = 0;
            password = null;
            destPath = null;

            var args = commandLineArgs ?? new string[0];
            if (!args.Contains(UpdateArgument))
            {
                return false;
            }

            string pidValue = null;
            // Options may come in any order; if one is repeated, the last occurrence wins.
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-pid="))
                {
                    pidValue = args[i].Substring(5);
                }
                else if (args[i].StartsWith("-pass="))
                {
                    password = Unquote(args[i].Substring(6));
                }
                else if (args[i].StartsWith("-target="))
                {
                    var target = args[i].Substring(8);
                    // Rejoins a quoted path split at spaces, e.g. [-target='/a, b/c'] becomes '/a
                    // b/c'. Joining stops at a closing quote or at the last argument. A lone '
                    // does not count as closed.
                    while (target.StartsWith("'") && (target.Length < 2 || !target.EndsWith("'")) && i + 1 < args.Length)
                    {
                        target += " " + args[++i];
                    }

                    destPath = Unquote(target);
                }
            }

            // Fails when pid is not an integer, when -pass= is absent (an empty password is
            // accepted) or when the target is blank.
            return int.TryParse(pidValue, out pid) && password != null && !string.IsNullOrWhiteSpace(destPath);
        }

        private static string Unquote(string value)
        {
            // Strips one matching pair of single or double quotes; "'abc" stays unchanged.
            return value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0] ? value.Substring(1, value.Length - 2) : value;
        }
    }
}
