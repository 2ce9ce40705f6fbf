using System;

namespace fenlaNex.Connect.App.Update
{
    public class UpdateException : Exception
    {
        public UpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
