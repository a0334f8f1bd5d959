namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Work that adds to a zip file after <see cref="ZipWriter"/> has finished writing it, such as
	/// entries that other code writes straight into the file.
	/// </summary>
	public interface IZipDeferredOperation
	{
		/// <summary>
		/// Performs the operation on the finished zip file.
		/// </summary>
		/// <param name="fileName">The path of the zip file.</param>
		void PerformOperation(string fileName);
	}
}
