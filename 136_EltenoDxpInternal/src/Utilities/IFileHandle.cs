using System;
using System.IO;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A file to open: a file on a local disk, or a file uploaded by a user that exists only as
	/// content. Disposing the handle releases it.
	/// </summary>
	public interface IFileHandle : IDisposable
	{
		/// <summary>
		/// Gets the name of the file, with its extension.
		/// </summary>
		string FileName { get; }

		/// <summary>
		/// Gets the path of the file on disk, or null for an uploaded file.
		/// </summary>
		string FilePath { get; }

		/// <summary>
		/// Gets a value indicating whether the file was uploaded and has no path of its own.
		/// </summary>
		bool IsUploadedFile { get; }

		/// <summary>
		/// Opens the content of the file for reading. The caller closes the stream.
		/// </summary>
		/// <returns>A stream positioned at the start of the file.</returns>
		Stream OpenRead();
	}
}
