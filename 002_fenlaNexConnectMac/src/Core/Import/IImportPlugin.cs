using System;

namespace fenlaNex.Connect.Core.Import
{
    public interface IImportPlugin : IPluginCommon
    {
        event EventHandler<ImportDataReadyEventArgs> ImportDataReady;
    }
}
