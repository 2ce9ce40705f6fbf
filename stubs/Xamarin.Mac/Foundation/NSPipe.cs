// Stand-in for macOS (Xamarin.Mac): lets the code run without drawing; not Apple's implementation.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Foundation
{
    /// <summary>An in-process pipe: what one side writes, the other reads until the writing side is closed.</summary>
    public partial class NSPipe : NSObject
    {
        private readonly Queue<byte[]> chunks = new Queue<byte[]>();
        private bool writeClosed;

        public NSPipe()
        {
            ReadHandle = new NSFileHandle(this);
        }

        public NSFileHandle ReadHandle { get; }

        internal void Write(byte[] buffer, int count)
        {
            var chunk = new byte[count];
            System.Array.Copy(buffer, chunk, count);
            lock (chunks)
            {
                chunks.Enqueue(chunk);
                Monitor.PulseAll(chunks);
            }
        }

        internal void CloseWrite()
        {
            lock (chunks)
            {
                writeClosed = true;
                Monitor.PulseAll(chunks);
            }
        }

        /// <summary>Next chunk written to the pipe; null at its end.</summary>
        internal byte[] Read()
        {
            lock (chunks)
            {
                while (chunks.Count == 0 && !writeClosed)
                {
                    Monitor.Wait(chunks);
                }

                return chunks.Count > 0 ? chunks.Dequeue() : null;
            }
        }

        internal void CopyFrom(Stream stream)
        {
            var buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                Write(buffer, read);
            }

            CloseWrite();
        }

        internal void CopyTo(Stream stream)
        {
            byte[] chunk;
            while ((chunk = Read()) != null)
            {
                stream.Write(chunk, 0, chunk.Length);
            }

            stream.Close();
        }
    }
}
