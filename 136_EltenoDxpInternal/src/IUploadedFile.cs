using System;
using System.IO;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// A file the web client has uploaded: its name and content. Disposing releases the content.
	/// </summary>
	internal interface IUploadedFile : IDisposable
	{
		/// <summary>
		/// The name the client gave the file.
		/// </summary>
		string FileName { get; }

		/// <summary>
		/// The size of the content in bytes.
		/// </summary>
		long Length { get; }

		/// <summary>
		/// Opens the content for reading from its start; each call gives a new stream.
		/// </summary>
		Stream OpenRead();
	}
}
