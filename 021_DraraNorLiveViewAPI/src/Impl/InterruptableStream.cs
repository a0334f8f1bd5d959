namespace DraraNor.LiveView.API.Impl
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// A read stream over the server's query stream whose reads end when their timeout passes or
    /// when another thread closes the stream, even if the stream below would go on waiting. A read
    /// that timed out stays pending below, and the next read takes its bytes, so nothing is lost.
    /// </summary>
    internal class InterruptableStream : Stream
    {
        private const int BUFFER_SIZE = 8192;

        private readonly Stream inner;
        private readonly ManualResetEvent closedEvent = new ManualResetEvent(false);
        private readonly byte[] buffer = new byte[BUFFER_SIZE];
        private int bufferPos = 0;
        private int bufferCount = 0;
        private IAsyncResult pendingRead = null;
        private volatile bool closed = false;

        public InterruptableStream(Stream inner)
        {
            this.inner = inner;
            ReadTimeout = Timeout.Infinite;
            WriteTimeout = Timeout.Infinite;
        }

        /// <summary>
        /// Milliseconds a read waits for data before it fails with an IOException.
        /// </summary>
        public override int ReadTimeout { get; set; }

        /// <summary>
        /// Milliseconds a write may take; kept for the stream below, which this stream never writes.
        /// </summary>
        public override int WriteTimeout { get; set; }

        public override bool CanTimeout { get { return true; } }

        public override bool CanRead { get { return !closed; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return false; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] dest, int offset, int count)
        {
            if (closed)
            {
                throw new ObjectDisposedException("InterruptableStream");
            }
            if (count == 0)
            {
                return 0;
            }
            if (bufferCount == 0)
            {
                if (pendingRead == null)
                {
                    pendingRead = inner.BeginRead(buffer, 0, buffer.Length, null, null);
                }
                int signalled = WaitHandle.WaitAny(new WaitHandle[] { pendingRead.AsyncWaitHandle, closedEvent }, ReadTimeout);
                if (signalled == WaitHandle.WaitTimeout)
                {
                    throw new IOException("Read timed out after " + ReadTimeout + " ms");
                }
                if (signalled == 1 || closed)
                {
                    throw new ObjectDisposedException("InterruptableStream");
                }
                IAsyncResult done = pendingRead;
                pendingRead = null;
                bufferCount = inner.EndRead(done);
                bufferPos = 0;
                if (bufferCount == 0)
                {
                    // end of the stream below
                    return 0;
                }
            }
            int n = Math.Min(count, bufferCount);
            Buffer.BlockCopy(buffer, bufferPos, dest, offset, n);
            bufferPos += n;
            bufferCount -= n;
            return n;
        }

        public override void Close()
        {
            if (!closed)
            {
                closed = true;
                closedEvent.Set();
                inner.Close();
            }
            base.Close();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] src, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
