using System;
using System.Globalization;
using System.IO;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks
{
	/// <summary>
	/// Common constants and utility functions shared between multiple tasks.
	/// </summary>
	internal static class Common
	{
		public const string LibraryExportAll = "all";
		public const string LibraryExportAnalysisFiles = "analysisfiles";
		public const string LibraryExportInformationModel = "im";
		public const string LibraryExportDataFunctions = "datafunctions";
		public const string LibraryExportColorSchemes = "colorschemes";

		private static readonly ILog Log = LogManager.GetLogger(typeof(Common));

		internal const string LibraryFolderSeparator = "/";
		internal const string AlternativeLibraryFolderSeparator = "\\";

		[DoNotUseOutsideAssembly]
		[Flags]
		internal enum AcceptedDocumentTypes
		{
			OpenedFromFile = 1,
			OpenedFromLibrary = 2,
			All = OpenedFromFile | OpenedFromLibrary,
		}

		internal static bool TryGetOpenDocumentFolderAndFileName(AnalysisApplication application, AcceptedDocumentTypes acceptedDocumentTypes,
			out string folder, out string fileName)
		{
			var documentMetadata = application.DocumentMetadata;
			if (documentMetadata != null)
			{
				var fullPath = (string)null;
				// A library save location takes priority over a file name when both types are
				// accepted.
				if ((acceptedDocumentTypes & AcceptedDocumentTypes.OpenedFromLibrary) != 0)
				{
					var libraryItemUsedBySave = documentMetadata.LibraryItemUsedBySave;
					if (libraryItemUsedBySave != null)
					{
						fullPath = libraryItemUsedBySave.Path;
					}
				}

				// Only falls back to the file name when no library path was found.
				if (fullPath == null && (acceptedDocumentTypes & AcceptedDocumentTypes.OpenedFromFile) != 0)
				{
					fullPath = documentMetadata.FileNameUsedBySave;
				}

				if (fullPath != null)
				{
					SplitPathIntoFolderAndFile(fullPath, out folder, out fileName);

					return true;
				}
			}

			folder = null;
			fileName = null;
			return false;
		}

		internal static string GetPathOfCurrentDocument(AnalysisApplication application)
		{
			return application?.DocumentManager?.DocumentOrigin?.Path;
		}

		/// <summary>
		/// On failure the id is Guid.Empty and errormsg holds the parse message, so callers can try
		/// a name match instead.
		/// </summary>
		internal static bool TryConvertToGuid(string identifier, out Guid convertedId, out string errormsg)
		{
			errormsg = string.Empty;
			try
			{
				convertedId = new Guid(identifier);
				return true;
			}
			catch (FormatException exception)
			{
				// Could not convert the correct format, we will not give up and try to match for name instead
				convertedId = Guid.Empty;
				errormsg = exception.Message;
				return false;
			}
		}

		/// <summary>
		/// Returns true only for paths starting with two separators, a separator then '?', or a
		/// drive letter, colon and separator; for example "C:\x" is true and "C:x" and "x\y" are
		/// false.
		/// </summary>
		public static bool IsPathFullyQualified(string path)
		{
			bool IsDirectorySeparator(char c) => c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar;
			bool IsValidDriveChar(char value) => (value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z');

			// A null path throws here, since Length is read before any null check.
			if (path.Length < 2)
			{
				return false;
			}

			if (IsDirectorySeparator(path[0]))
			{
				// There is no valid way to specify a relative path with two initial slashes or \? as ? isn't valid
				// for file names.
				return path[1] == '?' || IsDirectorySeparator(path[1]);
			}

			// The only way to specify a fixed path that doesn't begin with two slashes is the drive, colon, slash format- i.e. C:\

			return (path.Length >= 3 && IsValidDriveChar(path[0]) && path[1] == Path.VolumeSeparatorChar && IsDirectorySeparator(path[2]));
		}

		/// <summary>
		/// Splits a path into a directory and a file part. Also does basic sanity checking of input. Raises issues as
		/// errors.
		/// </summary>
		/// <param name="fullPath">The full input path.</param>
		/// <param name="directoryPath">The split out directory part of the path, on success.</param>
		/// <param name="fileName">The split out file part of the path, on success.</param>
		/// <param name="error">Error message if the split did not succeed.</param>
		/// <param name="checkFileNameNotEmpty">Check that file name is not empty as error if is empty</param>
		/// <param name="checkDirectoryExist">Check that directory exists as error if it does not</param>
		/// <param name="validateLoadSavePaths">Check if TaskExecutionContext.ValidateLoadAndSavePath fails the validation</param>
		/// <returns>True on success, false on error.</returns>
		public static bool TrySplitOutputPathIntoDirectoryAndFileWithCheck(string fullPath,
			out string directoryPath,
			out string fileName,
			out string error,
			bool checkFileNameNotEmpty = true,
			bool checkDirectoryExist = true,
			bool validateLoadSavePaths = true)
		{
			// All out values start null so every early return leaves them defined.
			error = null;

			directoryPath = null;
			fileName = null;

			// Relative paths are rejected before any file system call, so they are never resolved
			// against the current directory.
			if (!IsPathFullyQualified(fullPath))
			{
				error = $"Paths cannot be relative. Path '{fullPath}' is not a full path.";
				return false;
			}

			try
			{
				directoryPath = Path.GetDirectoryName(fullPath);
				fileName = Path.GetFileName(fullPath);

				if (string.IsNullOrWhiteSpace(directoryPath))
				{
					error = $"Directory part cannot be empty, in path '{fullPath}'.";
					return false;
				}

				// If targetting old .NET framework versions, note that GetFullPath calls CheckPath in newer version,
				// so this works to rethrow any older exceptions caught below.

				directoryPath = Path.GetFullPath(directoryPath);

				// The existence check runs on the path after GetFullPath, which is why the error
				// reports both the translated and the original path.
				if (checkDirectoryExist && !Directory.Exists(directoryPath))
				{
					error = $"Directory path '{directoryPath}', translated by the operating system, does not exist. Original path '{fullPath}'.";
					return false;
				}

				if (validateLoadSavePaths)
				{
					// Any ArgumentException or UnauthorizedAccessException thrown by this
					// validation is turned into the error message by the catches below.
					TaskExecutionContext.ValidateLoadAndSavePath(directoryPath);
				}
			}
			catch (UnauthorizedAccessException exception)
			{
				error = exception.Message;
				return false;
			}
			catch (ArgumentException exception)
			{
				error = exception.Message;
				return false;
			}

			// Checked after the directory checks, so a bad directory is reported before an empty
			// file name.
			if (checkFileNameNotEmpty)
			{
				if (string.IsNullOrWhiteSpace(fileName))
				{
					error = $"File name cannot be empty, in path '{fullPath}'.";
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the given fileName with the given and correct extension appended to it, if the fileName doesn't have the extension.
		/// </summary>
		public static string AppendExtensionIfNotCorrectOrEmpty(string fileName, string extension)
		{
			// The comparison ignores case: "report.PDF" with "pdf" is returned unchanged, "report"
			// becomes "report.pdf" and "report.txt" becomes "report.txt.pdf".
			if (string.Equals(Path.GetExtension(fileName), "." + extension, StringComparison.OrdinalIgnoreCase))
			{
				return fileName;
			}

			return fileName + "." + extension;
		}

		/// <summary>
		/// Validate that we have WriteAccess to the path given.
		/// </summary>
		/// <param name="fullPathExpanded">The full filesystem path</param>
		/// <param name="error">Will contain the error message if the method returns false</param>
		/// <returns>True if we have the proper permissions</returns>
		public static bool TryValidateCanWriteToFile(string fullPathExpanded, out string error)
		{
			try
			{
				// FileMode.Create creates the file or truncates an existing one, so this check
				// leaves an empty file at the path.
				using var tempFile = new FileStream(fullPathExpanded, FileMode.Create);
				if (!tempFile.CanWrite)
				{
					error = $"Cannot write to path '{fullPathExpanded}'.";
					return false;
				}
				else
				{
					error = null;
					return true;
				}
			}
			catch (Exception exception)
			{
				error = $"Cannot write to path '{fullPathExpanded}'. {exception}";
				return false;
			}
		}

		/// <summary>
		/// Splits the path into an optionally empty or null file and an optional directory part.
		/// This method assumes the path is only for a folder if it ends with a separator, otherwise it is treated as a file unless it is Null or Empty
		/// In which case the file and directory will be empty strings.
		/// In the case that we have no separator but there are some characters the entire string will be treated as the file.
		/// </summary>
		public static void SplitPathIntoFolderAndFile(string path, out string folder, out string file)
		{
			folder = string.Empty;
			file = string.Empty;

			if (path == null)
			{
				return;
			}

			// The folder path ends with a separator.
			if (path.EndsWith(LibraryFolderSeparator, StringComparison.Ordinal) || path.EndsWith(AlternativeLibraryFolderSeparator, StringComparison.Ordinal))
			{
				file = string.Empty;
				folder = path;
				return;
			}

			// A forward slash is searched for first; the backslash is used only when no forward
			// slash occurs.
			int index = path.LastIndexOf('/');
			if (index == -1)
			{
				index = path.LastIndexOf('\\');
			}

			// No directory path. Path of form 'One.txt'.
			if (index == -1)
			{
				file = path;
				folder = string.Empty;
				return;
			}

			// The folder keeps its trailing separator, for example "lib/reports/a.dxp" gives
			// folder "lib/reports/" and file "a.dxp".
			file = path.Substring(index + 1);
			folder = path.Remove(index + 1);
		}

		/// <summary>
		/// Search a given open document for a visual based on the specified GUID.
		/// </summary>
		/// <param name="document">The document to be searched.</param>
		/// <param name="visualGuid">The guid of the visual we're looking for.</param>
		/// <param name="visual">The found visual.</param>
		/// <returns>True if the document contains a visual with the specified guid, otherwise false.</returns>
		public static bool TryGetVisualFromDocument(Document document, Guid visualGuid, out Visual visual)
		{
			return TryGetVisualAndPageFromDocument(document, visualGuid, out visual, out _);
		}

		/// <summary>
		/// Search a given open document for a visual based on the specified GUID.
		/// </summary>
		/// <param name="document">The document to be searched.</param>
		/// <param name="visualGuid">The guid of the visual we're looking for.</param>
		/// <param name="visual">The found visual.</param>
		/// <param name="thePage">The found page</param>
		/// <returns>True if the document contains a visual with the specified guid, otherwise false.</returns>
		public static bool TryGetVisualAndPageFromDocument(Document document, Guid visualGuid, out Visual visual, out Page thePage)
		{
			if (document != null)
			{
				// Pages are searched in order and the first page holding the visual wins.
				foreach (var page in document.Pages)
				{
					if (page.Visuals.TryGetVisual(visualGuid, out visual))
					{
						thePage = page;
						return true;
					}
				}
			}

			visual = null;
			thePage = null;
			return false;
		}

		/// <summary>
		/// Creates a representable string for the specified page and visual
		/// </summary>
		/// <param name="page">The page containing the visual</param>
		/// <param name="visual">The visual</param>
		/// <returns>Format is {PageName} : { VisualName}</returns>
		public static string CreateVisualDisplayName(Page page, Visual visual)
		{
			return Localization.Format("{0} : {1}", page.Title, visual.Title);
		}

		/// <summary>
		/// Will return a the library id conflicting with that of a file path in the library, if the id belongs to a file type such as AnalysisFile or DataFunction.
		/// If the id is not assigned or not a correct type, Guid.Empty will be returned.
		/// </summary>
		/// <param name="application">The specified application</param>
		/// <param name="path">The file path excluding the file name.</param>
		/// <param name="fileType">The type of the file in the library.</param>
		public static Guid GetIdForLibraryPath(AnalysisApplication application, string path, InternalLibraryItemType fileType)
		{
			var internalLibraryManager = GetInternalLibraryManager(application);
			if (internalLibraryManager == null)
			{
				Log.Info("No library manager available.");
				return Guid.Empty;
			}
			return internalLibraryManager.PathToId(path, fileType);
		}

		/// <summary>
		/// Will return a the library item conflicting with that from the provided path.
		/// </summary>
		/// <param name="application">The specified application</param>
		/// <param name="path">The file path</param>
		/// <param name="libraryItemType">The type of library item</param>
		public static LibraryItem GetLibraryItemFromPath(AnalysisApplication application, string path, LibraryItemType libraryItemType)
		{
			LibraryItem libraryItem = null;
			LibraryManager library = application.GetService<LibraryManager>();
			// A missing library service or an empty path returns null without a lookup.
			if (library != null && !string.IsNullOrEmpty(path))
			{
				try
				{
					library.TryGetItem(path, libraryItemType, out libraryItem, LibraryItemRetrievalOption.IncludePath);
				}
				catch (LibraryException exception)
				{
					Log.Error("Failed to get library item from path: " + path, exception);
				}
				catch (ArgumentNullException exception)
				{
					Log.Error("Failed to get library item from path: " + path, exception);
				}
			}
			return libraryItem;
		}

		/// <summary>
		/// Will return a the library item conflicting with that from the provided id.
		/// </summary>
		/// <param name="application">The specified application</param>
		/// <param name="id">The id to search for</param>
		internal static LibraryItem GetLibraryItemFromId(AnalysisApplication application, Guid id, LibraryItemType libraryItemType)
		{
			LibraryItem libraryItem = null;
			LibraryManager libraryManger = application.GetService<LibraryManager>();
			if (libraryManger != null && id != Guid.Empty)
			{
				try
				{
					if (libraryManger.TryGetItem(id, out libraryItem, LibraryItemRetrievalOption.IncludePath))
					{
						// An id found with a different item type is treated as not found.
						if (!libraryItem.ItemType.Equals(libraryItemType))
						{
							Log.ErrorFormat("Failed to get library item from id {0}, wrong type {1}, expected type {2} ", id, libraryItem.ItemType, libraryItemType);
							libraryItem = null;
						}
					}
				}
				catch (LibraryException exception)
				{
					Log.Error("Failed to get library item from id: " + id, exception);
				}
			}
			return libraryItem;
		}

		/// <summary>
		/// Returns <see cref="InternalLibraryManager"/> of an application, if it has a LibraryManager. Otherwise null.
		/// </summary>
		internal static InternalLibraryManager GetInternalLibraryManager(AnalysisApplication application)
		{
			Robustness.ValidateArgumentNotNull("application", application);
			var libraryManager = application.GetService<LibraryManager>();
			if (libraryManager == null)
			{
				return null;
			}
			return libraryManager.InternalLibraryManager;
		}

		/// <summary>
		/// Waits for the import or export to complete. Returns true if it was completed (may or may not have been successful). False if the timeout occurred.
		/// </summary>
		internal static bool WaitForLibraryImportExportToComplete(AnalysisApplication application, Guid jobId, string completionIndication, string problemIndication, long timeoutInMs, out bool success)
		{
			// A missing library manager returns true with success false, meaning finished but
			// failed rather than timed out.
			var internalLibraryManager = GetInternalLibraryManager(application);
			if (internalLibraryManager == null)
			{
				Log.Error("No library manager available.");
				success = false;
				return true;
			}

			// One tick is 100 ns, so 1 ms is 10,000 ticks; a timeout of 60,000 ms gives
			// 600,000,000 ticks.
			long timeoutInTicks = timeoutInMs * 10 * 1000;
			long timeStart = DateTime.Now.Ticks;
			// Declared outside the loop so each poll only examines log lines added since the
			// previous one.
			int i = 0;
			while (DateTime.Now.Ticks - timeStart < timeoutInTicks)
			{
				// Sleeps before each read, so the first logs are read one second after the call
				// and the timeout is checked only once per second.
				System.Threading.Thread.Sleep(1000);
				string[] logs = internalLibraryManager.GetImportExportLogs(jobId);
				Log.DebugFormat(CultureInfo.InvariantCulture, "Waiting for library import export to complete ({0}).", logs.Length);
				while (i < logs.Length)
				{
					string log = logs[i++];
					Log.DebugFormat("Library import export log: {0}.", log);
					// The completion text is checked before the failure texts, so a line
					// containing both counts as success.
					if (log.ContainsOrdinal(completionIndication))
					{
						success = true;

						return true;
					}
					else if (log.ContainsOrdinal("file is not readable:")
						|| log.ContainsOrdinal("Invalid path, path is outside:")
						|| log.ContainsOrdinal("Cannot check file:")
						|| log.ContainsOrdinal("Could not create the destination folder")
						|| log.ContainsOrdinal("problem creating zip files"))
					{
						// These messages end the wait with an exception instead of a false result.
						throw new FileNotFoundException();
					}
					else if (log.ContainsOrdinal(problemIndication) || log.ContainsOrdinal("com.elteno.ws.library.StorageException"))
					{
						success = false;
						return true;
					}
				}
			}

			success = false;
			return false;
		}
	}
}
