using System;

namespace fenlaNex.Connect.Core.Transform
{
    public class TransformDataReadyEventArgs : EventArgs
    {
        public TransformDataReadyEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
