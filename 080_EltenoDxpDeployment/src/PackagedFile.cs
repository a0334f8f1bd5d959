/*
 * Wraps a package file together with its FileMetadata, pointing either at an existing file or at a
 * file this instance owns, such as a temporary copy of a stream. FilePath prefers the owned path
 * over the original one, and CopyContentsTo streams whichever path FilePath gives. Dispose deletes
 * the file only when it is owned, that is, when tmpFilePath is set.
 */
using System;
using System.IO;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Represents an abstract file in the package.
	/// </summary>
	internal class PackagedFile : IDisposable
	{
		/// <summary>
		/// The metadata associated with this file. 
		/// </summary>
		private FileMetadata fileMetadata;
		/// <summary>
		/// Set only when this instance owns the file and must delete it on disposal.
		/// </summary>
		private string tmpFilePath = null;
		private string originalPath;

		internal PackagedFile(string absoluteFilePath)
		{
			Robustness.ValidateArgumentNotNull("absoluteFilePath", absoluteFilePath);
			this.fileMetadata = new FileMetadata(absoluteFilePath);
			this.originalPath = absoluteFilePath;
		}

		internal PackagedFile(string absoluteFilePath, string relativePath)
		{
			Robustness.ValidateArgumentNotNull("absoluteFilePath", absoluteFilePath);
			Robustness.ValidateArgumentNotNull("relativePath", relativePath);
			this.fileMetadata = new FileMetadata(absoluteFilePath, relativePath);
			this.originalPath = absoluteFilePath;
		}

		/// <summary>
		/// Constructs a new file by copying the given stream to a temporary file.
		/// </summary>
		internal PackagedFile(FileMetadata fileMetadata, Stream fileContents)
		{
			this.fileMetadata = fileMetadata;
			// GetTempFileName creates an empty file that OpenWrite then writes into, and copying
			// starts at the current position of fileContents.
			tmpFilePath = Path.GetTempFileName();
			using (var stream = File.OpenWrite(tmpFilePath))
			{
				fileContents.CopyTo(stream);
			}
		}

		internal PackagedFile(FileMetadata fileMetadata, string filePath, bool ownsFile)
		{
			this.fileMetadata = fileMetadata;
			this.originalPath = filePath;
			// With ownsFile true, the caller's file is deleted when this object is disposed;
			// otherwise it is left alone.
			if (ownsFile)
				this.tmpFilePath = filePath;
			else
				this.tmpFilePath = null;
		}

		/// <summary>
		/// Creates a dummy, invalid file.
		/// </summary>
		protected PackagedFile()
		{
		}

		public FileMetadata Metadata
		{
			get { return this.fileMetadata; }
			protected set { this.fileMetadata = value; }
		}

		internal string FilePath
		{
			get { return this.tmpFilePath ?? this.originalPath; }
		}

		/// <summary>
		/// Disposes the file.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void CopyContentsTo(Stream stream)
		{
			// FileShare.Read lets other readers open the same file while it is being copied.
			using (var fileToBeCopied = File.Open(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				fileToBeCopied.CopyTo(stream);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only owned files are deleted, so a file passed in by path without ownership survives
			// disposal.
			if (disposing)
				if(tmpFilePath != null)
					InternalIOUtilities.TryDeleteFile(this.tmpFilePath);
		}
	}
}
