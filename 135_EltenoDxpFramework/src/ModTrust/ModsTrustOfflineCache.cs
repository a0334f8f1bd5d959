using System;
using System.IO;
using System.Text;
using System.Xml;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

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
	internal abstract class ModsTrustOfflineCache<T> where T : class
	{
		private readonly ModsTrustOfflineCacheFileBase cacheFile;

		protected abstract T ReadStateCore(XmlDocument xmlDocument);

		protected abstract void WriteStateCore(T state, XmlWriter xmlWriter);

		protected abstract T CreateEmpty();

		protected abstract ILog GetLog();

		protected ModsTrustOfflineCache(ModsTrustOfflineCacheFileBase cacheFile)
		{
			this.cacheFile = cacheFile;
		}

		private T ReadState(Stream stream)
		{
			var xmlDocument = SafeXmlHelper.LoadXmlDocument(stream);
			return ReadStateCore(xmlDocument);
		}

		private void WriteState(T state, Stream stream)
		{
			var xmlWriterSettings = new XmlWriterSettings() { Encoding = Encoding.UTF8, Indent = true };

			using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
			{
				xmlWriter.WriteStartDocument();
				WriteStateCore(state, xmlWriter);
				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
			}
		}

		/// <summary>
		/// A missing file and an unreadable file are both treated as an empty cache; only the
		/// unreadable case is logged.
		/// </summary>
		private T ReadFromFile()
		{
			if (!cacheFile.FileExists())
			{
				return CreateEmpty();
			}
			try
			{
				return cacheFile.ReadState(ReadState);
			}
			catch (Exception ex)
			{
				GetLog().Error("Failed to read trust offline cache '" + cacheFile.FilePath + "'.", ex);
			}
			return CreateEmpty();
		}

		/// <summary>
		/// Write failures are logged and swallowed, so callers cannot tell whether an update was
		/// persisted.
		/// </summary>
		private void WriteToFile(T state)
		{
			try
			{
				cacheFile.WriteState(state, WriteState);
			}
			catch (Exception ex)
			{
				GetLog().Error("Failed to write trust offline cache '" + cacheFile.FilePath + "'.", ex);
			}
		}

		/// <summary>
		/// The read-modify-write runs inside one mutex section, so concurrent processes cannot lose
		/// each other's updates. Read failures start from an empty state, which the write then
		/// persists over the unreadable file.
		/// </summary>
		protected void Update(Action<T> action)
		{
			cacheFile.DoMutexOperation(() =>
			{
				var state = ReadFromFile();
				action(state);
				WriteToFile(state);
			});
		}

		/// <summary>
		/// Never returns null in practice, because ReadFromFile falls back to CreateEmpty when the
		/// file is missing or unreadable.
		/// </summary>
		protected T GetState()
		{
			T state = default(T);
			cacheFile.DoMutexOperation(() => { state = ReadFromFile(); });
			return state;
		}
	}
}
