using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Creates a new archive.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ArchiveCreator : IDisposable
	{
		/// <inheritdoc />
		public abstract void Dispose();
		/// <summary>
		/// Creates a new, empty archive at the specified location.
		/// </summary>
		/// <param name="fileName">The full path to the file to create.</param>
		internal abstract void Create(string fileName);
		/// <summary>
		/// Adds the specified files to the archive.
		/// </summary>
		/// <param name="fileNames">The full paths of the files to add.</param>
		/// <param name="pathsInArchive">The paths of the files inside the archive.</param>
		internal abstract void AddFiles(IList<string> fileNames, IList<string> pathsInArchive);

		/// <summary>
		/// Closes the archive.
		/// </summary>
		internal abstract void Close();
	}
}
