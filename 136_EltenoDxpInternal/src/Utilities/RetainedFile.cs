using System;
using System.IO;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A file that is written once, when the object is created, and then kept for reading until the
	/// object is disposed, which deletes it.
	/// </summary>
	public sealed class RetainedFile : IDisposable
	{
		private string fileName;

		/// <summary>
		/// Creates the file (replacing any file of that name) and writes its content.
		/// </summary>
		/// <param name="fileName">The path of the file.</param>
		/// <param name="write">Writes the content to the stream it is given; it runs before the constructor returns.</param>
		public RetainedFile(string fileName, Action<Stream> write)
		{
			Robustness.ValidateArgumentNotNull("fileName", fileName);
			Robustness.ValidateArgumentNotNull("write", write);
			this.fileName = fileName;
			try
			{
				using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					write(stream);
				}
			}
			catch
			{
				InternalIOUtilities.TryDeleteFile(fileName);
				throw;
			}
		}

		/// <summary>
		/// Gets the path of the file.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Opens the file for reading. The caller closes the stream.
		/// </summary>
		/// <returns>A stream over the written content.</returns>
		public Stream OpenRead()
		{
			if (fileName == null)
			{
				throw new ObjectDisposedException("RetainedFile");
			}

			return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// Deletes the file.
		/// </summary>
		public void Dispose()
		{
			if (fileName != null)
			{
				InternalIOUtilities.TryDeleteFile(fileName);
				fileName = null;
			}
		}
	}
}
