using System;
using System.Collections.Generic;

namespace fenlaNex.Connect.Core.Transform
{
    public interface ITransformPlugin : IPluginCommon
    {
        event EventHandler<TransformDataReadyEventArgs> TransformDataReady;

        void Transform(IDictionary<string, string> data, string transformerCommand);
    }
}
