namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Where a document was opened from or is saved to.
	/// </summary>
	public enum DocumentLocationType
	{
		/// <summary>No known location.</summary>
		None,

		/// <summary>A file; the location path is the file path.</summary>
		File,

		/// <summary>A file in the file system.</summary>
		FileSystem,

		/// <summary>A file on a local disk.</summary>
		DiskFile,

		/// <summary>A file given by its full path.</summary>
		FilePath,

		/// <summary>A file given only by its name.</summary>
		FileName,

		/// <summary>The library; the location path is the library path.</summary>
		Library,

		/// <summary>An analysis in the library.</summary>
		LibraryAnalysis,

		/// <summary>An entry in the library.</summary>
		LibraryEntry,

		/// <summary>A web address.</summary>
		Url,

		/// <summary>The server.</summary>
		Server,

		/// <summary>Data opened as a document.</summary>
		Data,

		/// <summary>A data file opened as a document.</summary>
		DataFile,

		/// <summary>A data source opened as a document.</summary>
		DataSource,

		/// <summary>A document property.</summary>
		DocumentProperty,

		/// <summary>An export of the document.</summary>
		Export,

		/// <summary>Any other location.</summary>
		Other
	}
}
