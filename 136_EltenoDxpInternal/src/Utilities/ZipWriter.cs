using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Writes a zip archive entry by entry. Each entry is buffered while it is written and goes
	/// into the archive when its stream is closed, so several entry streams may be open at once.
	/// Deferred operations (see <see cref="AddDeferredOperation"/>) run on the file once it is finished.
	/// </summary>
	public sealed class ZipWriter : IDisposable
	{
		private readonly Stream stream;
		private readonly bool leaveOpen;
		private readonly object lockObject = new object();
		private readonly List<KeyValuePair<string, IZipDeferredOperation>> deferredOperations = new List<KeyValuePair<string, IZipDeferredOperation>>();
		private ZipArchive archive;
		private readonly CompressionLevel compressionLevel = CompressionLevel.Optimal;

		/// <summary>
		/// Creates a zip file at the given path (replacing any file there); the file is closed with the writer.
		/// </summary>
		/// <param name="fileName">The path of the zip file.</param>
		public ZipWriter(string fileName)
			: this(File.Create(fileName), false)
		{
		}

		/// <summary>
		/// Writes a zip archive to the given stream; the stream is closed with the writer.
		/// </summary>
		/// <param name="stream">A writable stream.</param>
		public ZipWriter(Stream stream)
			: this(stream, false)
		{
		}

		/// <summary>
		/// Writes a zip archive to the given stream.
		/// </summary>
		/// <param name="stream">A writable stream.</param>
		/// <param name="leaveOpen">Whether the stream stays open when the writer is closed.</param>
		public ZipWriter(Stream stream, bool leaveOpen)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			this.stream = stream;
			this.leaveOpen = leaveOpen;
			archive = new ZipArchive(stream, ZipArchiveMode.Create, true);
		}

		/// <summary>
		/// Writes a zip archive to the given stream, compressing every entry at the given level;
		/// the stream is closed with the writer.
		/// </summary>
		/// <param name="stream">A writable stream.</param>
		/// <param name="compressionLevel">The compression level of the entries.</param>
		public ZipWriter(Stream stream, CompressionLevel compressionLevel)
			: this(stream, false)
		{
			this.compressionLevel = compressionLevel;
		}

		/// <summary>
		/// Opens a new entry for writing. The entry is added to the archive when the returned stream is closed.
		/// </summary>
		/// <param name="entryName">The entry name, with '/' between folders.</param>
		/// <returns>The stream to write the entry content to.</returns>
		public Stream Stream4Entry(string entryName)
		{
			Robustness.ValidateArgumentNotNull("entryName", entryName);
			if (archive == null)
			{
				throw new ObjectDisposedException("ZipWriter");
			}

			return new ZipEntryStream(this, entryName.Replace('\\', '/'));
		}

		/// <summary>
		/// Registers work to be done on the zip file once the archive is finished, under a key by
		/// which it can be found again; operations run in the order they were added.
		/// </summary>
		/// <param name="key">The key of the operation.</param>
		/// <param name="operation">The operation.</param>
		public void AddDeferredOperation(string key, IZipDeferredOperation operation)
		{
			lock (lockObject)
			{
				IZipDeferredOperation existing;
				if (TryGetDeferredOperation(key, out existing))
				{
					throw new ArgumentException("A deferred operation is already registered under '" + key + "'.", "key");
				}

				deferredOperations.Add(new KeyValuePair<string, IZipDeferredOperation>(key, operation));
			}
		}

		/// <summary>
		/// Gets the deferred operation registered under a key.
		/// </summary>
		/// <param name="key">The key of the operation.</param>
		/// <param name="operation">The operation, or null.</param>
		/// <returns>True when an operation is registered under the key.</returns>
		public bool TryGetDeferredOperation(string key, out IZipDeferredOperation operation)
		{
			lock (lockObject)
			{
				foreach (var pair in deferredOperations)
				{
					if (string.Equals(pair.Key, key, StringComparison.Ordinal))
					{
						operation = pair.Value;
						return true;
					}
				}
			}

			operation = null;
			return false;
		}

		/// <summary>
		/// Finishes the archive, and closes the stream unless it is to stay open. Then the deferred
		/// operations run on the zip file, which requires the archive to be written to a file.
		/// </summary>
		public void Close()
		{
			lock (lockObject)
			{
				if (archive == null)
				{
					return;
				}

				archive.Dispose();
				archive = null;
			}

			FileStream fileStream = stream as FileStream;
			string fileName = fileStream != null ? fileStream.Name : null;
			if (leaveOpen)
			{
				stream.Flush();
			}
			else
			{
				stream.Close();
			}

			if (deferredOperations.Count > 0)
			{
				if (fileName == null)
				{
					throw new InvalidOperationException("Deferred zip operations need the archive to be written to a file.");
				}

				foreach (var pair in deferredOperations)
				{
					pair.Value.PerformOperation(fileName);
				}
			}
		}

		/// <summary>
		/// Closes the writer.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		private void AddEntry(string entryName, Stream content)
		{
			lock (lockObject)
			{
				if (archive == null)
				{
					throw new ObjectDisposedException("ZipWriter", "The entry '" + entryName + "' was closed after the archive.");
				}

				ZipArchiveEntry entry = archive.CreateEntry(entryName, compressionLevel);
				using (Stream entryStream = entry.Open())
				{
					content.Position = 0;
					content.CopyTo(entryStream);
				}
			}
		}

		/// <summary>
		/// The stream of one entry being written; it knows the writer it belongs to.
		/// </summary>
		public sealed class ZipEntryStream : Stream
		{
			private readonly string entryName;
			private HybridStream buffer = new HybridStream("zip");

			internal ZipEntryStream(ZipWriter zipWriter, string entryName)
			{
				ZipWriter = zipWriter;
				this.entryName = entryName;
			}

			/// <summary>
			/// Gets the writer of the archive that the entry goes into.
			/// </summary>
			public ZipWriter ZipWriter { get; private set; }

			public override bool CanRead { get { return false; } }

			public override bool CanSeek { get { return false; } }

			public override bool CanWrite { get { return buffer != null; } }

			public override long Length { get { return Buffer.Length; } }

			public override long Position
			{
				get { return Buffer.Length; }
				set { throw new NotSupportedException(); }
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				Buffer.Write(buffer, offset, count);
			}

			public override void Flush()
			{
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

			protected override void Dispose(bool disposing)
			{
				if (disposing && buffer != null)
				{
					try
					{
						ZipWriter.AddEntry(entryName, buffer);
					}
					finally
					{
						buffer.Dispose();
						buffer = null;
					}
				}

				base.Dispose(disposing);
			}

			private Stream Buffer
			{
				get
				{
					if (buffer == null)
					{
						throw new ObjectDisposedException(entryName);
					}

					return buffer;
				}
			}
		}
	}
}
