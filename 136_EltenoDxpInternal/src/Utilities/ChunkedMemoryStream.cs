using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A memory stream that keeps its data in blocks of <see cref="DefaultBlockSize"/> bytes
	/// instead of one large array, so that big streams need no large contiguous allocation.
	/// It is a <see cref="MemoryStream"/> for its callers, but never uses the base class's buffer:
	/// every member that would reach that buffer is overridden.
	/// </summary>
	internal class ChunkedMemoryStream : MemoryStream
	{
		/// <summary>
		/// The size of each block, in bytes.
		/// </summary>
		internal const int DefaultBlockSize = 4096;

		private readonly List<byte[]> blocks = new List<byte[]>();
		private long length;
		private long position;
		private bool disposed;
		private bool freeBlocksOnDispose = true;

		public ChunkedMemoryStream()
		{
		}

		/// <summary>
		/// Creates a stream holding a copy of <paramref name="data"/>, positioned at its start.
		/// </summary>
		public ChunkedMemoryStream(byte[] data)
		{
			Write(data, 0, data.Length);
			position = 0;
		}

		/// <summary>
		/// Creates a stream holding a copy of the bytes of <paramref name="data"/>, positioned at its start.
		/// </summary>
		public ChunkedMemoryStream(ChunkedArray<byte> data)
		{
			data.WriteTo(this);
			position = 0;
		}

		/// <summary>
		/// Creates a stream holding the bytes that <paramref name="base64String"/> encodes, positioned at its start.
		/// </summary>
		public static ChunkedMemoryStream CreateFromBase64String(string base64String)
		{
			return new ChunkedMemoryStream(Convert.FromBase64String(base64String));
		}

		public override bool CanRead { get { return !disposed; } }

		public override bool CanSeek { get { return !disposed; } }

		public override bool CanWrite { get { return !disposed; } }

		public override long Length
		{
			get
			{
				CheckNotDisposed();
				return length;
			}
		}

		public override long Position
		{
			get
			{
				CheckNotDisposed();
				return position;
			}
			set
			{
				CheckNotDisposed();
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				position = value;
			}
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckNotDisposed();
			CheckArguments(buffer, offset, count);
			int read = 0;
			while (read < count && position < length)
			{
				int blockOffset = (int)(position % DefaultBlockSize);
				int n = (int)Math.Min(Math.Min(count - read, DefaultBlockSize - blockOffset), length - position);
				Buffer.BlockCopy(blocks[(int)(position / DefaultBlockSize)], blockOffset, buffer, offset + read, n);
				read += n;
				position += n;
			}
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckNotDisposed();
			CheckArguments(buffer, offset, count);
			EnsureCapacity(position + count);
			int written = 0;
			while (written < count)
			{
				int blockOffset = (int)(position % DefaultBlockSize);
				int n = Math.Min(count - written, DefaultBlockSize - blockOffset);
				Buffer.BlockCopy(buffer, offset + written, blocks[(int)(position / DefaultBlockSize)], blockOffset, n);
				written += n;
				position += n;
			}
			length = Math.Max(length, position);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckNotDisposed();
			long newPosition;
			switch (origin)
			{
				case SeekOrigin.Begin:
					newPosition = offset;
					break;
				case SeekOrigin.Current:
					newPosition = position + offset;
					break;
				default:
					newPosition = length + offset;
					break;
			}
			if (newPosition < 0)
			{
				throw new IOException("An attempt was made to move the position before the beginning of the stream.");
			}
			position = newPosition;
			return position;
		}

		public override void SetLength(long value)
		{
			CheckNotDisposed();
			if (value < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(value));
			}
			EnsureCapacity(value);
			// Bytes past the new length are cleared, so growing again later reads zeros.
			for (long i = value; i < length && i % DefaultBlockSize != 0; i++)
			{
				blocks[(int)(i / DefaultBlockSize)][i % DefaultBlockSize] = 0;
			}
			int neededBlocks = (int)((value + DefaultBlockSize - 1) / DefaultBlockSize);
			if (blocks.Count > neededBlocks)
			{
				blocks.RemoveRange(neededBlocks, blocks.Count - neededBlocks);
			}
			length = value;
		}

		/// <summary>
		/// Returns the content of the stream as one array.
		/// </summary>
		public override byte[] ToArray()
		{
			CheckNotDisposed();
			var result = new byte[length];
			for (long done = 0; done < length; done += DefaultBlockSize)
			{
				Buffer.BlockCopy(blocks[(int)(done / DefaultBlockSize)], 0, result, (int)done, (int)Math.Min(DefaultBlockSize, length - done));
			}
			return result;
		}

		/// <summary>
		/// Returns the content of the stream as a chunked array; the position is left unchanged.
		/// </summary>
		public ChunkedArray<byte> ToChunkedArray()
		{
			CheckNotDisposed();
			long saved = position;
			position = 0;
			try
			{
				return ChunkedArray<byte>.FromStream(this);
			}
			finally
			{
				position = saved;
			}
		}

		/// <summary>
		/// Returns the content of the stream as a base64 string.
		/// </summary>
		public string AsBase64String()
		{
			return Convert.ToBase64String(ToArray());
		}

		/// <summary>
		/// Whether disposing frees the data (the default). While false, disposing leaves the
		/// stream usable, so a wrapping stream that disposes it (such as a GZipStream) can be
		/// closed and the data read afterwards.
		/// </summary>
		public bool FreeBlocksOnDispose
		{
			get { return freeBlocksOnDispose; }
			set { freeBlocksOnDispose = value; }
		}

		public override int Capacity
		{
			get
			{
				CheckNotDisposed();
				return (int)Math.Min(int.MaxValue, (long)blocks.Count * DefaultBlockSize);
			}
			set
			{
				CheckNotDisposed();
				EnsureCapacity(value);
			}
		}

		/// <summary>
		/// The data is not held in one array: the buffer handed out is a copy of all the data.
		/// </summary>
		public override byte[] GetBuffer()
		{
			return ToArray();
		}

		public override bool TryGetBuffer(out ArraySegment<byte> buffer)
		{
			buffer = default(ArraySegment<byte>);
			return false;
		}

		public override int ReadByte()
		{
			var one = new byte[1];
			return Read(one, 0, 1) == 1 ? one[0] : -1;
		}

		public override void WriteByte(byte value)
		{
			Write(new[] { value }, 0, 1);
		}

		/// <summary>
		/// Writes the whole content of this stream to <paramref name="stream"/>, whatever the position.
		/// </summary>
		public override void WriteTo(Stream stream)
		{
			CheckNotDisposed();
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}
			for (long done = 0; done < length; done += DefaultBlockSize)
			{
				stream.Write(blocks[(int)(done / DefaultBlockSize)], 0, (int)Math.Min(DefaultBlockSize, length - done));
			}
		}

		/// <summary>
		/// Writes <paramref name="text"/> as UTF-8 (without a byte order mark) at the current
		/// position and returns this stream; the position is left after the text.
		/// </summary>
		public ChunkedMemoryStream AddUtf8String(string text)
		{
			var bytes = new UTF8Encoding(false).GetBytes(text ?? string.Empty);
			Write(bytes, 0, bytes.Length);
			return this;
		}

		/// <summary>
		/// Writes the bytes that <paramref name="base64"/> encodes at the current position and
		/// returns this stream; the position is left after them.
		/// </summary>
		public ChunkedMemoryStream AddBase64String(string base64)
		{
			var bytes = Convert.FromBase64String(base64 ?? string.Empty);
			Write(bytes, 0, bytes.Length);
			return this;
		}

		/// <summary>
		/// Writes the bytes from the current position to the end as base64 text to
		/// <paramref name="writer"/>; the position ends at the end of the stream.
		/// </summary>
		public void WriteAsBase64(TextWriter writer)
		{
			CheckNotDisposed();
			// A multiple of 3 bytes encodes without padding, so the pieces join into one base64 text.
			var buffer = new byte[3 * 1024];
			int read;
			while ((read = Read(buffer, 0, buffer.Length)) > 0)
			{
				writer.Write(Convert.ToBase64String(buffer, 0, read));
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!freeBlocksOnDispose)
			{
				return;
			}
			disposed = true;
			blocks.Clear();
			base.Dispose(disposing);
		}

		private void EnsureCapacity(long capacity)
		{
			while ((long)blocks.Count * DefaultBlockSize < capacity)
			{
				blocks.Add(new byte[DefaultBlockSize]);
			}
		}

		private void CheckNotDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}

		private static void CheckArguments(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(count));
			}
		}
	}
}
