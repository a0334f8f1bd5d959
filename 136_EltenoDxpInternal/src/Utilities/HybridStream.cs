using System;
using System.Diagnostics;
using System.IO;

using log4net;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A Stream that starts out as a non-persisted stream, and later becomes a persisted stream.
	/// 
	/// The classes that inherits this class need to consider thread safety in their implementation.
	/// </summary>
	internal class HybridStream : Stream
	{
		/// <summary>
		/// Memory part is logical offsets [0, firstStream.Length) and the file part follows it, so
		/// file offset = logical position - firstStream.Length.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(HybridStream));
        private static readonly bool FinalizerLoggingEnabled = Elteno.Dxp.Internal.Properties.Settings.Default.FinalizerLoggingEnabled;

        private readonly string callstack;
		private readonly string prefix;
		
		private ChunkedMemoryStream firstStream;
		private FileStream secondStream;

		private long position;
		private string tempFilePath;

		private readonly long maxTransitionLength;
		private bool open;

		private DisposeTracker disposeTracker;

		#region Construction and destruction methods

		/// <summary>
		/// Creates a new <see cref="HybridStream"/> instance.
		/// </summary>
		public HybridStream()
			: this("hs2")
		{
		}

		/// <summary>
		/// Creates a new <see cref="HybridStream"/> instance with the given temp file prefix.
		/// </summary>
		/// <param name="prefix">The prefix for the temp file.</param>
		public HybridStream(string prefix)
			: this(2560 * ChunkedMemoryStream.DefaultBlockSize, prefix)
		{
		}

		/// <summary>
		/// Creates a new <see cref="HybridStream"/> instance.
		/// </summary>
		/// <param name="maxTransitionLength">The maximum length before the stream becomes a persisted stream.</param>
		public HybridStream(long maxTransitionLength)
			: this(maxTransitionLength, "hs3")
		{
		}

		/// <summary>
		/// Creates a new <see cref="HybridStream"/> instance.
		/// </summary>
		/// <param name="maxTransitionLength">The maximum length before the stream becomes a persisted stream.</param>
		/// <param name="prefix">The prefix for the temp file.</param>
		public HybridStream(long maxTransitionLength, string prefix)
		{
			this.open = true;
			if (string.IsNullOrEmpty(prefix))
			{
				prefix = "hst";
			}
			this.prefix = prefix;
            if (FinalizerLoggingEnabled)
            {
                // Captured only when enabled, since building a stack trace per instance is costly.
                // It shows in the finalizer log where an undisposed stream was created.
                this.callstack = Environment.StackTrace;
            }
			// Zero is allowed and means no memory part: firstStream stays null and every byte goes
			// straight to the file.
			Robustness.ValidateArgumentRange("maxTransitionLength", 0.0, long.MaxValue, maxTransitionLength);
			this.maxTransitionLength = maxTransitionLength;
			// With a zero limit firstStream stays null, so all later paths take their file-only
			// branch.
			if (maxTransitionLength > 0)
			{
				this.firstStream = new ChunkedMemoryStream();
			}
			this.disposeTracker = DisposeTrackerLog<HybridStream>.CreateDisposeTracker(DisposeTrackerLogOverhead.Normal);
		}

		/// <summary>
		/// Finalizer
		/// </summary>
		~HybridStream()
		{
            if (FinalizerLoggingEnabled)
            {
                Log.InfoFormat("Finalize {0}. {1}", this.GetType().Name, this.callstack);
            }
            else if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Finalize {0}.", this.GetType().Name);
            }
            
            // Dispose(true) is called from the finalizer as well, so the temp file is deleted even
            // when the owner forgot to dispose.
            this.Dispose(true);
		}

		#endregion

		#region Public methods and properties

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
		/// </summary>
		/// <returns>true if the stream supports reading; otherwise, false.</returns>
		public override bool CanRead
		{ 
			get
			{
				return this.open;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
		/// </summary>
		/// <returns>true if the stream supports seeking; otherwise, false.</returns>
		public override bool CanSeek
		{ 
			get
			{
				return this.open;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
		/// </summary>
		/// <returns>true if the stream supports writing; otherwise, false.</returns>
		public override bool CanWrite
		{ 
			get
			{
				return this.open;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets the length in bytes of the stream.
		/// </summary>
		/// <returns>A long value representing the length of the stream in bytes.</returns>
		/// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking.</exception>
		public override long Length
		{ 
			get
			{
				// Total length is the sum of both parts, because the file holds only the bytes
				// past the memory part.
				long length = 0;
				if (this.firstStream != null)
				{
					length += this.firstStream.Length;
				}
				if (this.secondStream != null)
				{
					length += this.secondStream.Length;
				}
				return length;
			}
		}

		/// <summary>
		/// When overridden in a derived class, gets or sets the position within the current stream.
		/// </summary>
		/// <returns>The current position within the stream.</returns>
		/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
		/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
		public override long Position
		{ 
			get
			{
				return this.position;
			}
			set
			{
				if (this.firstStream == null)
				{
					if (this.secondStream != null)
					{
						this.secondStream.Position = value;
					}
					else if (value != 0)
					{
						// With no backing store the only valid position is 0.
						throw new IOException();
					}
				}
				else
				{
					// Both branches run when value equals firstStream.Length: memory is parked at
					// its end and the file at offset 0, so reads and writes continue in either
					// part.
					if (value >= this.firstStream.Length)
					{
						if (this.secondStream == null && value >= this.maxTransitionLength)
						{
							// Writes at or past the limit go to the file, so it must exist to
							// hold the matching file offset, and memory must fill the limit.
							this.firstStream.SetLength(this.maxTransitionLength);
							this.EnsureFileStreamCreated();
						}
						if (this.secondStream != null)
						{
							this.secondStream.Position = value - this.firstStream.Length;
						}
					}
					if (value <= this.firstStream.Length || this.secondStream == null)
					{
						this.firstStream.Position = value;
					}
				}
				this.position = value;
			}
		}

		/// <summary>
		/// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public override void Flush()
		{
			if (this.firstStream != null)
			{
				this.firstStream.Flush();
			}
			if (this.secondStream != null)
			{
				this.secondStream.Flush();
			}
		}

		/// <summary>
		/// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>
		/// The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero if the end of the stream has been reached.
		/// </returns>
		/// <exception cref="T:System.ArgumentException">The sum of offset and count is larger than the buffer length. </exception>
		/// <exception cref="T:System.ArgumentNullException">buffer is null.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative.</exception>
		/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="T:System.NotSupportedException">The stream does not support reading.</exception>
		/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int bytesRead = 0;
			if (this.secondStream == null)
			{
				if (this.firstStream == null)
				{
					return 0;
				}
				bytesRead += this.firstStream.Read(buffer, offset, count);
				this.position += bytesRead;
			}
			else
			{
				// A read that starts in memory is capped at the bytes left there, then continues
				// in the file from offset 0.
				if (this.firstStream != null && this.position < this.firstStream.Length)
				{
					int read = (int)Math.Min(this.firstStream.Length - this.position, count);
					read = this.firstStream.Read(buffer, offset, read);
					count -= read;
					offset += read;
					this.position += read;
					bytesRead += read;
					if (this.position == this.firstStream.Length && this.secondStream != null)
					{
						this.secondStream.Position = 0;
					}
				}
				if (count > 0 && this.secondStream != null)
				{
					int read = this.secondStream.Read(buffer, offset, count);
					count -= read;
					offset += read;
					this.position += read;
					bytesRead += read;
				}
			}
			return bytesRead;
		}

		/// <summary>
		/// When overridden in a derived class, sets the position within the current stream.
		/// </summary>
		/// <param name="offset">A byte offset relative to the origin parameter.</param>
		/// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
		/// <returns>
		/// The new position within the current stream.
		/// </returns>
		/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output. </exception>
		/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
		public override long Seek(long offset, SeekOrigin origin)
		{
			long newPosition = offset;
			if (origin == SeekOrigin.Current)
			{
				newPosition += this.position;
			}
			else if (origin == SeekOrigin.End)
			{
				// Offset is added to Length, so a negative offset seeks back from the end.
				newPosition = this.Length + newPosition;
			}
			this.Position = newPosition;
			return newPosition;
		}

		/// <summary>
		/// Gets the whole content of the stream, memory and file part, as one array. The position is kept.
		/// </summary>
		/// <returns>An array of <see cref="Length"/> bytes.</returns>
		public byte[] GetBuffer()
		{
			long oldPosition = this.Position;
			var buffer = new byte[this.Length];
			this.Position = 0;
			int offset = 0;
			int read;
			while (offset < buffer.Length && (read = this.Read(buffer, offset, buffer.Length - offset)) > 0)
			{
				offset += read;
			}
			this.Position = oldPosition;
			return buffer;
		}

		/// <summary>
		/// When overridden in a derived class, sets the length of the current stream.
		/// </summary>
		/// <param name="value">The desired length of the current stream in bytes.</param>
		/// <exception cref="T:System.NotSupportedException">The stream does not support both writing and seeking.</exception>
		/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
		public override void SetLength(long value)
		{
			try
			{
				if (this.firstStream == null)
				{
					this.EnsureFileStreamCreated();
					this.secondStream.SetLength(value);
				}
				else if (value > this.maxTransitionLength)
				{
					if (this.secondStream == null)
					{
						// Fills memory up to the limit before the rest goes to the file, keeping
						// memory as the prefix. Example: limit 100, value 250 gives 100 bytes in
						// memory and 150 in the file.
						this.firstStream.SetLength(this.maxTransitionLength);
					}
					this.EnsureFileStreamCreated();
					// firstStream.Length is the limit only when it was just set above; if a file
					// already existed, the memory part keeps its current length.
					this.secondStream.SetLength(value - this.firstStream.Length);
				}
				else
				{
					if (this.secondStream != null)
					{
						// Shrinking below the limit empties the file part, so memory again holds
						// all the data.
						this.secondStream.SetLength(0);
					}
					this.firstStream.SetLength(value);
				}
			}
			catch (OutOfMemoryException)
			{
				// ChunkedMemoryStream.SetLength might throw this.
				if (this.MoveDataToFileStream())
				{
					this.SetLength(value);
					return;
				}
				throw;
			}
			// Clamps the position when the stream was truncated below it, and re-syncs the inner
			// stream positions.
			this.Position = Math.Min(this.position, value);
		}

		/// <summary>
		/// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		/// <exception cref="T:System.ArgumentException">The sum of offset and count is larger than the buffer length. </exception>
		/// <exception cref="T:System.ArgumentNullException">buffer is null.</exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative.</exception>
		/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="T:System.NotSupportedException">The stream does not support writing.</exception>
		/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (this.firstStream != null)
			{
				// Only the part of the write that fits below maxTransitionLength goes to memory.
				// Example: limit 100, position 90, count 30 writes 10 bytes to memory and 20 to
				// the file. At or past the limit the value is zero or negative and memory is
				// skipped.
				long maxWrittenBytes = Math.Min(count, this.maxTransitionLength - this.position);
				if (maxWrittenBytes > 0)
				{
					try
					{
						this.firstStream.Write(buffer, offset, (int) maxWrittenBytes);
					}
					catch (OutOfMemoryException)
					{
						// ChunkedMemoryStream.Write might throw this.
						if (this.MoveDataToFileStream())
						{
							// Try again.
							this.Write(buffer, offset, count);
							return;
						}
						throw;
					}
					count -= (int) maxWrittenBytes;
					offset += (int) maxWrittenBytes;
					this.position += maxWrittenBytes;
					// Crossing the limit leaves the file position where it was; it is reset to 0
					// so the rest of the write lands at the start of the file part.
					if (this.position == this.maxTransitionLength)
					{
						if (this.secondStream != null)
						{
							this.secondStream.Position = 0;
						}
					}
				}
			}
			if (count > 0)
			{
				this.EnsureFileStreamCreated();
				this.secondStream.Write(buffer, offset, count);
				this.position += count;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.IO.Stream"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		/// <filterpriority>2</filterpriority>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Makes CanRead, CanWrite and CanSeek report false once disposed.
				this.open = false;
				if (this.firstStream != null)
				{
					this.firstStream.Dispose();
					this.firstStream = null;
				}
				if (this.secondStream != null)
				{
					this.secondStream.Dispose();
					this.secondStream = null;
				}
				if (this.tempFilePath != null)
				{
					InternalIOUtilities.TryDeleteFile(this.tempFilePath);
					this.tempFilePath = null;
				}
				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			}
			// Also runs when called from the finalizer with disposing true, so the object is not
			// queued for finalization again.
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#endregion

		#region Private methods and properties

		/// <summary>
		/// On OutOfMemoryException, copies all in-memory bytes into the file and drops the memory
		/// part, so the file alone then holds the whole stream. Returns false when the file already
		/// holds data, because appending the memory part would break the offset layout.
		/// </summary>
		private bool MoveDataToFileStream()
		{
			this.EnsureFileStreamCreated();
			if (this.secondStream.Length == 0 && this.firstStream != null)
			{
				this.firstStream.Position = 0;
				this.firstStream.CopyTo(this.secondStream);
				this.firstStream = null;
				// Re-applies the logical position now that firstStream is null, so the file
				// position matches the logical one.
				this.Position = this.position;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keyed on tempFilePath rather than secondStream, so after Dispose clears the path a later
		/// call creates a new file.
		/// </summary>
		private void EnsureFileStreamCreated()
		{
			if (this.tempFilePath == null)
			{
				this.tempFilePath = ProductConstants.GetTempFileName(this.prefix);
				// DeleteOnClose removes the file when the handle closes, even if Dispose never
				// reaches TryDeleteFile.
				this.secondStream = File.Create(this.tempFilePath, 4096, FileOptions.DeleteOnClose);
			}
		}

		#endregion
	}
}
