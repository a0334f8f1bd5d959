using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.HttpClient
{
    /// <summary>
    /// The request stream handed out by a native web request. The body is written into an inner
    /// <see cref="HybridStream"/>; closing this stream ends writing but keeps the inner stream, so
    /// the request can send the body afterwards.
    /// </summary>
    internal sealed class WebRequestStream : Stream
    {
        private readonly HybridStream innerStream;
        private bool closed;

        public WebRequestStream(HybridStream innerStream)
        {
            this.innerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
        }

        /// <summary>
        /// Gets the stream that holds the written body.
        /// </summary>
        public HybridStream InnerStream
        {
            get { return this.innerStream; }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return !this.closed; }
        }

        public override long Length
        {
            get { return this.innerStream.Length; }
        }

        public override long Position
        {
            get { return this.innerStream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            this.innerStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (this.closed)
            {
                throw new ObjectDisposedException(nameof(WebRequestStream));
            }
            this.innerStream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // Only writing ends; the inner stream stays open for sending.
            this.closed = true;
            base.Dispose(disposing);
        }
    }
}
