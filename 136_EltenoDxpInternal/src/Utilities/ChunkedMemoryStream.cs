using System;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A memory stream that keeps its data in blocks of <see cref="DefaultBlockSize"/> bytes
	/// instead of one large array, so that big streams need no large contiguous allocation.
	/// </summary>
	internal class ChunkedMemoryStream : Stream
	{
		/// <summary>
		/// The size of each block, in bytes.
		/// </summary>
		internal const int DefaultBlockSize = 4096;

		private readonly List<byte[]> blocks = new List<byte[]>();
		private long length;
		private long position;
		private bool disposed;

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
		public byte[] ToArray()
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
		/// Returns the content of the stream as a base64 string.
		/// </summary>
		public string AsBase64String()
		{
			return Convert.ToBase64String(ToArray());
		}

		protected override void Dispose(bool disposing)
		{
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
