using System;
using System.Collections.Generic;

namespace fenlaNex.Connect.Core.Import
{
    public class ImportDataReadyEventArgs : EventArgs
    {
        public ImportDataReadyEventArgs(IDictionary<string, string> data, string transformerCommand)
        {
            Data = data;
            TransformerCommand = transformerCommand;
        }

        public IDictionary<string, string> Data { get; }

        public string TransformerCommand { get; }
    }
}
