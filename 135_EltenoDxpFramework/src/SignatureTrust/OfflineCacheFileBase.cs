using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Implements a storage for mods trust offline cache. The storage mechanism is used by
    /// classes working with mods trust offline cache file.
    /// </summary>
    internal abstract class OfflineCacheFileBase
    {
        public abstract string FilePath
        {
            get;
        }

        public abstract T ReadState<T>(Func<System.IO.Stream, T> read);
        /// <summary>
        /// Implementations serialize cache access across processes by the named mutex.
        /// </summary>
        public abstract void DoMutexOperation(InternalIOUtilities.MutexOperationExecuter executor);
        public abstract bool FileExists();
        public abstract void WriteState<T>(T state, Action<T, Stream> write);
    }
}
