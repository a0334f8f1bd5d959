using System;
using System.IO;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// A file the web client has uploaded: its name and content, opened like any other file
	/// handle. Disposing releases the content.
	/// </summary>
	internal interface IUploadedFile : IFileHandle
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
