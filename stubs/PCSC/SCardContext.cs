// Stand-in for pcsc-sharp (PCSC): the resource manager context over pcsc-lite.
using System;
using System.Collections.Generic;
using System.Text;

namespace PCSC
{
    public interface ISCardContext : IDisposable
    {
        IntPtr Handle { get; }
        void Establish(SCardScope scope);
        string[] GetReaders();
    }

    public class SCardContext : ISCardContext
    {
        public IntPtr Handle { get; private set; }

        public void Establish(SCardScope scope)
        {
            SCardError sc = Native.Error(Native.SCardEstablishContext((IntPtr)(int)scope, IntPtr.Zero, IntPtr.Zero, out IntPtr handle));
            if (sc != SCardError.Success) throw new PCSCException(sc);
            Handle = handle;
        }

        /// <summary>
        /// Names of the attached readers; none gives an empty array.
        /// </summary>
        public string[] GetReaders()
        {
            // first the length of the list, then the list
            IntPtr len = IntPtr.Zero;
            byte[] buffer = null;
            SCardError sc = Native.Error(Native.SCardListReaders(Handle, null, null, ref len));
            if (sc == SCardError.Success)
            {
                buffer = new byte[(long)len];
                sc = Native.Error(Native.SCardListReaders(Handle, null, buffer, ref len));
            }
            if (sc == SCardError.NoReadersAvailable) return new string[0];
            if (sc != SCardError.Success) throw new PCSCException(sc);

            // A multi-string: names ending in \0, the list ending in an empty name.
            var names = new List<string>();
            foreach (string name in Encoding.UTF8.GetString(buffer, 0, (int)(long)len).Split('\0'))
            {
                if (name.Length > 0) names.Add(name);
            }
            return names.ToArray();
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Native.SCardReleaseContext(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }
}
