using System.Collections.Generic;
using fenlaNex.Connect.App.InsuranceData;
using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Transform;

namespace fenlaNex.Connect.App.DataHandler
{
    public static class ImportDataHandler
    {
        public static void HandleImportData(IDictionary<string, string> data, ExtendInsuranceDataFormRequester requester, ITransformPlugin transformPlugin, PluginInvokerBase pluginInvoker, string transformerCommand)
        {
            transformPlugin?.Transform(data, transformerCommand);
        }
    }
}
