namespace Elteno.Dxp.Application.Visuals.MapComponents.Util {
    using System;
    using System.IO;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// A read-only, forward-only view of a stream that leaves out a leading UTF-8 byte-order mark
    /// (EF BB BF), so readers that do not expect one (such as DataContractJsonSerializer) can
    /// parse the content. Any other leading bytes are passed through unchanged.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class BomSkippingStream : Stream {
        private static readonly byte[] Utf8Bom = { 0xEF, 0xBB, 0xBF };

        private readonly Stream inner;

        /// <summary>
        /// Bytes read ahead while looking for the mark that are not part of it.
        /// </summary>
        private byte[] pending;

        private int pendingOffset;

        private bool checkedForBom;

        private long position;

        /// <summary>
        /// Wraps <paramref name="inner"/>; disposing this stream disposes it too.
        /// </summary>
        public BomSkippingStream(Stream inner) {
            if (inner == null) {
                throw new ArgumentNullException(nameof(inner));
            }

            this.inner = inner;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position {
            get { return this.position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count) {
            if (!this.checkedForBom) {
                this.checkedForBom = true;
                this.pending = ReadPrefix();
                this.pendingOffset = 0;
            }

            if (count == 0) {
                return 0;
            }

            int read;
            if (this.pending != null && this.pendingOffset < this.pending.Length) {
                read = Math.Min(count, this.pending.Length - this.pendingOffset);
                Buffer.BlockCopy(this.pending, this.pendingOffset, buffer, offset, read);
                this.pendingOffset += read;
            }
            else {
                read = this.inner.Read(buffer, offset, count);
            }

            this.position += read;
            return read;
        }

        /// <summary>
        /// Reads up to the length of the mark; returns the bytes to hand on, which is none when
        /// they were the mark.
        /// </summary>
        private byte[] ReadPrefix() {
            byte[] prefix = new byte[Utf8Bom.Length];
            int filled = 0;
            while (filled < prefix.Length) {
                int n = this.inner.Read(prefix, filled, prefix.Length - filled);
                if (n <= 0) {
                    break;
                }

                filled += n;
            }

            bool isBom = filled == Utf8Bom.Length;
            for (int i = 0; isBom && i < filled; i++) {
                isBom = prefix[i] == Utf8Bom[i];
            }

            if (isBom) {
                return null;
            }

            byte[] result = new byte[filled];
            Buffer.BlockCopy(prefix, 0, result, 0, filled);
            return result;
        }

        public override void Flush() {
        }

        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count) {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                this.inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
