using System.IO;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// A handle to a file on a local disk.
	/// </summary>
	public sealed class LocalFileHandle : IFileHandle
	{
		private readonly string filePath;

		/// <summary>
		/// Creates a handle to the file at the given path.
		/// </summary>
		/// <param name="filePath">The path of the file.</param>
		public LocalFileHandle(string filePath)
		{
			Robustness.ValidateArgumentNotNull("filePath", filePath);
			this.filePath = filePath;
		}

		/// <summary>
		/// Gets the name of the file, without its folder.
		/// </summary>
		public string FileName
		{
			get { return Path.GetFileName(filePath); }
		}

		/// <summary>
		/// Gets the path of the file.
		/// </summary>
		public string FilePath
		{
			get { return filePath; }
		}

		/// <summary>
		/// Gets false: a local file is no uploaded file.
		/// </summary>
		public bool IsUploadedFile
		{
			get { return false; }
		}

		/// <summary>
		/// Opens the file for reading.
		/// </summary>
		/// <returns>A stream over the file.</returns>
		public Stream OpenRead()
		{
			return File.OpenRead(filePath);
		}

		/// <summary>
		/// Releases the handle; the file itself stays.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
