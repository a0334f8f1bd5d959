/*
 * Abstract file contract used by ModsTrustOfflineCache: a path, an existence check, reads and
 * writes through caller-supplied stream callbacks, and running an action under a mutex.
 */
using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal abstract class ModsTrustOfflineCacheFileBase
	{
		public abstract string FilePath { get; }

		public abstract T ReadState<T>(Func<Stream, T> read);

		public abstract void DoMutexOperation(InternalIOUtilities.MutexOperationExecuter executor);

		public abstract bool FileExists();

		public abstract void WriteState<T>(T state, Action<T, Stream> write);
	}
}
