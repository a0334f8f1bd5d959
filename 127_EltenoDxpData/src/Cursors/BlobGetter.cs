using System;
using System.IO;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Cursors
{
    /// <summary>
    /// Gives lazy access to one binary value of a data engine column: the bytes stay in the engine
    /// until <see cref="Read{T}"/> hands them to a factory as a stream.
    /// </summary>
    public sealed class BlobGetter
    {
        private readonly CxxReader reader;
        private readonly ulong index;
        private readonly ulong offset;

        internal BlobGetter(CxxReader reader, ulong index, ulong offset)
        {
            this.reader = reader;
            this.index = index;
            this.offset = offset;
        }

        /// <summary>
        /// Builds a value from the binary data. The stream is only valid while the factory runs.
        /// </summary>
        public T Read<T>(Func<Stream, T> factory)
        {
            return this.reader.CreateFromBinaryOffset(this.index, this.offset, factory);
        }
    }
}
