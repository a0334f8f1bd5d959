namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// One upload slot, known by its id: the web server posts the file the client sends into it,
	/// and the code that asked for the upload fetches the file.
	/// </summary>
	internal interface IFileUpload
	{
		/// <summary>
		/// Stores the posted file; a file posted earlier and not fetched is replaced and released.
		/// </summary>
		void PostFile(IUploadedFile file);

		/// <summary>
		/// Hands over the posted file (the caller disposes it), or null when none has been posted.
		/// </summary>
		IUploadedFile FetchUploadedFile();
	}
}
