using fenlaNex.Connect.Core;
using fenlaNex.Connect.Core.Export;
using fenlaNex.Connect.Core.Transform;

namespace fenlaNex.Connect.App.DataHandler
{
    public static class TransformDataHandler
    {
        public static void HandleTransformData(ITransformPlugin transformPlugin, IExportPlugin exportPlugin, PluginInvokerBase pluginInvoker, string data)
        {
            exportPlugin?.Export(data);
        }
    }
}
