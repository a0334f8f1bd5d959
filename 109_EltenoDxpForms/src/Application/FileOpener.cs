using System.Collections.Generic;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// Opens a file.
	/// </summary>
	/// <param name="filePath">The path of the file.</param>
	internal delegate void FileOpener(string filePath);

	/// <summary>
	/// Opens several files.
	/// </summary>
	/// <param name="filePaths">The paths of the files.</param>
	internal delegate void MultipleFileOpener(IEnumerable<string> filePaths);
}
