namespace fenlaNex.Connect.Mac.Update
{
    /// <summary>
    /// Ersetzt eine installierte Anwendung durch eine andere.
    /// </summary>
    public class AppReplacer
    {
        public bool ReplaceApp(string destPath, string sourcePath, string password = null)
        {
            return AppCopier.CopyApp(sourcePath, destPath);
        }
    }
}
