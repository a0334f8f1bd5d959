using System.IO;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A write-only stream that collects bytes and then builds a <see cref="BinaryLargeObject"/> of them.
	/// </summary>
	public sealed class BinaryLargeObjectBuilder : Stream
	{
		private readonly MemoryStream memory;

		/// <summary>
		/// Creates an empty builder.
		/// </summary>
		public BinaryLargeObjectBuilder()
		{
			this.memory = new MemoryStream();
		}

		/// <summary>
		/// Creates a builder that starts with the given bytes.
		/// </summary>
		public BinaryLargeObjectBuilder(byte[] bytes)
			: this()
		{
			if (bytes != null)
			{
				this.memory.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Creates a binary value holding everything that is left to read in the stream.
		/// </summary>
		public static BinaryLargeObject Create(Stream stream)
		{
			return BinaryLargeObject.Create(stream);
		}

		/// <summary>
		/// Adds a range of bytes to the value being built.
		/// </summary>
		public void Add(byte[] buffer, int offset, int count)
		{
			this.Write(buffer, offset, count);
		}

		/// <summary>
		/// Builds a binary value of the bytes written so far.
		/// </summary>
		public BinaryLargeObject Build()
		{
			return new BinaryLargeObject(this.memory.ToArray());
		}

		/// <inheritdoc />
		public override bool CanRead => false;

		/// <inheritdoc />
		public override bool CanSeek => false;

		/// <inheritdoc />
		public override bool CanWrite => true;

		/// <inheritdoc />
		public override long Length => this.memory.Length;

		/// <inheritdoc />
		public override long Position
		{
			get { return this.memory.Position; }
			set { throw new System.NotSupportedException(); }
		}

		/// <inheritdoc />
		public override void Flush()
		{
		}

		/// <inheritdoc />
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException();
		}

		/// <inheritdoc />
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		/// <inheritdoc />
		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		/// <inheritdoc />
		public override void Write(byte[] buffer, int offset, int count)
		{
			this.memory.Write(buffer, offset, count);
		}
	}
}
