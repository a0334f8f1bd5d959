using System;
using System.IO;
using System.Net.Mime;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Tools
{
	/// <summary>
	/// One file of an <see cref="ExportResult"/>: its path relative to the result (with '/'
	/// between folders), its content type and its bytes.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class ExportResultPart : IDisposable
	{
		private byte[] content = new byte[0];

		internal ExportResultPart(string relativePath, ContentType contentType)
		{
			RelativePath = relativePath;
			ContentType = contentType;
		}

		/// <summary>
		/// A part made before it is added to a result (see <see cref="ExportResult.AddPart(ExportResultPart)"/>),
		/// at the relative URI from <see cref="ExportResult.CreateUriFromPath"/>; the file name
		/// goes into the content type's name.
		/// </summary>
		internal ExportResultPart(Uri uri, ContentType contentType, string fileName)
			: this(Uri.UnescapeDataString(uri.OriginalString), contentType)
		{
			ContentType.Name = fileName;
		}

		/// <summary>
		/// The path of the part relative to the result, such as "Analysis_files/style.css".
		/// </summary>
		public string RelativePath { get; }

		/// <summary>
		/// The media type (and character set) of the content.
		/// </summary>
		public ContentType ContentType { get; }

		/// <summary>
		/// The relative URI of the part, for links from the other parts of the same result (each
		/// folder and file name escaped).
		/// </summary>
		public Uri Uri => new Uri(string.Join("/", Array.ConvertAll(RelativePath.Split('/'), Uri.EscapeDataString)), UriKind.Relative);

		/// <summary>
		/// The size of the content written so far, in bytes.
		/// </summary>
		public long Length => content.LongLength;

		/// <summary>
		/// A new stream to write the content into; what is written replaces the part's content
		/// when the stream is closed.
		/// </summary>
		public Stream GetStream()
		{
			return new PartStream(this);
		}

		/// <summary>
		/// A copy of the content.
		/// </summary>
		internal byte[] GetContent()
		{
			return (byte[])content.Clone();
		}

		/// <summary>
		/// Writes the content to <paramref name="stream"/>.
		/// </summary>
		internal void WriteTo(Stream stream)
		{
			stream.Write(content, 0, content.Length);
		}

		internal void Release()
		{
			content = new byte[0];
		}

		/// <summary>
		/// Releases the content of a part that is not kept.
		/// </summary>
		public void Dispose()
		{
			Release();
		}

		/// <summary>
		/// Collects what is written and hands it to the part when closed.
		/// </summary>
		private sealed class PartStream : MemoryStream
		{
			private ExportResultPart part;

			public PartStream(ExportResultPart part)
			{
				this.part = part;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && part != null)
				{
					part.content = ToArray();
					part = null;
				}

				base.Dispose(disposing);
			}
		}
	}
}
