using System.Collections.Concurrent;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Keeps the file uploads of the web client by their ids, in memory. An upload slot is opened
	/// by the first use of its id (the client chooses the id and posts to it), and lives until
	/// it is removed.
	/// </summary>
	internal sealed class UploadFileManager : IUploadFileManager
	{
		private readonly ConcurrentDictionary<string, FileUpload> uploads = new ConcurrentDictionary<string, FileUpload>();

		public bool TryGetUpload(string uploadId, out IFileUpload upload)
		{
			if (string.IsNullOrEmpty(uploadId))
			{
				upload = null;
				return false;
			}

			upload = uploads.GetOrAdd(uploadId, id => new FileUpload());
			return true;
		}

		public void RemoveUpload(string uploadId)
		{
			if (!string.IsNullOrEmpty(uploadId) && uploads.TryRemove(uploadId, out var upload))
			{
				upload.FetchUploadedFile()?.Dispose();
			}
		}

		private sealed class FileUpload : IFileUpload
		{
			private readonly object syncRoot = new object();
			private IUploadedFile file;

			public void PostFile(IUploadedFile posted)
			{
				IUploadedFile previous;
				lock (syncRoot)
				{
					previous = file;
					file = posted;
				}
				previous?.Dispose();
			}

			public IUploadedFile FetchUploadedFile()
			{
				lock (syncRoot)
				{
					var fetched = file;
					file = null;
					return fetched;
				}
			}
		}
	}
}
