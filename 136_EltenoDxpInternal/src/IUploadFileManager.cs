namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Keeps the file uploads of the web client by their ids.
	/// </summary>
	internal interface IUploadFileManager
	{
		/// <summary>
		/// Gets the upload of the id; false for an empty id.
		/// </summary>
		bool TryGetUpload(string uploadId, out IFileUpload upload);

		/// <summary>
		/// Forgets the upload of the id and releases a file it still holds.
		/// </summary>
		void RemoveUpload(string uploadId);
	}
}
