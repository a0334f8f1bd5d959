using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
    /// <summary>
    /// Handling of an archive file (.CAB or .ZIP).
    /// Create a deployment archive from a package.
    /// </summary>
    /// <remarks>This class should only be used from within this assembly.
    /// Intended for internal use only.</remarks>
    [DoNotUseOutsideAssembly]
	internal abstract class ArchiveFile : IDisposable
	{
		/// <summary>
		/// The name of the Module XML data file in the archive.
		/// </summary>
		internal const string ModuleFilePath = "module.xml";
		#region Fields

		private IList<PackagedFile> files;
		private string filePath;
		private string name;
		private DirectoryInfo unpackedDirectory;

		#endregion Fields

		#region Properties

		internal abstract string GetFileExtension();

		/// <summary>
		/// Gets or sets the name of the archive.
		/// If extraction is enabled it's the path of the archive file.
		/// </summary>
		internal string Name
		{
			get
			{
				return name;
			}

			set
			{
				Robustness.ValidateArgumentNotNull("Name", value);

				// The extension check ignores case, so "pkg.CAB" is accepted for a ".cab" archive.
				if (string.Compare(Path.GetExtension(value), GetFileExtension(), StringComparison.OrdinalIgnoreCase) != 0)
				{
					throw new ArgumentException(Localization.FormatInvariant("The name must end with {0}", GetFileExtension()));
				}

				name = value;
			}
		}

		/// <summary>
		/// Gets or sets a temporary file path to an archive file.
		/// </summary>
		internal string FilePath
		{
			get
			{
				return filePath;
			}

			set
			{
				filePath = value;
			}
		}

		/// <summary>
		/// Gets or sets the list of packaged files.
		/// </summary>
		internal IList<PackagedFile> Files
		{
			get
			{
				return files;
			}

			set
			{
				files = value;
			}
		}

		#endregion Properties

		#region Methods

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Saves the metadata in this instance to file.
		/// </summary>
		/// <param name="package">The package to save.</param>
		internal void Save(Package package)
		{
			// Each call writes to a new temporary file; the previous temporary file is deleted
			// inside Save.
			Save(package, Path.GetTempFileName());
		}

		/// <summary>
		/// Saves the metadata in this instance to file.
		/// </summary>
		/// <param name="package">The package to save.</param>
		/// <param name="filePath">The file location to save to.</param>
		internal void Save(Package package, string filePath)
		{
			Robustness.ValidateArgumentNotNull("package", package);

			Name = package.Name + GetFileExtension();

			// The file list is rebuilt from the package on every save, so entries from an earlier
			// save or expansion do not remain.
			files.Clear();

			foreach (PackagedFile file in package.GetFiles())
			{
				AddFile(file);
			}

			var metadata = new List<FileMetadata>();

			// The engine is created before the module file check, so it is obtained even when that
			// check then throws.
			ArchiveCreator engine = GetArchiveCreator(package.ZipCompressionLevel, package.CabCompressionLevel);

			// Only the archive written by an earlier save is removed; the new path is taken over
			// below and deleted on Dispose.
			if (!string.IsNullOrEmpty(this.filePath))
			{
				InternalIOUtilities.TryDeleteFile(this.filePath);
			}

			this.filePath = filePath;

			bool hasModuleXml = false;
			var sourcePaths = new List<string>();
			var targetPaths = new List<string>();
			foreach (PackagedFile file in files)
			{
				sourcePaths.Add(file.FilePath);
				targetPaths.Add(file.Metadata.TargetRelativePath);

				// The comparison is ordinal and case sensitive, so only the exact relative path
				// "module.xml" counts.
				if (file.Metadata.TargetRelativePath == ModuleFilePath)
				{
					hasModuleXml = true;
				}

				metadata.Add(file.Metadata);
			}

			// An archive without a module description is rejected before anything is written to
			// disk.
			if (!hasModuleXml)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to save a CAB without a '{0}' file.", ModuleFilePath);
			}

			// Create, AddFiles and Close must run in this order; the two lists are parallel, index
			// i of sources maps to index i of targets.
			engine.Create(this.filePath);
			engine.AddFiles(sourcePaths, targetPaths);
			engine.Close();
		}

		/// <summary>
		/// Copies the contents of the archive file to a stream.
		/// </summary>
		/// <param name="stream">The stream to copy to.</param>
		internal void CopyContentsTo(Stream stream)
		{
			using (Stream source = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				source.CopyTo(stream);
			}
		}

		/// <summary>
		/// Sign the archive file.
		/// </summary>
		/// <param name="options">The settings for the signup.</param>
		internal void Sign(SigningOptions options)
		{
			if (options != null && options.DoSign)
			{
				if (!string.IsNullOrEmpty(options.ExternalSignTool))
				{
					// Rename the cab-file to temp-name
					string origFilename = this.filePath;
					// The signing tool gets a ".cab" name; this relies on the temporary path
					// containing ".tmp", as paths from Path.GetTempFileName do.
					string tmpFilename = this.filePath.ReplaceOrdinal(".tmp", "_tmp.cab");
					File.Move(origFilename, tmpFilename);

					// Build a command line for launching the exe-signing-tool
					string fileName = options.ExternalSignTool;
					// ExternalSignArgs is a format string whose {0} is replaced by the renamed
					// archive path.
					string arguments = string.Format(CultureInfo.InvariantCulture, options.ExternalSignArgs, tmpFilename);

					// Start the exe-signing-tool
					try
					{
						var psi = new ProcessStartInfo
						{
							FileName = fileName,
							Arguments = arguments,
							UseShellExecute = false
						};

						Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Launching '{0} {1}'.", fileName, arguments));

						Process proc = Process.Start(psi);
						// The timeout is given in seconds; for example 60 waits up to 60000
						// milliseconds.
						if (!proc.WaitForExit(options.ExternalSignTimeout * 1000))
						{
							throw ExceptionHelper.InvalidOperation("Launch of '{0} {1}' timed out.", fileName, arguments);
						}
						if (proc.ExitCode != 0)
						{
							throw ExceptionHelper.InvalidOperation("Launch of '{0} {1}' failed with exit code {2}.", fileName, arguments, proc.ExitCode);
						}
					}
					catch (Win32Exception x)
					{
						// Win32Exception is thrown when the tool cannot be started at all, for
						// example when the executable is not found.
						throw ExceptionHelper.InvalidOperation("Failed to launch '{0} {1}' error code {2}. {3}", fileName, arguments, x.NativeErrorCode.ToString(CultureInfo.InvariantCulture), x.ToString());
					}

					// Rename the temp-named, now signed, cab-file to our destination name
					File.Move(tmpFilename, origFilename);

					// With an external tool the built-in signer is skipped entirely.
					return;
				}

				var fileSigner = new FileSigner();

				fileSigner.FileName = filePath;

				// Without a certificate file the local certificate parameters are used; an empty
				// password is passed as null.
				if (string.IsNullOrEmpty(options.CertificateFile))
				{
					fileSigner.Load(options.LocalCertificateParameters);
				}
				else
				{
					if (!string.IsNullOrEmpty(options.DecryptedCertificatePassword))
					{
						fileSigner.Load(options.CertificateFile, options.DecryptedCertificatePassword);
					}
					else
					{
						fileSigner.Load(options.CertificateFile, null);
					}
				}

				if (!string.IsNullOrEmpty(options.SignDescription))
				{
					fileSigner.Description = options.SignDescription;
				}

				fileSigner.UseSha256 = options.UseSha256;

				fileSigner.Sign();

				// Timestamping happens after signing, because it needs an existing signature.
				if (!string.IsNullOrEmpty(options.TimestampUri))
				{
					fileSigner.Timestamp(options.TimestampUri);
				}
			}
		}

		/// <summary>
		/// Separates the metadata files from the data files and will create a new PackageFile object for each data file.
		/// All data files will be added to the <see cref="Files"/> collection.
		/// </summary>
		/// <param name="metadata">The metadata of the contained files.</param>
		protected void Expand(List<FileMetadata> metadata)
		{
			// The same paths can exist many times...
			var files = new Dictionary<string, FileMetadata>();
			foreach (FileMetadata fmd in metadata)
			{
				// A duplicate target path replaces the earlier entry, so the last metadata for a
				// path is kept.
				files[fmd.TargetRelativePath] = fmd;
			}

			// Each expansion unpacks into its own GUID-named folder under the temp path; Dispose
			// deletes it.
			string unpackTarget = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			unpackedDirectory = new DirectoryInfo(unpackTarget);

			Extract(filePath, unpackTarget);

			foreach (string file in Directory.GetFiles(unpackTarget, "*.*", SearchOption.AllDirectories))
			{
				// Strips the unpack folder and its separator to get the path relative to the
				// archive root.
				string afp = file.Substring(unpackTarget.Length + 1);

				PackagedFile pfile;

				if (files.TryGetValue(afp, out FileMetadata md))
				{
					if (md is AssemblyMetadata ami)
					{
						pfile = new PackagedAssembly(ami, file);
					}
					else
					{
						pfile = new PackagedFile(md, file, true);
					}
				}
				else
				{
					// Files with no matching metadata entry still become packaged files, described
					// by their relative path only.
					pfile = new PackagedFile(file, afp);
				}

				this.files.Add(pfile);
			}
		}

		/// <summary>
		/// Adds a packaged file to the list.
		/// </summary>
		/// <param name="file">The packaged file to add.</param>
		private void AddFile(PackagedFile file)
		{
			Robustness.ValidateArgumentNotNull("file", file);

			// Duplicates are skipped by PackagedFile equality, so adding the same file twice keeps
			// one entry.
			if (!files.Contains(file))
			{
				files.Add(file);
			}
		}

		/// <inheritdoc cref="Dispose()"/>
		/// <param name="disposing">Determines whether resources should be freed.</param>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (unpackedDirectory != null)
				{
					InternalIOUtilities.TryDeleteFolder(unpackedDirectory.FullName, true);
				}

				if (!string.IsNullOrEmpty(filePath))
				{
					InternalIOUtilities.TryDeleteFile(filePath);
				}
			}
		}

		/// <summary>
		/// Extracts an archive file's contents to the specified target path.
		/// </summary>
		/// <param name="file">The full path to the archive file to expand.</param>
		/// <param name="targetPath">The path where the archive file will be expanded into.</param>
		protected abstract void Extract(string file, string targetPath);
		protected abstract ArchiveCreator GetArchiveCreator(CompressionLevel zipCompressionLevel, CabCompressionLevel cabCompressionLevel);

		#endregion Methods
	}
}
