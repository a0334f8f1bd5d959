/*
 * Passes reads and writes through to a wrapped stream, feeding every byte that moves into the hash
 * algorithm and counting those bytes in position. With no wrapped stream, it acts as a write-only
 * sink that only hashes and counts. The hash is never finalized here, so the caller must finish
 * it.
 */
#region Useful usings

using System;
using System.IO;
using System.Security.Cryptography;

#endregion

namespace Elteno.Dxp.Internal.Utilities
{
	internal sealed class HashStream : Stream
	{
		private readonly Stream targetStream;
		private readonly HashAlgorithm hashAlgorithm;
		private long position = 0;

		public HashStream(Stream targetStream, HashAlgorithm hashAlgorithm)
		{
			this.targetStream = targetStream;
			this.hashAlgorithm = hashAlgorithm;
		}

		public override bool CanRead
		{
			get
			{
				if (targetStream == null)
					return false;
				return targetStream.CanRead;
			}
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get
			{
				if (targetStream == null)
					return true;
				return targetStream.CanWrite;
			}
		}

		public override long Length
		{
			get
			{
				// Without a target, the length is the number of bytes hashed so far.
				if (targetStream == null) return position;
				return targetStream.Length;
			}
		}

		public override long Position
		{
			get { return position; }
			set { throw new NotSupportedException(); }
		}

		internal long BytesWritten { get { return position; } }

		public override void Flush()
		{
			if (targetStream != null)
				targetStream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (targetStream == null)
				throw new NotSupportedException();
			int result = targetStream.Read(buffer, offset, count);
			// Only the bytes actually read are hashed, so a short read, or a zero at end of
			// stream, adds nothing.
			hashAlgorithm.TransformBlock(buffer, offset, result, null, 0);
			position += result;
			return result;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The target is written before hashing, so if that write throws, neither the hash nor
			// the count advances.
			if (targetStream != null)
				targetStream.Write(buffer, offset, count);
			hashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
			position += count;
		}

		public override void Close()
		{
			if (targetStream != null)
				targetStream.Close();
		}
	}
}
