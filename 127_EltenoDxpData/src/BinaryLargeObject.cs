using System;
using System.IO;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// An immutable block of binary data, the value type of <see cref="DataType.Binary"/>.
	/// Built with a <see cref="BinaryLargeObjectBuilder"/> or one of the <c>Create</c> methods.
	/// </summary>
	[Serializable]
	public sealed class BinaryLargeObject : IComparable<BinaryLargeObject>, IComparable
	{
		/// <summary>
		/// The fixed size in bytes that a binary value is costed at in memory estimates.
		/// </summary>
		public const int SizeInMemory = 64;

		private readonly byte[] bytes;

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
