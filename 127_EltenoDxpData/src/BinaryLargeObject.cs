using System;
using System.IO;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// An immutable block of binary data, the value type of <see cref="DataType.Binary"/>.
	/// Built with a <see cref="BinaryLargeObjectBuilder"/> or one of the <c>Create</c> methods.
	/// </summary>
	[Serializable]
	public sealed class BinaryLargeObject : IComparable<BinaryLargeObject>, IComparable, IDataCacheValueType
	{
		/// <summary>
		/// The fixed size in bytes that a binary value is costed at in memory estimates.
		/// </summary>
		public const int SizeInMemory = 64;

		private readonly byte[] bytes;

		[NonSerialized]
		private HashValue hashValue;

		/// <summary>
		/// Gets whether the data of this blob was released. A blob holds its bytes in managed memory
		/// for as long as it lives, so it never is.
		/// </summary>
		internal bool Disposed => false;

		internal BinaryLargeObject(byte[] bytes)
		{
			this.bytes = bytes ?? new byte[0];
		}

		/// <summary>
		/// The number of bytes held.
		/// </summary>
		public int Length
		{
			get { return this.bytes.Length; }
		}

		/// <summary>
		/// The paged data blocks that hold the bytes. The bytes of this value are held in one
		/// array in memory, so there are no blocks to page in.
		/// </summary>
		internal DataBlock<byte>[] Value
		{
			get { return Array.Empty<DataBlock<byte>>(); }
		}

		/// <summary>
		/// The hash of the bytes held, computed on first use.
		/// </summary>
		internal HashValue HashValue
		{
			get
			{
				if (this.hashValue == null)
				{
					HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
					builder.Add(this.bytes);
					this.hashValue = builder.Build();
				}

				return this.hashValue;
			}
		}

		int IDataCacheValueType.ByteSize
		{
			get { return SizeInMemory + this.bytes.Length; }
		}

		bool IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get { return SizeInMemory + this.bytes.Length; }
		}

		/// <summary>
		/// Lets the value's paged blocks be written out of memory. The bytes of this value are
		/// held in one array in memory with no paged blocks, so there is nothing to page out.
		/// </summary>
		/// <param name="forcePageOut">Whether the blocks are paged out at once.</param>
		internal void MinimizeMemoryFootprint(bool forcePageOut)
		{
		}

		/// <summary>
		/// Creates a binary value holding a copy of the given bytes.
		/// </summary>
		public static BinaryLargeObject Create(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException(nameof(bytes));
			}

			return new BinaryLargeObject((byte[])bytes.Clone());
		}

		/// <summary>
		/// Creates a binary value holding everything that is left to read in the stream.
		/// </summary>
		public static BinaryLargeObject Create(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return new BinaryLargeObject(memory.ToArray());
			}
		}

		/// <summary>
		/// Returns a copy of the bytes held.
		/// </summary>
		public byte[] GetBytes()
		{
			return (byte[])this.bytes.Clone();
		}

		/// <summary>
		/// Returns a read-only stream over the bytes held.
		/// </summary>
		public Stream GetByteStream()
		{
			return new MemoryStream(this.bytes, false);
		}

		/// <summary>
		/// Writes the bytes held to <paramref name="stream"/>.
		/// </summary>
		public void WriteBytes(Stream stream)
		{
			stream.Write(this.bytes, 0, this.bytes.Length);
		}

		/// <summary>
		/// Compares byte by byte; a shorter value that is a prefix of the other sorts first.
		/// </summary>
		public int CompareTo(BinaryLargeObject other)
		{
			if (other == null)
			{
				return 1;
			}

			int count = Math.Min(this.bytes.Length, other.bytes.Length);
			for (int i = 0; i < count; i++)
			{
				int result = this.bytes[i].CompareTo(other.bytes[i]);
				if (result != 0)
				{
					return result;
				}
			}

			return this.bytes.Length.CompareTo(other.bytes.Length);
		}

		int IComparable.CompareTo(object obj)
		{
			return this.CompareTo(obj as BinaryLargeObject);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			BinaryLargeObject other = obj as BinaryLargeObject;
			return other != null && (ReferenceEquals(this, other) || this.CompareTo(other) == 0);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hash = this.bytes.Length;
			foreach (byte b in this.bytes)
			{
				hash = unchecked(hash * 31 + b);
			}

			return hash;
		}
	}
}
