using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Deployment
{
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Shared;

	/// <summary>
	/// Represents a deployment package.
	/// </summary>
	internal class Package : IDisposable
	{
		/// <summary>
		/// Entry names inside the outer package zip. Load and Save must agree on these exactly,
		/// since Load finds each part by this name.
		/// </summary>
		private const string MetadataZipEntry = "Metadata.xml";

		private const string ContentsZipDir = "Contents";
		private const string ConfigurationFilesZipDir = "ConfigurationFiles";
		/// <summary>
		/// Its presence on load turns checksum generation back on, so a loaded package keeps the
		/// setting when saved again.
		/// </summary>
		private const string ChecksumZipEntry = ("SHA256SUMS");
		/// <summary>
		/// Empty marker entry: only its presence matters, and Load maps it back to the
		/// EltenoModule flag.
		/// </summary>
		private const string EltenoModuleEntry = ("EltenoModule");

		private bool isDisposed;
		private readonly PackageMetadata metadata;
		private readonly List<PackagedFile> files = new List<PackagedFile>();
		private ArchiveFile archive;
		private bool outputArchives;
		private SigningOptions signingOptions;
		private Stream contentStream;
		private CompressionLevel zipCompressionLevel = CompressionLevel.Fastest;
		private CabCompressionLevel cabCompressionLevel = CabCompressionLevel.Normal;
		private bool generateChecksum;
		private string originalFilePath;
		private readonly ValidationResult validationResult;
		private bool eltenoModule;
		private bool saveModuleUnpacked;
		private string pathToModuleFolder;

		#region Public API

		/// <summary>
		///  Initializes a new instance of <see cref="Package"/>.
		/// </summary>
		/// <param name="packageName"> The name of the package. The file name can be a maximum of 32 characters.</param>
		/// <param name="version"> Version of the package.</param>
		public Package(string packageName, string version)
			: this(packageName, version, false, CabCompressionLevel.Normal, CompressionLevel.Fastest) { }

		/// <summary>
		///  Initializes a new instance of <see cref="Package"/>.
		/// </summary>
		/// <param name="packageName"> The name of the package. The file name can be a maximum of 32 characters.</param>
		/// <param name="version"> Version of the package.</param>
		/// <param name="cabCompressionLevel">The compression level used when compressing the assemblies to a cab archive.</param>
		/// <param name="zipCompressionLevel">The compression level used when compressing the assemblies to a zip archive.</param>
		public Package(
			string packageName,
			string version,
			CabCompressionLevel cabCompressionLevel,
			CompressionLevel zipCompressionLevel)
			: this(packageName, version, false, cabCompressionLevel, zipCompressionLevel)
		{ }

		/// <summary>
		/// Initializes a new instance of <see cref="Package"/>.
		/// </summary>
		/// <param name="packageName"> The name of the package. The file name can be a maximum of 32 characters.</param>
		/// <param name="version"> Version of the package.</param>
		/// <param name="createZipArchive">If true, a Zip archive will be created; otherwise, a CAB archive.</param>
		/// <param name="cabCompressionLevel">The compression level used when compressing the assemblies to a cab archive.</param>
		/// <param name="zipCompressionLevel">The compression level used when compressing the assemblies to a zip archive.</param>
		public Package(
			string packageName,
			string version,
			bool createZipArchive,
			CabCompressionLevel cabCompressionLevel,
			CompressionLevel zipCompressionLevel)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("packageName", packageName);
			Robustness.ValidateArgumentNotNullOrEmptyString("version", version);

			//The archive is always output when saving a package, however
			//when not needed, it is filtered out in Metadata serialization.
			outputArchives = true;
			metadata = new PackageMetadata();
			Name = packageName;
			Version = version;

			this.cabCompressionLevel = cabCompressionLevel;
			this.zipCompressionLevel = zipCompressionLevel;
			// The archive takes the package name, so Name must already be set here; later renames
			// of the package do not rename the archive.
			archive = createZipArchive ? (ArchiveFile)new ZipFile(Name) : new CabinetFile(Name);
			//Ensure the metadata has the same name as the cab.
			metadata.ArchiveName = archive.Name;
			metadata.ArchiveIsZip = createZipArchive;
			validationResult = new ValidationResult();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="Package"/> from existing metadata.
		/// </summary>
		/// <param name="metadata">The package metadata.</param>
		internal Package(PackageMetadata metadata)
		{
			// This path leaves archive null and outputArchives false. Load sets both afterwards,
			// depending on whether the package holds a contents archive.
			this.metadata = metadata;
			validationResult = new ValidationResult();
		}

		/// <summary>
		/// Gets or sets the name of the package. The file name can be a maximum of 32 characters.
		/// </summary>
		public string Name
		{
			get
			{
				ValidateNotDisposed();
				return metadata.Name;
			}
			set
			{
				// Round-trips the name through ASCII, so any non-ASCII character comes back as a
				// substitute and the comparison fails. A null value throws in GetBytes before the
				// null check below runs.
				if (Encoding.ASCII.GetString(Encoding.Convert(Encoding.Unicode, Encoding.ASCII,
					Encoding.Unicode.GetBytes(value))) != value)
					throw new ArgumentException("Package name cannot contain unicode characters.");
				ValidateNotDisposed();
				Robustness.ValidateArgumentNotNullOrEmptyString("Name value", value);

				metadata.Name = value;
			}
		}

		/// <summary>
		/// Gets or sets the version of the package.
		/// </summary>
		public string Version
		{
			get
			{
				ValidateNotDisposed();
				return metadata.Version;
			}
			set
			{
				ValidateNotDisposed();
				// Null or empty falls back to "1.0" instead of throwing, unlike Name.
				if (string.IsNullOrEmpty(value)) metadata.Version = "1.0";
				else metadata.Version = value;
			}
		}

		/// <summary>
		/// Gets the unique ID for the current package instance. Note that this ID is a random GUID that gets 
		/// created when a package is saved to disk.
		/// </summary>
		public Guid InstanceId
		{
			get
			{
				ValidateNotDisposed();
				if (string.IsNullOrEmpty(metadata.InstanceId)) return Guid.Empty;
				// The Guid constructor throws FormatException if the stored string is not a valid
				// GUID.
				return new Guid(metadata.InstanceId);
			}
		}


		/// <summary>
		/// Gets the unique ID of the package type. This value is a random GUID that stays the same for all 
		/// packages of the same type, i.e. has the same name and version number, and typically is the same throughout 
		/// the whole development cycle of a package.
		/// </summary>
		public Guid SeriesId
		{
			get
			{
				ValidateNotDisposed();
				if (string.IsNullOrEmpty(metadata.SeriesId)) return Guid.Empty;
				return new Guid(metadata.SeriesId);
			}
			set
			{
				// No disposed check here, unlike the getter. Setting Guid.Empty stores a non-empty
				// all-zero string, so Save will not replace it with a new GUID.
				metadata.SeriesId = value.ToString();
			}
		}

		/// <summary>
		/// Gets the time when the package content was last modified.
		/// </summary>
		public DateTime LastModified
		{
			get
			{
				ValidateNotDisposed();
				return metadata.LastModified;
			}
		}

		/// <summary>
		/// Gets the validation results that are generated when adding files to this packaage. This instance and 
		/// the results will be reset whenever the package content is modified.
		/// </summary>
		public ValidationResult ValidationResult
		{
			get { return validationResult; }
		}

		/// <summary>
		/// Gets or sets whether this package should be installed as a Elteno Module, i.e., as a complete ZIP archive.
		/// </summary>
		[Obsolete("'Elteno Module' is obsolete, use 'Elteno Package' instead.")]
		public bool EltenoModule
		{
			get { return eltenoModule; }
			set { eltenoModule = value; }
		}

		#endregion

		#region Internal

		internal bool IsDisposed
		{
			get { return isDisposed; }
		}

		internal SigningOptions SigningOptions
		{
			set { signingOptions = value; }
		}

		internal CompressionLevel ZipCompressionLevel
		{
			get { return zipCompressionLevel; }
			set { zipCompressionLevel = value; }
		}

		internal CabCompressionLevel CabCompressionLevel
		{
			get { return cabCompressionLevel; }
			set { cabCompressionLevel = value; }
		}

		internal PackageMetadata Metadata
		{
			get { return metadata; }
		}

		internal ArchiveFile Archive
		{
			get { return archive; }
		}

		internal bool OutputArchives
		{
			get { return outputArchives; }
			set
			{
				outputArchives = value;
				//ensure the archive in the metadata has been reset/provided properly.
				if (!value) Metadata.ArchiveName = null;
				else if (archive != null) metadata.ArchiveName = archive.Name;
			}
		}

		internal bool GenerateChecksum
		{
			get { return generateChecksum; }
			set { generateChecksum = value; }
		}

		internal string OriginalFilePath
		{
			get { return originalFilePath; }
			set { originalFilePath = value; }
		}

		internal bool SaveModuleUnpacked
		{
			get { return saveModuleUnpacked; }
			set { saveModuleUnpacked = value; }
		}

		internal string PathToModuleFolder
		{
			get { return pathToModuleFolder; }
			set { pathToModuleFolder = value; }
		}

		internal string BaseFolder { get; set; }

		/// <summary>
		/// Loads a package from file.
		/// </summary>
		/// <param name="filePath">The file path of the package.</param>
		/// <returns>The loaded package</returns>
		public static Package Load(string filePath)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			Package package = null;
			// package cannot be null after this block, because Load(Stream) either returns a
			// package or throws.
			using (var stream = File.OpenRead(filePath))
				package = Load(stream);

			package.OriginalFilePath = filePath;

			return package;
		}

		/// <summary>
		/// Loads a package from a stream.
		/// <para>If the stream does not support seeking, the stream will be loaded in memory, which could be a problem with big files.</para>
		/// </summary>
		/// <param name="fileStream">A stream containing the serialized package.</param>
		/// <param name="cacheStream">Specifies whether the stream should trigger a refill or be pre-cached.</param>
		/// <returns>The loaded package</returns>
		public static Package Load(Stream fileStream, bool cacheStream)
		{
			if (cacheStream)
			{
				// Two in-memory copies are kept. One is read and closed by the zip reader, and the
				// other is kept as contentStream so an unmodified Save can write the original
				// bytes back unchanged.
				Stream contentStreamCopy = new MemoryStream();

				var fileStreamCopy = new MemoryStream();
				fileStream.CopyTo(fileStreamCopy);
				fileStreamCopy.Seek(0, SeekOrigin.Begin);
				fileStreamCopy.CopyTo(contentStreamCopy);
				contentStreamCopy.Seek(0, SeekOrigin.Begin);

				fileStreamCopy.Seek(0, SeekOrigin.Begin);

				var package = Load(fileStreamCopy);
				package.contentStream = contentStreamCopy;
				return package;
			}

			else return Load(fileStream);
		}

		/// <summary>
		/// Loads a package from a stream, without any caching.
		/// </summary>
		/// <param name="fileStream">A stream containing the serialized package.</param>
		/// <returns>The loaded package</returns>
		public static Package Load(Stream fileStream)
		{
			Robustness.ValidateArgumentNotNull("fileStream", fileStream);

			ZipReader zip = null;
			try
			{
				// The zip reader needs to seek, so streams that cannot seek are buffered fully in
				// memory first.
				if (!fileStream.CanSeek)
				{
					//Web streams understandably do not support seeking. We must cache the zip to memory.
					MemoryStream memoryStream = new MemoryStream();
					fileStream.CopyTo(memoryStream);
					memoryStream.Seek(0, SeekOrigin.Begin);
					zip = new ZipReader(memoryStream);
				}
				else zip = new ZipReader(fileStream);

				//Get metadata from zip file.
				Stream metadataStream = zip.Stream4Entry(MetadataZipEntry);
				PackageMetadata metadata = PackageMetadata.Read(metadataStream);
				metadataStream.Close();

				Package package = new Package(metadata);
				string archiveName = metadata.ArchiveName;

				#region Get archive from zip file

				// The metadata stream variable is reused for every entry. A null result means the
				// entry is missing, which selects the separate-files layout below.
				metadataStream = zip.Stream4Entry(Path.Combine(ContentsZipDir, archiveName));

				if (metadataStream != null)
				{
					//An archive was provided.
					package.outputArchives = true;
					ArchiveFile archive = null;
					if (metadata.ArchiveIsZip)
						archive = new ZipFile(archiveName, metadataStream,
							new List<FileMetadata>(metadata.GetFilesAndAssemblies()));
					else
						archive = new CabinetFile(archiveName, metadataStream,
							new List<FileMetadata>(metadata.GetFilesAndAssemblies()));

					foreach (PackagedFile file in archive.Files)
					{
						package.files.Add(file);
						// Only the first module.xml found is loaded, and only if the metadata did
						// not already carry a client module.
						if (file.Metadata.TargetRelativePath == "module.xml" && package.Metadata.ClientModule == null)
						{
							package.Metadata.ClientModule = ClientModule.Load(file.FilePath);
						}
					}

					package.archive = archive;
				}
				else
				{
					//Each file is provided separately.
					package.outputArchives = false;
					foreach (FileMetadata fileMetadata in metadata.GetFilesAndAssemblies())
					{
						// Path.Combine uses the platform separator, so entry lookup depends on the
						// zip reader accepting backslash names. The stream may be null if the
						// entry is missing.
						metadataStream =
							zip.Stream4Entry(Path.Combine(ContentsZipDir, fileMetadata.TargetRelativePath));
						PackagedFile file = null;
						var assemblyMetadata = fileMetadata as AssemblyMetadata;
						if (assemblyMetadata != null)
							file = new PackagedAssembly(assemblyMetadata, metadataStream);
						else
							file = new PackagedFile(fileMetadata, metadataStream);
						package.files.Add(file);
					}
				}

				#endregion

				#region generate checksum

				metadataStream = zip.Stream4Entry(ChecksumZipEntry);
				if (metadataStream != null)
				{
					package.GenerateChecksum = true;
				}

				#endregion


				#region elteno module marker file

				metadataStream = zip.Stream4Entry(EltenoModuleEntry);
				if (metadataStream != null)
				{
#pragma warning disable CS0618
					package.EltenoModule = true;
#pragma warning restore CS0618
				}

				#endregion


				package.UpdateMetadata();

				return package;
			}
			catch (ZipException ex)
			{
				// Catch order matters. The specific exceptions must come before the general
				// Exception, or every failure would be reported as "Unable to read the file."
				throw new FileReadException("The file is not recognized as a valid package file.", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw new FileReadException(
					"The package format is not supported in this version of Package Builder.", ex);
			}
			catch (Exception ex)
			{
				throw new FileReadException("Unable to read the file.", ex);
			}
			finally
			{
				if (zip != null) zip.Close();
			}
		}

		/// <summary>
		/// Saves this package to file, with the same compression settings as used to load the package.
		/// </summary>
		/// <param name="filePath"></param>
		public void Save(string filePath)
		{
			ValidateNotDisposed();

			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			using (FileStream fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write))
			{
				// Always saved as modified, so a new InstanceId and LastModified are stamped and
				// any cached content stream is bypassed.
				Save(fileStream, true);
			}
		}

		/// <summary>
		/// Adds a file to this package.
		/// </summary>
		/// <param name="filePath">The file path of the file to add to the package.</param>
		/// <param name="targetRelativePath">Specifies how the file should be added to the package, in a relative path form.</param>
		/// <returns>A <see cref="PackagedFile"/> instance, representing the newly-added file.</returns>
		public PackagedFile AddFile(string filePath, string targetRelativePath)
		{
			ValidateNotDisposed();

			PackagedFile file = CreatePackagedFile(filePath);
			IncludeFileInPackage(file, targetRelativePath);

			if (Path.GetFileName(targetRelativePath) == "module.xml")
			{
				Metadata.ClientModule = ClientModule.Load(filePath);
			}

			return file;
		}

		/// <summary>
		/// Adds an assembly to this package.
		/// </summary>
		/// <param name="filePath">The file path of the assembly file to add to the package.</param>
		/// <param name="targetRelativePath">Specifies how the assembly should be added to the package, in a relative path form.</param>
		/// <param name="assemblyReflector">The assembly reflector to use in the analysis of the assembly.</param>
		/// <param name="assemblyList">A list of presave assemblies. This list is only populate when a package is pre saved.</param>
		/// <param name="noValidation">A flag whether or not the validation should be skipped.</param>
		/// <returns>A <see cref="PackagedAssembly"/> instance, representing the newly-added assembly.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="filePath"/> is null.</exception>
		public PackagedAssembly AddAssembly(string filePath, string targetRelativePath,
			AssemblyReflector assemblyReflector, List<string[]> assemblyList = null, bool noValidation = false)
		{
			ValidateNotDisposed();

			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			PackagedAssembly assembly = CreatePackagedAssembly(filePath, assemblyReflector, assemblyList, noValidation);
			IncludeFileInPackage(assembly, targetRelativePath);

			return assembly;
		}

		/// <summary>
		/// Adds an assembly to this package.
		/// </summary>
		/// <param name="filePath">The file path of the assembly file to add to the package.</param>
		/// <param name="fileDescription">Contains the target relative path and whether to exclude the file from the modules file.</param>
		/// <param name="assemblyReflector">The assembly reflector to use in the analysis of the assembly.</param>
		/// <param name="assemblyList">A list of presave assemblies. This list is only populate when a package is pre saved.</param>
		/// <returns></returns>
		public PackagedAssembly AddAssembly(string filePath, PackageFileDescription fileDescription,
			AssemblyReflector assemblyReflector, List<string[]> assemblyList = null)
		{
			ValidateNotDisposed();

			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			PackagedAssembly assembly = CreatePackagedAssembly(filePath, assemblyReflector, assemblyList,
				fileDescription.NoValidation);

			if (fileDescription.ExcludeFromModulesFile)
			{
				assembly.Metadata.ExcludeFromModulesFile = true;
			}

			IncludeFileInPackage(assembly, fileDescription.TargetRelativePath);

			return assembly;
		}


		/// <summary>
		/// Adds a file or assembly to this package. It is the caller's responsibility to check whether a file is an assembly or a non-assembly file.
		/// </summary>
		/// <param name="filePath"> The file path of the file or file to add to the package.</param>
		/// <param name="assemblyReflector">The assembly reflector to use in the analysis of the assembly.</param>
		/// <returns> The <see cref="PackagedFile"/>Packaged File representing the file or assembly added to the 
		/// package. This can in fact be a <see cref="PackagedAssembly"/>Packaged Assembly and the caller should then cast the <see cref="PackagedFile"/>Packaged File to the desired type
		/// .</returns>
		public PackagedFile AddFileOrAssembly(string filePath, AssemblyReflector assemblyReflector)
		{
			return AddFileOrAssembly(filePath, string.Empty, assemblyReflector);
		}

		/// <summary> 
		/// Adds a file or assembly to this package. It is the caller's responsibility to check whether a file is an assembly or a non-assembly file.
		/// Note that the behaviour of this method is slightly different from the other methods since it will add the file to the package root.
		/// From a deployment perspective, this method is used mainly to add modules.
		/// </summary>
		/// <param name="filePath"> The file path of the file or file to add to the package.</param>
		/// <param name="relativePath"> The relative path specifying where the file should be placed.</param>
		/// <param name="assemblyReflector">The assembly reflector to use in the analysis of the assembly.</param>
		/// <returns> The <see cref="PackagedFile"/>Packaged File representing the file or assembly added to the 
		/// package. This can in fact be a <see cref="PackagedAssembly"/>Packaged Assembly and the caller should then cast the <see cref="PackagedFile"/>Packaged File to the desired type
		/// .</returns>
		public PackagedFile AddFileOrAssembly(string filePath, string relativePath, AssemblyReflector assemblyReflector)
		{
			ValidateNotDisposed();

			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			var file = CreatePackagedFileOrAssembly(filePath, assemblyReflector);

			// An empty relativePath keeps whatever target path the packaged file chose itself.
			if (relativePath.Length != 0)
				file.Metadata.TargetRelativePath = relativePath;
			// Rejects duplicates before adding. The new file is disposed because the caller never
			// gets a reference to it.
			if (metadata.Contains(file.Metadata.TargetRelativePath))
			{
				file.Dispose();
				throw new ArgumentException(Localization.Format("Package already contains a file at '{0}'.",
					file.Metadata.TargetRelativePath));
			}

			files.Add(file);

			UpdateMetadata();

			return file;
		}

		/// <summary>
		/// Removes a file or assembly from this package.
		/// </summary>
		/// <param name="file"></param>
		/// <returns> True if the packaged file (or assembly) was successfully removed from the package.</returns>
		public bool RemoveFile(PackagedFile file)
		{
			ValidateNotDisposed();

			Robustness.ValidateArgumentNotNull("file", file);
			if (files.Remove(file))
			{
				file.Dispose();
				UpdateMetadata();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets a list containing the files and assemblies currently added to this package together with additional information about the files.
		/// </summary>
		/// <returns>A read-only collection of packaged files.</returns>
		public ReadOnlyCollection<PackagedFile> GetFiles()
		{
			ValidateNotDisposed();

			return files.AsReadOnly();
		}

		/// <summary>
		/// Returns a read-only collection of the <see cref="AddInMetadata"/> defined in this <see cref="Package"/>.
		/// </summary>
		/// <returns></returns>
		public List<AddInMetadata> GetAddIns()
		{
			ValidateNotDisposed();

			List<AddInMetadata> addIns = new List<AddInMetadata>();
			ForeachAssembly(pa =>
			{
				if (pa.Metadata.AddIns != null) addIns.AddRange(pa.Metadata.AddIns);
			});

			return addIns;
		}

		/// <summary>
		/// Returns a read-only collection of the <see cref="LicenseMetadata"/> defined in this <see cref="Package"/>.
		/// </summary>
		/// <returns></returns>
		public ReadOnlyCollection<LicenseMetadata> GetLicenses()
		{
			ValidateNotDisposed();

			List<LicenseMetadata> licenses = new List<LicenseMetadata>();
			ForeachAssembly(pa =>
			{
				if (pa.Metadata.Licenses != null) licenses.AddRange(pa.Metadata.Licenses);
			});

			return licenses.AsReadOnly();
		}

		/// <summary>
		/// Releases the files and the archive held by this package.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns the string representation of the package metadata.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Metadata.ToString();
		}

		#endregion

		#region Save

		internal PackageInfo GetPackageInfo()
		{
			var info = new PackageInfo();
			info.Name = Name;
			info.Version = Version;
			// "HH" is the 24-hour clock. For example, 01:00 formats as "01" and 13:00 as "13".
			info.ModifiedDate = LastModified.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
			info.SerieID = SeriesId.ToString(null, CultureInfo.InvariantCulture);
			info.PackageID = InstanceId.ToString();
			return info;
		}

		internal void Save(Stream fileStream, bool isModified)
		{
			ValidateNotDisposed();

			Robustness.ValidateArgumentNotNull("fileStream", fileStream);

			UpdateMetadata();
			// The match is exact and case-sensitive, while UpdateMetadata excludes any path ending
			// in module.xml, ignoring case. So "sub/module.xml" is kept out of the metadata but is
			// not found here.
			var targetPackageModuleFile = GetEntryWithTargetRelativePath("module.xml");

			if (targetPackageModuleFile == null)
			{
				// Can be packaged without a module.xml.
				if (Metadata.PackageType.HasClientModule)
				{
					throw ExceptionHelper.InvalidOperation(
						"Attempt to save package {0} without a '{1}' file.",
						Name,
						"module.xml");
				}
			}
			else ClientModule.Load(targetPackageModuleFile.FilePath).Validate();

			// A modified package gets a fresh identity. An unmodified package loaded with caching
			// is copied byte for byte and returns early, so the steps below are skipped.
			if (isModified)
			{
				metadata.LastModified = DateTime.Now;
				metadata.InstanceId = Guid.NewGuid().ToString();
			}

			else if (contentStream != null)
			{
				// The package is not modified, so we can just save the package content as is
				contentStream.CopyTo(fileStream);
				fileStream.Flush();
				// This closes the caller's stream, which the non-cached path does not do.
				fileStream.Close();
				return;
			}

			if (string.IsNullOrEmpty(metadata.InstanceId))
				metadata.InstanceId = Guid.NewGuid().ToString();
			if (string.IsNullOrEmpty(metadata.SeriesId))
				metadata.SeriesId = Guid.NewGuid().ToString();

			// Package up the files...
			if (outputArchives)
			{
				//Package up the archive.
				archive.Save(this);
				// Only cab archives are signed; zip archives are saved as they are.
				if (!Metadata.ArchiveIsZip) archive.Sign(signingOptions);
			}
			SHA256 checksumSha256 = null;
			StringBuilder StringBuilder = new StringBuilder();
			if (generateChecksum)
				checksumSha256 = SHA256.Create();
			// Every entry is written through this writer, which is disposed at the end of the
			// block. Each entry stream must be closed before the next Stream4Entry call.
			using (ZipWriter zipWriter = new ZipWriter(fileStream, zipCompressionLevel))
			{
				Stream archiveStream = zipWriter.Stream4Entry(MetadataZipEntry);

				metadata.Write(archiveStream);

				archiveStream.Close();

				if (generateChecksum)
				{
					using (var sr = new MemoryStream())
					{
						// The metadata is serialized a second time to hash it, so the hash matches
						// the entry above only if Write is deterministic.
						metadata.Write(sr);
						sr.Position = 0;
						if (checksumSha256 != null)
							StringBuilder.Append(BitConverter.ToString(checksumSha256.ComputeHash(sr)).ToLowerInvariant().ReplaceOrdinal("-", string.Empty));
						StringBuilder.Append(" *");
						StringBuilder.AppendLine(MetadataZipEntry);
					}
				}

				if (outputArchives)
				{
					archiveStream = zipWriter.Stream4Entry(Path.Combine(ContentsZipDir, archive.Name));
					archive.CopyContentsTo(archiveStream);
					archiveStream.Close();
					if (targetPackageModuleFile != null)
					{
						archiveStream = zipWriter.Stream4Entry("module.xml");
						targetPackageModuleFile.CopyContentsTo(archiveStream);
						archiveStream.Close();
						if (generateChecksum)
						{
							using (var sr = new MemoryStream())
							{
								targetPackageModuleFile.CopyContentsTo(sr);
								sr.Position = 0;
								if (checksumSha256 != null)
									StringBuilder.Append(BitConverter.ToString(checksumSha256.ComputeHash(sr)).ToLowerInvariant().ReplaceOrdinal("-", string.Empty));
								StringBuilder.Append(" *");
								StringBuilder.AppendLine("module.xml");
							}
						}
					}

					if (generateChecksum)
					{
						// Reassigns the caller's fileStream variable, and the using block disposes
						// this file stream afterwards. The zip writer keeps its own reference to
						// the original stream, so its output is unaffected.
						using (fileStream = new FileStream(archive.FilePath, FileMode.Open, FileAccess.Read))
						{
							fileStream.Position = 0;
							StringBuilder.Append(BitConverter.ToString(checksumSha256.ComputeHash(fileStream)).ToLowerInvariant().ReplaceOrdinal("-", string.Empty));
							StringBuilder.Append(" *");
							StringBuilder.Append(ContentsZipDir);
							StringBuilder.Append('/');
							StringBuilder.AppendLine(archive.Name);
						}
					}


					// The archive is disposed right after it is copied in, so saving the same
					// instance again with outputArchives set works on a disposed archive.
					archive.Dispose();
				}
				else
				{
					foreach (PackagedFile packagedFile in files)
					{
						archiveStream =
							zipWriter.Stream4Entry(Path.Combine(ContentsZipDir,
								packagedFile.Metadata.TargetRelativePath));
						packagedFile.CopyContentsTo(archiveStream);
						archiveStream.Close();

						if (generateChecksum)
						{
							using (var sr = new MemoryStream())
							{
								packagedFile.CopyContentsTo(sr);
								sr.Position = 0;
								if (checksumSha256 != null)
									StringBuilder.Append(BitConverter.ToString(checksumSha256.ComputeHash(sr)).ToLowerInvariant().ReplaceOrdinal("-", string.Empty));
								StringBuilder.Append(" *");
								StringBuilder.Append(ContentsZipDir);
								StringBuilder.Append('/');
								// Zip paths in the checksum list use forward slashes whatever the
								// platform separator is.
								StringBuilder.AppendLine(packagedFile.Metadata.TargetRelativePath.Replace('\\', '/'));
							}
						}

					}
				}


				var clientModuleMetadata = Metadata.ClientModule;
				if (clientModuleMetadata != null && clientModuleMetadata.ConfigurationFiles.Count > 0)
				{
					// The match is exact and case-sensitive against TargetRelativePath. A
					// configuration file is also written under Contents, or into the archive, so
					// it appears twice.
					var configurationFilesNeeded = new HashSet<string>();
					configurationFilesNeeded.AddRange(clientModuleMetadata.ConfigurationFiles);

					foreach (PackagedFile packagedFile in files)
					{
						if (configurationFilesNeeded.Contains(packagedFile.Metadata.TargetRelativePath))
						{
							archiveStream =
								zipWriter.Stream4Entry(Path.Combine(ConfigurationFilesZipDir, packagedFile.Metadata.TargetRelativePath));
							packagedFile.CopyContentsTo(archiveStream);
							archiveStream.Close();

							if (generateChecksum)
							{
								using (var sr = new MemoryStream())
								{
									packagedFile.CopyContentsTo(sr);
									sr.Position = 0;
									if (checksumSha256 != null)
										StringBuilder.Append(BitConverter.ToString(checksumSha256.ComputeHash(sr)).ToLowerInvariant().ReplaceOrdinal("-", string.Empty));
									StringBuilder.Append(" *");
									StringBuilder.Append(ConfigurationFilesZipDir);
									StringBuilder.Append('/');
									StringBuilder.AppendLine(packagedFile.Metadata.TargetRelativePath.Replace('\\', '/'));
								}
							}
						}
					}
				}

				if (generateChecksum)
				{
					// Encoding.Default is the system ANSI code page, so the checksum file bytes
					// depend on the machine.
					using (var sr = new MemoryStream(Encoding.Default.GetBytes(StringBuilder.ToString())))
					{
						archiveStream = zipWriter.Stream4Entry(ChecksumZipEntry);
						sr.CopyTo(archiveStream);
						archiveStream.Close();
					}
				}

				if (eltenoModule)
				{
					using (var sr = new MemoryStream(Encoding.Default.GetBytes(StringBuilder.ToString())))
					{
						archiveStream = zipWriter.Stream4Entry(EltenoModuleEntry);
						archiveStream.Close();
					}
				}
			}

			if (saveModuleUnpacked)
			{
				// A null folder is mapped to the empty string, so Directory.Exists returns false
				// and nothing is unpacked.
				if (Directory.Exists(pathToModuleFolder ?? String.Empty))
				{
					if (targetPackageModuleFile != null)
					{
						// Path.GetFullPath throws if BaseFolder is null, so BaseFolder must be set
						// whenever unpacking runs.
						var base2 = Path.GetFullPath(BaseFolder);
						var extendedName = Name + "_" + Version;
						DirectoryInfo newly = Directory.CreateDirectory(Path.Combine(pathToModuleFolder, extendedName));
						foreach (var pkgfile in files)
						{
							var fileNAmeMayBeReltive = pkgfile.Metadata.TargetRelativePath;
							// Resolves the path under the versioned folder and throws if ".." or a
							// rooted path would escape it.
							var targetFilePath = GetPathInsideFolder(newly.FullName, fileNAmeMayBeReltive);
							var Path = System.IO.Path.GetDirectoryName(fileNAmeMayBeReltive);
							if (!string.IsNullOrEmpty(Path))
							{
								Directory.CreateDirectory(System.IO.Path.Combine(newly.FullName, Path));
							}

							using (var outStream = System.IO.File.Open(targetFilePath,
								FileMode.Create,
								FileAccess.Write,
								FileShare.None))
							{
								pkgfile.CopyContentsTo(outStream);
							}
						}
					}
				}
			}

			// The hasher is not disposed if an exception is thrown earlier in Save.
			if (checksumSha256 != null)
				checksumSha256.Dispose();
		}

		#endregion

		#region Non-public methods

		internal void UpdateMetadata()
		{
			//Update the file list in the metadata.
			metadata.Files.Clear();
			metadata.Assemblies.Clear();
			foreach (PackagedFile file in GetFiles())
			{
				//Never put module.xml in the package metadata.
				if (file.Metadata.TargetRelativePath.EndsWith("module.xml", StringComparison.InvariantCultureIgnoreCase))
					continue;

				if (file is PackagedAssembly)
					metadata.Assemblies.Add(((PackagedAssembly)file).Metadata);
				else
					metadata.Files.Add(file.Metadata);
			}

			//Update archive name.
			if (outputArchives && archive != null) metadata.ArchiveName = archive.Name;
			else metadata.ArchiveName = null;
		}

		internal Set<AssemblyReferenceMetadata> GetReferences()
		{
			ValidateNotDisposed();

			Set<AssemblyReferenceMetadata> refs = new Set<AssemblyReferenceMetadata>();

			ForeachAssembly(pa =>
			{
				pa.Metadata.AddReferencesTo(refs);
			});

			return refs;
		}

		/// <summary>
		/// The Dispose method of the .NET Framework Design Pattern.
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			//Pattern 1 of .NET Dispose Pattern.
			if (disposing && !isDisposed)
			{
				// Files are disposed before the list is cleared. The archive is also disposed,
				// even if Save already disposed it.
				foreach (PackagedFile file in GetFiles()) file.Dispose();
				files.Clear();
				if (archive != null) archive.Dispose();

				//Set flag
				isDisposed = true;
			}
		}
		#endregion

		#region private

		private static PackagedFile CreatePackagedFile(string filePath)
		{
			Robustness.ValidateArgumentNotNull("filePath", filePath);

			return new PackagedFile(filePath);
		}

		private PackagedFile CreatePackagedFileOrAssembly(string filePath, AssemblyReflector reflector)
		{
			Robustness.ValidateArgumentNotNull("filePath", filePath);

			PackagedFile packagedFile;
			// Without a reflector, or for non-assembly extensions, the file is added as a plain
			// file.
			if (reflector != null && AssemblyReflector.HasAssemblyExtension(filePath))
			{
				try
				{
					packagedFile = CreatePackagedAssembly(filePath, reflector);
				}
				catch (InvalidOperationException)
				{
					packagedFile = CreatePackagedFile(filePath);
				}
			}
			else packagedFile = CreatePackagedFile(filePath);

			return packagedFile;
		}

		private PackagedAssembly CreatePackagedAssembly(string filePath, AssemblyReflector reflector,
			List<string[]> assemblyList = null, bool noValidation = false)
		{
			Robustness.ValidateArgumentNotNull("filePath", filePath);
			Robustness.ValidateArgumentNotNull("reflector", reflector);

			Set<AssemblyName> unresolved = new Set<AssemblyName>();
			List<string> unresTypeRef;
			
			var assemblyMetadata = reflector.Analyze(filePath, unresolved, out unresTypeRef, assemblyList, noValidation);
				
			//Whoever said analyze assembly never returns null?
			if (assemblyMetadata == null)
				throw ExceptionHelper.InvalidOperation(
					"Cannot create assembly from file {0}. The file is not a valid .NET assembly.",
					filePath);

			if (unresolved.Count > 0)
			{
				foreach (AssemblyName unresolvedName in unresolved)
				{
					validationResult.ReportPotentialMissingReferenceIssue(Path.GetFileNameWithoutExtension(filePath), unresolvedName.Name, Localization.FormatInvariant(
							"Assembly '{0}' has unresolved references to {1}",
							filePath,
							unresolvedName.FullName));
				}
			}

			if (unresTypeRef.Count > 0)
			{
				validationResult.ReportIssue("Assembly '{0}' has unresolved type references:", filePath);
				foreach (string ur in unresTypeRef)
				{
					validationResult.ReportIssue("  {0}", ur);
				}
				// The empty issue marks the end of this assembly's block of indented entries.
				validationResult.ReportIssue(string.Empty);
			}

			return new PackagedAssembly(assemblyMetadata, filePath);
		}

		private static string GetPathInsideFolder(string folder, string relativePath)
		{
			var root = Path.GetFullPath(folder);
			// The trailing separator stops a sibling folder with the same prefix from passing the
			// check. For example, root "C:\m\" rejects "C:\m2\x".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				root += Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
			// The comparison ignores case, matching Windows file system semantics.
			if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
				throw ExceptionHelper.InvalidOperation(
					"The file '{0}' is located outside the module folder.",
					relativePath);
			return fullPath;
		}

		private void ValidateNotDisposed()
		{
			if (isDisposed)
				throw new InvalidOperationException(Localization.Format("Package is disposed."));
		}

		private PackagedFile GetEntryWithTargetRelativePath(string targetRelativePath)
		{
			foreach (var file in files)
			{
				if (file.Metadata.TargetRelativePath == targetRelativePath) return file;
			}

			return null;
		}

		private void ForeachAssembly(Action<PackagedAssembly> action)
		{
			foreach (PackagedFile file in files)
			{
				var assembly = file as PackagedAssembly;
				if (assembly != null)
					action(assembly);
			}
		}

		private void IncludeFileInPackage(PackagedFile file, string targetRelativePath)
		{
			file.Metadata.TargetRelativePath = targetRelativePath;
			// The duplicate check uses the metadata lists, which never hold module.xml entries, so
			// a second module.xml is not rejected here.
			if (metadata.Contains(file.Metadata.TargetRelativePath))
			{
				file.Dispose();
				throw new ArgumentException(
					Localization.Format("Package already contains a file at '{0}'.",
						file.Metadata.TargetRelativePath));
			}

			files.Add(file);

			UpdateMetadata();
		}
		#endregion
	}
}
