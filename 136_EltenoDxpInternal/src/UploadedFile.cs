using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// An uploaded file held in memory.
	/// </summary>
	internal sealed class UploadedFile : IUploadedFile
	{
		private byte[] content;

		private UploadedFile(string fileName, byte[] content)
		{
			FileName = fileName;
			this.content = content;
		}

		public string FileName { get; }

		/// <summary>
		/// An uploaded file has no path of its own.
		/// </summary>
		public string FilePath => null;

		public bool IsUploadedFile => true;

		public long Length => Content.LongLength;

		private byte[] Content => content ?? throw new ObjectDisposedException(nameof(UploadedFile));

		/// <summary>
		/// Reads <paramref name="content"/> from its current position to its end into a new
		/// uploaded file; a file longer than <paramref name="maxLength"/> bytes is refused.
		/// </summary>
		public static UploadedFile Create(string fileName, Stream content, long maxLength)
		{
			Robustness.ValidateArgumentNotNull(nameof(content), content);
			using (var buffer = new MemoryStream())
			{
				var chunk = new byte[81920];
				int read;
				while ((read = content.Read(chunk, 0, chunk.Length)) > 0)
				{
					if (buffer.Length + read > maxLength)
					{
						throw new InvalidOperationException(Localization.FormatInvariant("The uploaded file '{0}' is larger than {1} bytes.", fileName, maxLength));
					}
					buffer.Write(chunk, 0, read);
				}
				return new UploadedFile(fileName, buffer.ToArray());
			}
		}

		public Stream OpenRead()
		{
			return new MemoryStream(Content, false);
		}

		public void Dispose()
		{
			content = null;
		}
	}
}
