namespace fenlaNex.Connect.Core.Standalone
{
    public interface IStandalonePlugin : IPluginCommon
    {
    }
}
