// Stand-in for Android's Android.Runtime namespace, and the Stream extension its bindings add to System.IO.
namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    /// <summary>
    /// A one-way byte pipe (what a Java InputStream/OutputStream pair is over a socket): writes queue bytes,
    /// reads take them, waiting while none are there, and end (0) once the pipe is closed and empty.
    /// </summary>
    public sealed class BytePipe : Stream
    {
        readonly Queue<byte> bytes = new();
        bool closed;

        public int Available { get { lock (bytes) return bytes.Count; } }

        public bool IsClosed { get { lock (bytes) return closed; } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                while (bytes.Count == 0 && !closed) Monitor.Wait(bytes);
                int n = 0;
                while (n < count && bytes.Count > 0) buffer[offset + n++] = bytes.Dequeue();
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                if (closed) throw new IOException("Broken pipe");
                for (int i = 0; i < count; i++) bytes.Enqueue(buffer[offset + i]);
                Monitor.PulseAll(bytes);
            }
        }

        public override void Close()
        {
            lock (bytes) { closed = true; Monitor.PulseAll(bytes); }
            base.Close();
        }

        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

namespace System.IO
{
    public static class AndroidExtensions
    {
        /// <summary>Java's InputStream.available() > 0.</summary>
        public static bool IsDataAvailable(this Stream stream) =>
            stream is Android.Runtime.BytePipe pipe ? pipe.Available > 0 : stream.CanSeek && stream.Position < stream.Length;
    }
}
