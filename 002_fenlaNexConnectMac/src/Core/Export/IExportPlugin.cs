namespace fenlaNex.Connect.Core.Export
{
    public interface IExportPlugin : IPluginCommon
    {
        void Export(string data);
    }
}
