using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// File and mutex based offline cache.
	///
	/// Should be thread safe between processes as long as client_name and client_version is unique
	/// and client_version is 4 decimal digits.
	///
	/// The design depends on that all writes to the file is finished in a single write
	/// call or that the write to file is interrupted and its result ignored. This may not
	/// be true on all filesystems.
	/// </summary>
	internal sealed class ModsTrustOfflineCacheFile : ModsTrustOfflineCacheFileBase
	{
		private readonly string filePath;
		private readonly string mutexName;

		public ModsTrustOfflineCacheFile(string fileName, string mutexName)
		{
			filePath = GetFilePath(fileName);
			this.mutexName = mutexName;
		}

		/// <summary>
		/// The directory is created on demand, because the settings directory may not exist yet on
		/// first write.
		/// </summary>
		public override void WriteState<T>(T state, Action<T, Stream> write)
		{
			var directory = Path.GetDirectoryName(filePath);
			if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			// FileMode.Create truncates an existing file. Readers are only safe from the
			// half-written file because they hold the same mutex.
			using (var outStream = new FileStream(filePath, FileMode.Create))
			{
				write(state, outStream);
			}
		}

		public override T ReadState<T>(Func<Stream, T> read)
		{
			using (var stream = File.OpenRead(filePath))
			{
				return read(stream);
			}
		}

		/// <summary>
		/// Every process sharing the cache file must use the same mutex name for the exclusion to
		/// hold.
		/// </summary>
		public override void DoMutexOperation(InternalIOUtilities.MutexOperationExecuter executor)
		{
			InternalIOUtilities.DoMutexOperation(mutexName, executor);
		}

		public override bool FileExists()
		{
			return File.Exists(filePath);
		}

		public override string FilePath { get { return filePath; } }

		internal static string GetFilePath(string fileName)
		{
			return Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), fileName);
		}
	}
}
