using System.Reflection;

namespace fenlaNex.Connect.App
{
    /// <summary>
    /// Liest Titel und Client-Namen (Firma) aus den Attributen der Anwendungs-Assembly.
    /// </summary>
    public static class AssemblyAttributeProvider
    {
        private static readonly Assembly Assembly = typeof(AssemblyAttributeProvider).Assembly;

        public static string Title => Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;

        public static string ClientName => Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
    }
}
