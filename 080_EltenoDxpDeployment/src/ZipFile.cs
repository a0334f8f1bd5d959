/*
 * Represents a ZIP archive whose name always ends in .zip, and which can be opened from a stream
 * by copying it to a temp file and passing that file to Expand. Extract unpacks each entry under a
 * target folder, rebuilding slash-separated subfolders, and checks every path with
 * CombineWithinTarget. Read failures are rethrown as FileReadException, with a message chosen by
 * exception type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Class used to work with ZIP Archive Files.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ZipFile : ArchiveFile
	{
		private const string FileExtension = ".zip";

		/// <summary>
		/// Creates a new instance of the ZipFile class.
		/// </summary>
		/// <param name="name">The name of the archive file.</param>
		internal ZipFile(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			// The check ignores case, so "Setup.ZIP" is kept as is, "setup" becomes "setup.zip"
			// and "a.cab" becomes "a.cab.zip".
			if (String.Compare(Path.GetExtension(name), FileExtension, StringComparison.OrdinalIgnoreCase) != 0)
				name += FileExtension;

			Name = name;
			Files = new List<PackagedFile>();
		}

		/// <summary>
		/// Creates a new instance of the ZipFile class from an existing stream.
		/// </summary>
		/// <param name="name">The name of the archive file.</param>
		/// <param name="stream">The stream containing the archive file.</param>
		/// <param name="metadata">A collection of metadata describing the files in the archive.</param>
		internal ZipFile(string name, Stream stream, List<FileMetadata> metadata)
			: this(name)
		{
			Robustness.ValidateArgumentNotNull("metadata", metadata);
			// GetTempFileName creates an empty file, and OpenWrite writes over it from the start;
			// the source stream is copied from its current position.
			FilePath = Path.GetTempFileName();

			using (Stream tempStream = File.OpenWrite(FilePath))
				stream.CopyTo(tempStream);

			Expand(metadata);
		}

		internal override string GetFileExtension()
		{
			return FileExtension;
		}

		protected override void Extract(string file, string targetPath)
		{
			var outDir = new DirectoryInfo(targetPath);
			if (!outDir.Exists)
				outDir.Create();

			using (Stream stream = File.OpenRead(file))
			{
				ZipReader reader = null;

				try
				{
					reader = new ZipReader(stream);

					foreach (string entry in reader.GetEntries())
					{
						string outFolder = targetPath;
						string outFile = entry;

						// For "bin/x64/a.dll" the loop creates target\bin and then target\bin\x64,
						// and the file a.dll is written there; a name without '/' goes straight
						// into targetPath.
						string[] directoriesAndFile = entry.Split('/');
						if (directoriesAndFile.Length > 1)
						{
							for (int i = 0; i < directoriesAndFile.Length - 1; i++)
							{
								string currPath = CombineWithinTarget(targetPath, outFolder, directoriesAndFile[i]);
								var currDir = new DirectoryInfo(currPath);
								if (!currDir.Exists)
									currDir.Create();
								outFolder = currPath;
							}
							outFile = directoriesAndFile[directoriesAndFile.Length - 1];
						}
						
						Stream fileData = reader.Stream4Entry(entry);
						using (Stream output = File.Create(CombineWithinTarget(targetPath, outFolder, outFile)))
							fileData.CopyTo(output);
					}
				}
				catch (ZipException ze)
				{
					throw new FileReadException("The file is not recognized as a valid package file.", ze);
				}
				catch (InvalidOperationException ioe)
				{
					throw new FileReadException("The package format is not supported in this version of Package Builder.", ioe);
				}
				catch (Exception e)
				{
					// This catch also receives the InvalidDataException from CombineWithinTarget,
					// so an entry that escapes the target is reported as "Unable to read the
					// file."
					throw new FileReadException("Unable to read the file.", e);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
		}

		/// <summary>
		/// Resolves folder plus name to a full path, which must equal the target root or start with
		/// root plus a separator. For target C:\out, "..\x.txt" resolves to C:\x.txt and throws,
		/// and C:\output fails the prefix test. The unresolved combined path is returned.
		/// </summary>
		private static string CombineWithinTarget(string targetPath, string folder, string name)
		{
			string root = Path.GetFullPath(targetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string combined = Path.Combine(folder, name);
			string full = Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			if (!String.Equals(full, root, StringComparison.OrdinalIgnoreCase) &&
				!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				throw new InvalidDataException("The archive contains an entry that lies outside the target folder.");

			return combined;
		}

		protected override ArchiveCreator GetArchiveCreator(CompressionLevel zipCompressionLevel, CabCompressionLevel cabCompressionLevel)
		{
			// Only the ZIP level reaches the creator; the CAB level is ignored.
			return new ZipCreator(zipCompressionLevel);
		}
	}
}
