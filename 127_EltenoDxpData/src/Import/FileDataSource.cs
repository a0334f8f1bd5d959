using Elteno.Dxp.Data.Access;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// Represents a data source reading a file. This is the base class for all import cartridges reading files.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceCompatibilityFieldAdded( 25, 0, "isUploadedFile", typeof(bool) )]
	[PersistenceCompatibilityFieldRemoved( 31, 0, "isUploadedFile", typeof(bool) )]
	[PersistenceCompatibilityFieldAdded( 31, 0, "uploadedFileName", typeof(string) )]
	[PersistenceCompatibilityFieldRemoved( 56, 0, "DataStreamOriginDescription", typeof(string) )]
	[PersistenceVersion( 56, 0 )]
	public abstract class FileDataSource : DataSource {
		private readonly List<String> additionalFilePaths;
		private String filePath;
		private String uploadedFileName;
		private Boolean dataOriginIsStream;
		private Boolean isDataFromClipboard;

		[NonSerialized]
		private IFileHandle fileHandle;
		
		/// <summary>
		/// This is overridden by derived classes to say whether the data source requires a password.
		/// </summary>
		internal abstract Boolean PassWordRequired { get; }

		/// <summary>
		/// Returns the textual description of the file type with which this data source is associated.
		/// For example, &quot;Excel file&quot; could be returned from an <see cref="ExcelDataSource"/>.
		/// </summary>
		[Protected]
		internal abstract String FileTypeDescription { get; }

		internal abstract override DataSourceNode GetDataOverviewDataSourceNode ();


		/// <summary>
		/// Root directory for temporary files stored by this instance of Elteno.Dxp.Data.dll.
		/// </summary>
		private static readonly String baseDirectory = InternalIOUtilities.InitSubTempDirectoryWithCleanup(TempFolderTypes.Data.ToString(), null);

		/// <summary>
		/// List of temporary files created by the data source that must be removed when its garbage collected.
		/// </summary>
		[NonSerialized]
		private List<TemporaryFileName> tempFiles = new List<TemporaryFileName>();



		/// <summary>
		/// Creates an empty data source which is not connected to a specific file.
		/// If Connect is called this way, this data source will throw an ImportException. Derived classes should
		/// make sure to be prepared to handle such a situation - for example return a TableInterpreter indicating
		/// that no table could be loaded.
		/// </summary>
		[Protected]
		internal FileDataSource() {
			this.additionalFilePaths = new List<string>();
			this.uploadedFileName = null;
		}

		/// <summary>
		/// Creates a data source connected to the specified file.
		/// </summary>
		/// <param name="filePath">The path of the main file to load from.</param>
		/// <param name="additionalFilePaths">A list of paths to additional files that might be necessary when loading data from the main file. This depends on the file type and the file being used. This can be for instance a table schema file or a extension file.</param>
		[Protected]
		internal FileDataSource(String filePath, params String[] additionalFilePaths)
			: this(new LocalFileHandle(filePath)) {
			// The handle constructor runs first. It already reads filePath, so this check happens
			// after that chaining.
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			if (!File.Exists(filePath)) {
				throw new ImportException(Localization.FormatInvariant("File not found: {0}", filePath));
			}

			if (additionalFilePaths != null) {
				foreach (String additionalFile in additionalFilePaths) {
					this.additionalFilePaths.Add(additionalFile);
				}
			}
		}

		/// <summary>
		/// Creates a data source connected to the specified stream. A temporary file will be created
		/// to contain the data from the stream.
		/// </summary>
		/// <param name="stream">The stream to load from.</param>
		/// <param name="additionalStreams">A list of streams to additional data that might be necessary when loading data from the main stream. This depends on the file type and the file being used. This can be for instance a table schema file or an extension file.</param>
		[Protected]
		internal FileDataSource(Stream stream, params Stream[] additionalStreams)
			: this() {
			Robustness.ValidateArgumentNotNull ("stream", stream);

			// The stream is copied to a temp file immediately, and the file's lifetime is tied to
			// this instance through tempFiles.
			this.filePath = CreatePrivateTempFile (stream);
			this.dataOriginIsStream = true; // From constructor signature: Stream.

			if (additionalStreams != null) {
				foreach (Stream additionalStream in additionalStreams) {
					this.additionalFilePaths.Add(CreatePrivateTempFile(additionalStream));
				}
			}
		}

		/// <summary>
		/// Creates a data source connected to the specified file handle.
		/// The file handle can reference a locally accessible file, a file on the server or an uploaded stream.
		/// </summary>
		/// <param name="fileHandle">A handle to the file to connect to.</param>
		[Protected]
		internal FileDataSource(IFileHandle fileHandle) : this() {
			this.fileHandle = fileHandle;
			this.filePath = fileHandle.FilePath;
			if (fileHandle.IsUploadedFile) {
				this.uploadedFileName = fileHandle.FileName;
			}
		}

		/// <summary>
		/// The temp file list is copied, so the clone owns its own list while sharing the same
		/// TemporaryFileName entries. The file handle is shared by reference.
		/// </summary>
		internal override DataSource Clone() {
			FileDataSource clone = (FileDataSource)base.Clone();
			clone.dataOriginIsStream = this.dataOriginIsStream;
			clone.isDataFromClipboard = this.isDataFromClipboard;
			clone.tempFiles = new List<TemporaryFileName>( tempFiles);
			clone.fileHandle = this.fileHandle;
			return clone;
		}

		internal override DataCachingBehavior GetDefaultCachingBehavior( IServiceProvider serviceProvider) {
			// Stream, clipboard-style and uploaded sources have no original to relink, so their
			// data must be embedded.
			if (!IsLinkable) {
				return DataCachingBehavior.Embedded;
			}

			DataImportSettings settings = serviceProvider.GetService<DataImportSettings>();
			if (this.PassWordRequired) {
				return settings.DefaultPasswordProtectedFileDataSourceCachingBehavior;
			} else {
				return settings.DefaultFileDataSourceCachingBehavior;
			}
		}

		internal override void BeforeConnectCore( DataSourcePromptMode promptMode, DataLoadSettings loadSettings) {
			this.InitializeFilePath(promptMode, loadSettings);
		}

		/// <summary>
		/// Gets or sets a value indicating if the file should be read out of main process or not.
		/// This is <see langword="true"/> by default, unless special applications settings exist.
		/// </summary>
		[Protected]
		internal override Boolean LoadOutOfProcess {
			get {
				if (!base.LoadOutOfProcess) {
					return false;
				}

				// Returning false here keeps an uninitialized or cancelled source from being sent
				// out of process.
				if (this.filePath == null) {
					// A file data source always has a filePath but it might be un-initialized, loading
					// the file inprocess when a user has tried to cancel will mess up stuff.
					return false;
				}

				// Paths inside any excepted folder in application settings are always read in
				// process.
				return !ValidateFilePath.IsInsideAny(this.filePath, Settings.Default.LoadOutOfProcessExceptedFilePaths.Cast<string>());
			}
		}

		/// <summary>
		/// Ensures that the destination <see cref="FilePath"/> property is initialized when connecting to a data source from a 
		/// different DXP file.
		/// </summary>
		/// <param name="promptMode">The prompt mode.</param>
		/// <param name="loadSettings">The default load settings.</param>
		private void InitializeFilePath(DataSourcePromptMode promptMode, DataLoadSettings loadSettings) {
			// The origin of an uploaded file should always be initialized with a valid original file path when saving 
			// the data origin. Normally it is only changed by the user, never directly set to an invalid path.
			if (this.uploadedFileName != null || (this.fileHandle != null && this.fileHandle.IsUploadedFile)) {
				return;
			}

			// The file path might not be initialized at all, if that is the case do not resolve.
			if (string.IsNullOrEmpty(this.FilePathInternal)) {
				throw new ImportException("File path not initialized.");
			}

			// If the file does not exist, look for similarly named files in same location as the analysis file file.
			if (!File.Exists(this.FilePathInternal)) {
				IDocumentManager documentManager = loadSettings.DocumentManager;
				
				// If the analysis is not unsaved, figure out the analysis path.
				string resolvedFilePath = string.Empty;
				bool foundRelativePath = false;
				string documentPath = string.Empty;
				// A sibling file can only be looked for when the analysis itself is saved on disk.
				// For an unsaved analysis, documentPath stays empty.
				if (documentManager != null && documentManager.DocumentOrigin.OriginType == DocumentLocationType.DiskFile) {
					documentPath = documentManager.DocumentOrigin.Path;
					if (TryFindRelativePath(documentPath, this.FilePathInternal, out resolvedFilePath)) {
						foundRelativePath = true;
					}
				}

				// Check if prompting is allowed.
				if (!loadSettings.PromptService.IsPromptingAllowed || promptMode == DataSourcePromptMode.None) {
					if (foundRelativePath) {
						this.FilePath = resolvedFilePath;
					}

					// No prompting allowed, fallback to normal behaviour.
					return;
				}

				// Check if there is a stored resolve path operation for this type of file.
				HashSet<MissingFileOperation> missingFileOperations = loadSettings.SameForAllMissingFileOperation;

				// First check Use same location as DXP-file, because the file might have moved together with the analysis.
				if (missingFileOperations.Contains(MissingFileOperation.SamePathAsAnalysis) && foundRelativePath) {
					this.FilePath = resolvedFilePath;
					ValidateFilePath.Validate(this.FilePath);
					return;
				}

				// Check if the user has decided previously to keep the existing data.
				if (missingFileOperations.Contains(MissingFileOperation.UseSourceData) && loadSettings.CanTryLoad) {
					throw new KeepExistingDataException();
				}

				// Check if the user has decided previously to keep the existing data.
				if (missingFileOperations.Contains(MissingFileOperation.UseTopLevelData) && loadSettings.HasTopLevelData) {
					throw new KeepExistingDataException();
				}

				// Check if the user has decided previously to load empty data.
				if (missingFileOperations.Contains(MissingFileOperation.LoadEmptyData)) {
					throw new LoadEmptyDataException();
				}

				bool existingData = loadSettings.CanTryLoad;

				// Check if prompting service is allowed if we should prompt the user.
				IPromptUserService promptUserService = loadSettings.PromptUserService;
				// When the user cannot be asked, a missing file is an error only if there is
				// existing data to fall back on. Otherwise it returns quietly, keeping the missing
				// path.
				if (promptUserService == null || !promptUserService.CanPrompt(typeof (MissingFile))) {
					if (existingData) {
						throw new FileNotFoundException(Localization.FormatInvariant("Could not find file '{0}'", this.FilePath), this.FilePath);
					} else {
						return;
					}
				}

				// Prompt user for a path to a new location.
				MissingFile missingFile = new MissingFile(this.filePath, documentPath, resolvedFilePath, loadSettings.CanLoadEmpty,
					existingData, loadSettings.HasTopLevelData, loadSettings.EnableApplyToAllMissing);
				PromptResult promptResult = loadSettings.PromptService.Prompt(missingFile);
				// Cancel ends the whole connect with an exception rather than a return, so the
				// caller stops loading.
				if (promptResult == PromptResult.Cancel) {
					throw new PromptCanceledException();
				}

				// Records the choice before acting on it, so later missing files in the same load
				// reuse it without prompting.
				if (missingFile.SameForAll) {
					loadSettings.SameForAllMissingFileOperation.Add(missingFile.Operation);
				}

				// User selected to keep existing data.
				if (missingFile.Operation == MissingFileOperation.UseSourceData || missingFile.Operation == MissingFileOperation.UseTopLevelData) {
					throw new KeepExistingDataException();
				}

				// User selected to load empty data.
				if (missingFile.Operation == MissingFileOperation.LoadEmptyData) {
					throw new LoadEmptyDataException();
				}

				// User added file path, store it.
				this.FilePath = missingFile.FilePath;
			}

			// Check if target file is a valid path according to file handling policies. 
			ValidateFilePath.Validate(this.FilePathInternal);

			if (this.additionalFilePaths != null) {
				foreach (String additionalFile in this.additionalFilePaths) {
					ValidateFilePath.Validate(additionalFile);
				}
			}
		}

		/// <summary>
		/// Gets a string representing the modification of the loaded data that can be set as the name of the DataTable when loading. If no
		/// strong candidate is available this method will return null.
		/// </summary>
		public override String DocumentTitle {
			get {
				if (this.DataOriginIsStream) {
					return string.Empty;
				}
				// uploadedFileName takes precedence because filePath may be a temp copy with a
				// generated name.
				return System.IO.Path.GetFileNameWithoutExtension(this.uploadedFileName) ?? System.IO.Path.GetFileNameWithoutExtension(this.filePath);
			}
		}
 
		/// <summary>
		/// Gets a value indicating whether this data source can be connected to so that there is a link to the original underlying data.
		/// Failing to connect to an importer containing a non-linkable data source will result in an exception on most platforms.
		/// </summary>
		/// <value><see langword="true"/> if this data source can be connected to so that there is a link to the original underlying data; otherwise, <see langword="false"/>.</value>
		public override Boolean IsLinkable {
			[ApiVersion("2.0")]
			get {
				// A source is linkable only for a plain path: not stream data and not an uploaded
				// file.
				return !this.dataOriginIsStream && this.uploadedFileName == null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the data origin is a stream.
		/// </summary>
		/// <value><see langword="true"/> if the data source origin is a stream; otherwise, <see langword="false"/>.</value>
		public Boolean DataOriginIsStream {
			[ApiVersion("2.0")]
			get {
				return this.dataOriginIsStream;
			}
		}

		/// <summary>
		/// Gets or sets the path to the main file. FilePath is null when the DataSource is not linkable.
		/// </summary>
		public String FilePath {
			[ApiVersion("2.0")]
			get {
				// Callers see null for stream and uploaded sources; FilePathInternal still exposes
				// the temp or stale path.
				if ( !this.IsLinkable) {
					return null;
				}
				return this.filePath;
			}
			
			[ApiVersion("2.0")]
			set {
				this.filePath = value;
				this.dataOriginIsStream = false;
				this.uploadedFileName = null;
			}
		}
		
		/// <summary>
		/// Same as FilePath, but returns the value even if the DataSource is not linkable.
		/// </summary>
		internal String FilePathInternal {
			get {return this.filePath;}
		}

		
		/// <summary>
		/// Gets or sets the name of the uploaded file.
		/// </summary>
		internal String UploadedFileName {
			get {return this.uploadedFileName;}
			set {this.uploadedFileName = value;}
		}

		/// <summary>
		/// Gets the file name.
		/// </summary>
		internal String FileName {
			get { 
		        return System.IO.Path.GetFileName(this.uploadedFileName) ?? System.IO.Path.GetFileName(this.filePath);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the data source origin is coming from the clipboard.
		/// </summary>
		internal Boolean IsDataFromClipboard {
			get { return this.isDataFromClipboard; }
			set { this.isDataFromClipboard = value; }
		}

		/// <summary>
		/// Gets additional path to files.
		/// </summary>
		internal IList<String> AdditionalFilePaths {
			get {
				return new List<string>(this.additionalFilePaths);
			}
		}

		/// <summary>
		/// Generates data history, a human readable log of changes to a datatable by the user.
		/// </summary>
		/// <param name="builder">The datahistory builder where details can be added.</param>
		[ApiVersion("2.1.0")]
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder) {
			if (!IsDataFromClipboard) {
				string sourceDescription = String.Empty;
				string fileLocation = String.Empty;
				if (DataOriginIsStream) {
					sourceDescription = Resources.DataTableHistory_DataFromStream;
				} else if (!String.IsNullOrWhiteSpace(UploadedFileName)) {
					sourceDescription = Resources.DataTableHistory_UploadedFileSourceDescription;
					fileLocation = PathUtilities.GetDisplayFileName(uploadedFileName); 
				} else if (!String.IsNullOrWhiteSpace(FilePath)) {
					sourceDescription = Resources.DataTableHistory_FileSourceDescription;
					fileLocation = FilePath;
				} 

				builder.AddDetail(Resources.DataTableHistory_Source, sourceDescription);
				builder.AddDetail(Resources.DataTableHistory_Type, FileTypeDescription);
				if (!String.IsNullOrWhiteSpace(fileLocation)) {
					builder.AddDetail(Resources.DataTableHistory_FileLocationDescription, fileLocation);
				}
			}
		}

		/// <summary>
		/// Clipboard is checked first, because clipboard data may also come through a stream.
		/// </summary>
		internal override DataOrigin CreateOrigin() {
			bool isCustomDataSource = this.IsCustomDataSource;

			if (this.IsDataFromClipboard) {
				return FileDataOrigin.Clipboard(this.GetType(), DateTime.Now, isCustomDataSource);
			}
			
			if (this.DataOriginIsStream) {
				return FileDataOrigin.Stream(this.GetType(), DateTime.Now, isCustomDataSource);
			} 
			else if (!String.IsNullOrWhiteSpace(UploadedFileName)) {
				return FileDataOrigin.Uploaded(GetType(), DateTime.Now, uploadedFileName, isCustomDataSource);
				
			}
			else if (!String.IsNullOrWhiteSpace(this.FilePath)) {
				return FileDataOrigin.Path(this.GetType(), this.FilePath, isCustomDataSource);
			}

			// Reached when none of the origins apply, for example a path that is empty or
			// whitespace.
			throw ExceptionHelper.InvalidOperation("Unexpected file datasource origin");
		}

		internal override bool TryGetSourceInfo(out string sourceInfo) {
			if (this.IsDataFromClipboard) {
				sourceInfo = Resources.Clipboard;
				return true;
			}
			else sourceInfo = this.FilePath;
			return !String.IsNullOrEmpty(sourceInfo);
		}

		internal override bool TryGetMruListItem(out MRUListItem mruListItem) {
			if (String.IsNullOrEmpty(this.FilePath) ||
				this.IsDataFromClipboard ||
				InternalIOUtilities.IsEltenoTempFile(this.FilePath)) {
				mruListItem = null;
				return false;
			}

			mruListItem = new MRUListFileItem(this.FilePath);
			return true;
		}

		/// <summary>
		/// Gets the title used for displaying the original import location.
		/// </summary>
		/// <returns>The title.</returns>
		[Protected]
		internal String GetDisplayName() {
			if (DataOriginIsStream) {
				return Resources.DataTableHistory_DataFromStream;
			} else if (!String.IsNullOrWhiteSpace(this.UploadedFileName)) {
				return PathUtilities.GetDisplayFileName(this.UploadedFileName);
			} else {
				return PathUtilities.GetDisplayFileName(this.FilePath);
			}
		}

		#region Persistence Constructor

		/// <summary>
		/// Creates a new instance of the FileDataSource class used when deserializing this type.
		/// </summary>
		/// <param name="info">The serialization info to use when deserializing this object.</param>
		/// <param name="context">The serialization context to use when deserializing this object.</param>
		[ApiVersion("2.0")]
		protected FileDataSource( SerializationInfo info, StreamingContext context) : base(info, context) {
			this.tempFiles = new List<TemporaryFileName>();
			
			this.filePath = (String)info.GetValue("FilePath", typeof(String));
			this.isDataFromClipboard = info.GetBoolean("IsDataFromClipboard");
			this.dataOriginIsStream = info.GetBoolean("DataOriginIsStream");
			this.additionalFilePaths = (List<string>)info.GetValue("AdditionalFilePaths", typeof(List<string>));

			PersistenceVersionAttribute flag;
			// The persisted version decides which uploaded-file field exists: none up to 24.0, a
			// boolean "isUploadedFile" up to 30.0, and the "uploadedFileName" string from 31.0 on.
			// If no version is found, flag stays null and the newest layout is read.
			context.TryGetPersistedVersion( info, typeof(FileDataSource), out flag );
			if( flag != null && flag.IsLessThanOrEqual(24, 0) ) {
				this.uploadedFileName = null;
			}
			else if( flag != null && flag.IsLessThanOrEqual(30, 0) ) {
				bool isUploadedFile = info.GetBoolean ("isUploadedFile");
				// Only a flag was saved in that layout, so the name is rebuilt from filePath. This
				// runs after deserialization completes, not inside the constructor.
				DeserializationContext.AddPostDeserializationCallback(context, () => {
					this.uploadedFileName = isUploadedFile ? PathUtilities.GetDisplayFileName(this.filePath) : null;
				});
			} else {
				this.uploadedFileName = info.GetString("uploadedFileName");
			}

		}

		#endregion

		#region Persistence GetObjectData

		/// <summary>
		/// Gets object data from the FileDataSource used when serializing this type.
		/// </summary>
		/// <param name="info">The serialization info to use when serializing this object.</param>
		/// <param name="context">The serialization context to use when serializing this object.</param>
		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			
			info.AddValue("FilePath", this.filePath, typeof(String));
			info.AddValue("IsDataFromClipboard", this.isDataFromClipboard);
			info.AddValue("DataOriginIsStream", dataOriginIsStream);
			info.AddValue("AdditionalFilePaths", this.additionalFilePaths);

			PersistenceVersionAttribute version = context.GetPersistingVersion();
			// Writes the field layout the target version expects, mirroring the read side. Saving
			// for 30.0 or earlier keeps only whether a name was set, so the name itself is lost.
			if (version.IsLessThanOrEqual(30, 0) ) {
				info.AddValue("isUploadedFile", UploadedFileName != null);
			}
			else if( version.IsGreaterThanOrEqual(31, 0) ) {
				info.AddValue("uploadedFileName", this.uploadedFileName, typeof(String) );
			}
			// Versions before 56.0 still expect this field, so an empty value is written to
			// satisfy them.
			if (version.IsLessThan(56, 0)) {
				info.AddValue("DataStreamOriginDescription", string.Empty, typeof(string));
			}
		}

		#endregion

		#region Public API

		/// <summary>
		/// Creates a temporary file based on the specified stream. Is used by FileDataSources that require a local
		/// file as input, such as <see cref="TextFileDataSource"/>.
		/// </summary>
		/// <param name="stream">Stream to use as source for the temproary file.</param>
		/// <returns>A full path and name of the temporary file that has been created and written with content from <paramref name="stream"/>.</returns>
		[ApiVersion("2.0")]
		public static String CreateTempFile(Stream stream) {
			// The temp file is placed in the shared per-assembly temp directory. Whoever calls
			// this owns the file's deletion; only CreatePrivateTempFile ties it to an instance.
			String file = ProductConstants.GetTempFileName(baseDirectory, "tfd");
			FileStream filestream = File.OpenWrite(file);
			
			stream.CopyTo( filestream );

			filestream.Close();
			// Closes the caller's stream as well, so it cannot be reused after this call.
			stream.Close();
			
			return file;
		}

		/// <summary>
		/// Creates a temporary file based on the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>System.String.</returns>
		internal String CreatePrivateTempFile(Stream stream) {
			string result = CreateTempFile(stream);
			this.tempFiles.Add(new TemporaryFileName(result));
			return result;
		}

		/// <summary>
		/// Opens the file in the FilePath property and returns it as a <see cref="FileStream"/>.
		/// </summary>
		/// <returns>A file stream, never <see langword="null"/>.</returns>
		/// <exception cref="Elteno.Dxp.Data.Exceptions.ImportException">The file could not be opened or accessed.</exception>
		[ApiVersion("2.0")]
		protected FileStream OpenFileStream() {
			// An uploaded handle has no readable local path. Its content is copied to a private
			// temp file, which is deleted with this instance, and filePath is repointed to that
			// copy on every call.
			if (this.fileHandle != null && this.fileHandle.IsUploadedFile) {
				this.filePath = CreatePrivateTempFile(this.fileHandle.OpenRead());
			}
			return OpenFileStream(this.filePath);
		}

		/// <summary>
		/// Get a new Stream to the original underlying data.
		/// Attempting to open the stream may fail, so wrap in a try or using clause.
		/// </summary>
		/// <returns>The stream.</returns>
		[Protected]
		internal Stream OpenStream() {
			if ( this.fileHandle != null ) {
				try {
					return this.fileHandle.OpenRead();
				}
				catch (FileNotFoundException exception) when (fileHandle.FilePath != null) {
					exception.SetUserMessage(Localization.Format(Resources.Trail_FileNotFound, this.fileHandle.FilePath), true);
					throw;
				}
				catch (DirectoryNotFoundException exception) when (fileHandle.FilePath != null) {
					exception.SetUserMessage(Localization.Format(Resources.Trail_FileNotFound, this.fileHandle.FilePath), true);
					throw;
				}
			}
			return OpenFileStream(this.filePath);
		}

		/// <summary>
		/// Open file.
		/// </summary>
		/// <param name="file">File to open.</param>
		/// <param name="deleteFileOnClose">If <see langword="true"/> then delete the file when stream is closed.</param>
		/// <returns>FileStream if successfully open file.</returns>
		[DebuggerNonUserCode]
		internal static FileStream OpenFileStream(string file, bool deleteFileOnClose = false) {
			// First tries to open with read-only sharing. If that fails with an IOException, for
			// example because another process holds the file for writing, the code below retries
			// with ReadWrite sharing.
			try {
				if (!deleteFileOnClose ) {
					return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				else {
					return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
				}
			}
			catch (FileNotFoundException ex) {
				ex.SetUserMessage(Localization.Format(Resources.Trail_FileNotFound, file), true);
				throw;
			}
			catch (DirectoryNotFoundException ex) {
				ex.SetUserMessage(Localization.Format(Resources.Trail_FileNotFound, file), true);
				throw;
			}
			catch (IOException) {
				if (!deleteFileOnClose) {
					return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				// If out of process import is performed we need to make sure to open the file 
				// with FileOptions.DeleteOnClose so that the file is removed after the import is done.

				try {
					return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
				}
				catch (IOException) {
					// If DeleteOnClose cannot be honoured, the file is still opened without it, so
					// it is not removed on close.
					try {
						return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
					}
					catch (IOException) {
						return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					}
				}
			}
		}

		#endregion

		#region Public API (touching *.dll)
		/// <summary>
		/// Copies settings from the specified data source.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		internal override void CopySettings(DataSource dataSource) {
			base.CopySettings(dataSource);

			FileDataSource dataSourceFile = dataSource as FileDataSource;
			if (dataSourceFile != null) {
				this.filePath = dataSourceFile.filePath;
				this.dataOriginIsStream = dataSourceFile.dataOriginIsStream;
				this.isDataFromClipboard = dataSourceFile.isDataFromClipboard;
				this.uploadedFileName = dataSourceFile.uploadedFileName;
			}
		}

		/// <summary>
		/// Try to locate and find a similar relative path according to resolve path policy.
		/// </summary>
		/// <param name="dxpFilePath">DXP file path.</param>
		/// <param name="fileDataSourcePath">File data source target file path.</param>
		/// <param name="resolvedPath">Resolved path if operation succeeded.</param>
		/// <returns>True if successfully resolved path.</returns>
		private static bool TryFindRelativePath(string dxpFilePath, string fileDataSourcePath,out String resolvedPath) {
			// Get location of the DXP file.
			string dxpFilePathDirectory = Path.GetDirectoryName(dxpFilePath);

			// Get filename of file data manager.
			string fileDataSourceFilename = Path.GetFileName(InternalIOUtilities.ToLinuxSafePath(fileDataSourcePath));

			// Look in same directory as DXP.
			string tryDxpDirectory = Path.Combine(dxpFilePathDirectory, fileDataSourceFilename);
			if (File.Exists(tryDxpDirectory)) {
				resolvedPath = tryDxpDirectory;
				return true;
			}

			resolvedPath = null;
			return false;
		}

		#endregion
	}

	/// <summary>
	/// A document file that creates a data source from a physical file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FileDataSourceDocumentFile : IDocumentFile {
		private FileDataSourceFactory dataSourceFactory;
		private int formatMatch;
		private IFileHandle fileHandle;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileDataSourceDocumentFile"/> class.
		/// </summary>
		/// <param name="dataSourceFactory">The data source factory.</param>
		/// <param name="fileHandle">The file handle.</param>
		/// <param name="match">The file format match.</param>
		public FileDataSourceDocumentFile(FileDataSourceFactory dataSourceFactory, IFileHandle fileHandle, int match) {
			this.dataSourceFactory = dataSourceFactory;
			this.fileHandle = fileHandle;
			this.formatMatch = match;
		}

		/// <summary>
		/// Gets the type of this document.
		/// </summary>
		public DocumentTypes DocumentType {
			get { return DocumentTypes.Data; }
		}

		/// <summary>
		/// Gets the title of this document.
		/// </summary>
		public string DocumentTitle {
			get { return this.fileHandle.FileName; }
		}

		/// <summary>
		/// Gets the file format match.
		/// </summary>
		public int FileFormatMatch {
			get { return this.formatMatch; }
		}

		/// <summary>
		/// Gets the file handle.
		/// </summary>
		public IFileHandle FileHandle {get { return this.fileHandle; }}

		/// <summary>
		/// Returns a DataSource opened from the physical file.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		/// <returns>This method returns an instance of the FileDataSource class.</returns>
		public object GetDocument(IServiceProvider serviceProvider) {
			return this.dataSourceFactory.Create(this.fileHandle);
		}

		/// <summary>
		/// Does nothing - required by interface.
		/// </summary>
		public void Dispose() {}
	}

	/// <summary>
	/// A document file reader that open data sources from physical files.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FileDataSourceDocumentFileReader : IDocumentFileReader {
		private readonly FileDataSourceFactory dataSourceFactory;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileDataSourceDocumentFileReader"/> class.
		/// </summary>
		/// <param name="dataSourceFactory">The data source factory.</param>
		public FileDataSourceDocumentFileReader(FileDataSourceFactory dataSourceFactory) {
			this.dataSourceFactory = dataSourceFactory;
		}

		/// <summary>
		/// Returns a document file stream that can be accessed from within the scope of this class.
		/// </summary>
		/// <param name="fileHandle">The file name with path and extension.</param>
		/// <returns>This method returns a document file stream that can be accessed from within the scope of this class.</returns>
		public IDocumentFile Open(IFileHandle fileHandle) {
			return new FileDataSourceDocumentFile(this.dataSourceFactory, fileHandle, this.GetFileFormatMatch(fileHandle));
		}

		/// <summary>
		/// Returns the format match between the file stream and this factory.
		/// </summary>
		/// <param name="fileHandle">The file stream that is being examined.</param>
		/// <returns>This method returns the format match between the file stream and this factory.</returns>
		public int GetFileFormatMatch(IFileHandle fileHandle) {
			return this.dataSourceFactory.GetFileFormatMatch(fileHandle);
		}

		/// <summary>
		/// Returns an array with the supported file extensions.
		/// The semicolon-separated string should from left to right include:
		/// - The extension without period.
		/// - A description of the file extension.
		/// - A semicolon-separated list of CompressionType names.
		/// </summary>
		/// <returns>An array containing the supported file extensions.</returns>
		public SupportedFileExtension[] SupportedFileExtensions() {
			IList<SupportedFileExtension> fileExtensions = this.dataSourceFactory.SupportedFileExtensions;
			SupportedFileExtension[] array = new SupportedFileExtension[fileExtensions.Count];
			fileExtensions.CopyTo(array, 0);

			return array;
		}

		/// <summary>
		/// Gets the type of documents this reader can handle.
		/// </summary>
		public DocumentTypes DocumentType {
			get { return DocumentTypes.Data; }
		}

		/// <summary>
		/// Returns true if the cartridge is licensed within the current deployment.
		/// </summary>
		/// <param name="licenseManager">The license manager.</param>
		/// <returns>Returns a boolean indicating whether this data source factory has a license to create data sources.</returns>
		public bool IsLicensed(Elteno.Dxp.Framework.License.LicenseManager licenseManager) {
			return this.dataSourceFactory.IsLicensed(licenseManager);
		}

		/// <summary>
		/// Returns whether this reader is available in the web client.
		/// </summary>
		/// <returns><see langword="true"/> if available, <see langword="false"/> otherwise.</returns>
		public bool IsAvailableInWebClient() {
			return this.dataSourceFactory.CanCreateDataSourceInWebClient();
		}
	}

	/// <summary>
	/// A factory for data sources that are backed by files in the file system. 
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class FileDataSourceFactory : DataSourceFactory {
		/// <summary>
		/// No match at all.
		/// </summary>
		internal const int FileFormatNoMatch = 0;

		/// <summary>
		/// A decent match (better than no match at all).
		/// </summary>
		internal const int FileFormatDecentMatch = 50;

		/// <summary>
		/// Perfect match (only a seriously broken file would stop this from being matching).
		/// If several cartridges have match the same file equally well, it is not possible to say which one is intended and a prompt is shown
		/// for the user to choose.
		/// </summary>
		internal const int FileFormatPerfectMatch = 90;

		/// <summary>
		/// The exclusive match. If a file is not only highly but perfectly suitable for one specific file reader it can have this match strength.
		/// No prompt or other file readers will be checked, just this one.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal const int FileFormatExclusiveMatch = 110;
		
		/// <summary>
		/// Gets the type of file.
		/// </summary>
		/// <value>The type of file.</value>
		internal abstract IList<SupportedFileExtension> SupportedFileExtensions { get; }

		/// <summary>
		/// Creates a file data source connected to the specified file handle.
		/// </summary>
		/// <returns>A file data source.</returns>
		internal abstract FileDataSource Create(IFileHandle fileHandle);

		/// <summary>
		/// Gets an match indicator of the demanded file format.
		/// This is to inform Elteno.Dxp.Data.DLL if a file matches the DataSource format.
		/// A value of <see cref="FileDataSourceFactory.FileFormatPerfectMatch"/> would suggest a perfect match within requsted DataSource format i.e. the file extension matches the
		/// file extension(s) supported by this DataSource.
		/// 
		/// Any match values above 0 will affect import dialogs, so for large importers with common file extensions
		/// (like the textfile importer) <see cref="FileDataSourceFactory.FileFormatDecentMatch"/> should be the highest match given
		/// as long as the file is not completely invalid. 
		/// 
		/// <see cref="FileDataSourceFactory.FileFormatExclusiveMatch"/> is the upper limit of the range and disables all prompting and other import settings as the
		/// importer is only given this file to import.
		/// </summary>
		/// <param name="fileName">File name extension or path to match.</param>
		/// <returns>The number of points that the file matches the file format of this data source, ranging from <see cref="FileDataSourceFactory.FileFormatNoMatch"/> to <see cref="FileDataSourceFactory.FileFormatExclusiveMatch"/>.</returns>
		[ApiVersion("2.0")]
		protected abstract Int32 GetFileFormatMatchCore(String fileName);

		/// <summary>
		/// Initializes a new instance of the <see cref="FileDataSourceFactory"/> class.
		/// </summary>
		/// <param name="typeId">The permanent type identifier for the file data source. This identifier is used when saving data source references.</param>
		/// <param name="dataSourceType">The type of file data source this factory creates.</param>
		/// <param name="requiredLicenses">The licensed features that must be present to be able to use this file data source.</param>
		[DoNotUseOutsideAssembly]
		internal FileDataSourceFactory(TypeIdentifier typeId, Type dataSourceType, params ILicensedFeature[] requiredLicenses)
			: base(typeId, dataSourceType, requiredLicenses) {
		}

		/// <summary>
		/// Returns an match indicator of a demanded file format for the specified file extension.
		/// </summary>
		/// <param name="fileHandle">File handle to match.</param>
		/// <returns>The number of points that the file matches the file format of this data source, ranging from <see cref="FileDataSourceFactory.FileFormatNoMatch"/> to <see cref="FileDataSourceFactory.FileFormatExclusiveMatch"/>.</returns>
		internal Int32 GetFileFormatMatch(IFileHandle fileHandle) {
			return GetFileFormatMatchCore(fileHandle.FileName, fileHandle.OpenRead);
		}

		internal virtual Int32 GetFileFormatMatchCore(String fileName, Func<Stream> read) {
			// Readers score a local file path, so even local handles are copied to a temp file
			// first. The copy is always deleted afterwards.
			string tempFile = InternalIOUtilities.WriteToTempfile(fileName, read);
			try {
				return this.GetFileFormatMatchCore(tempFile);
			}
			finally {
				InternalIOUtilities.TryDeleteFile(tempFile);
			}
		}

		internal static FileDataSource CreateFromTempFile(IFileHandle fileHandle, Func<String, FileDataSource> factory) {
			FileDataSource result;
			// Uploaded content is materialized to a temp file. The upload name is set after
			// FilePath, because the setter clears it.
			if (fileHandle.IsUploadedFile) {
				var file = InternalIOUtilities.WriteToTempfile(fileHandle.FileName, fileHandle.OpenRead);
				result = factory(file);
				result.FilePath = file;
				result.UploadedFileName = fileHandle.FileName;
			}
			else {
				result = factory(fileHandle.FilePath);
				result.FilePath = fileHandle.FilePath;
			}
			return result;
		}
	}

	/// <summary>
	/// A factory for creating file data sources.
	/// </summary>
	/// <typeparam name="T">The type of data source to create.</typeparam>
	[ApiVersion("2.0")]
	public abstract class FileDataSourceFactory<T> : FileDataSourceFactory where T : FileDataSource {
		/// <summary>
		/// Initializes a new instance of the <see cref="FileDataSourceFactory&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="typeId">The permanent type identifier for the file data source.</param>
		/// <param name="requiredLicenses">The required licenses.</param>
		internal FileDataSourceFactory(TypeIdentifier typeId, params ILicensedFeature[] requiredLicenses)
			: base(typeId, typeof (T), requiredLicenses) {
		}
	}
}
