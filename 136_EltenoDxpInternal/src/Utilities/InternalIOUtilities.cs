using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// File IO utilities for internal usage in product. Only reimplementations or extensions to System.IO namespace allowed! 
	/// </summary>
	internal static class InternalIOUtilities
	{
		#region ExtensionMethods
		
		/// <summary>
		/// Copy all data from one stream to another
		/// </summary>
		/// <remarks>If you are passing a newly created FileStream or MemoryStream, wrap it in a using block to avoid memory leaks.</remarks>
		/// <typeparam name="TStream">Type of output stream</typeparam>
		/// <param name="fromStream">input stream to read data from</param>
		/// <param name="toStream">output stream to write data to</param>
		/// <returns>output stream <paramref name="toStream" /></returns>
		internal static TStream CopyContentTo<TStream>(this Stream fromStream, TStream toStream)
			where TStream : Stream
		{
			// Copies from fromStream's current position to its end and leaves both streams open.
			// Returning toStream lets a new stream be filled and used in one expression.
			fromStream.CopyTo(toStream);
			return toStream;
		}

		/// <summary>
		/// Create stream reader for given Stream with default encoding UTF-8.
		/// </summary>
		/// <param name="fromStream">Input stream to read data from - remember to dispose of the underlying stream if not passing leaveOpen</param>
		/// <param name="leaveOpen">if true, the <paramref name="fromStream" /> will be left open after reading</param>
		/// <returns>Stream reader created using the given encoding</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		internal static StreamReader CreateStreamReader(this Stream fromStream, bool leaveOpen = false)
		{
			// Byte order mark detection is on, so a BOM in the data overrides UTF-8.
			return new StreamReader(fromStream, Encoding.UTF8, true, 1024, leaveOpen);
		}
		#endregion

		#region Static Methods

		private const int ErrorCodeMask = 0xFFFF;
		private const int ErrorSharingViolation = 32;
		public const int SanitizedFileNameDefaultMaxLength = 100;
		private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(InternalIOUtilities));
		private static DateTime warningLogged = DateTime.MinValue;

		/// <summary>Gets the available disk space on the disk used for temporary files.
		/// Since this method is provided for end user logging/c, and it is not critical we don't really clean the drive.
		/// </summary>
		/// <returns>The available disk space in bytes, -1 if it could not be determined</returns>
		public static long AvailableTempDiskSpace
		{
			get
			{
				double ret = -1;
				string safePath = null;
				try
				{
					safePath = ProductConstants.TempDirectory;
					var driveInfo = new DriveInfo(safePath);
					ret = driveInfo.AvailableFreeSpace;
				}
				catch (Exception ex)
				{
					// if this is broken, there is nothing we can / should do
					DateTime now = DateTime.UtcNow;
					// Throttles the warning to one per hour. The first failure always logs because
					// warningLogged starts at DateTime.MinValue.
					if (now.Subtract(warningLogged).TotalMinutes > 60)
					{
						//warn once per hour
						Log.Warn("Failed to read available disk space for " + safePath + ".", ex);
						warningLogged = now;
					}
				}
				// A failure leaves -1, which the cast keeps.
				return (long)ret;
			}
		}

		#region IO utils

		/// <summary>
		/// Get folder where checkout root is located. This method executes from modules folder or Elteno.Dxp\ before in bin folder before checkout.
		/// Moved from Facility.cs.
		/// </summary>
		/// <param name="relativePath">parameter that is not used in the new setup</param>
		/// <param name="folder">always set to null, kept as out param for code compatibility reasons</param>
		/// <returns>false in all cases since the folder is not resolved</returns>
		public static bool TryGetSourceCheckoutRootFolder(string relativePath, out string folder)
		{
			// the issue here is that while we can resolve unplanned to the assembly location, Elteno.Dxp.Internal will copy the file,
			// all other assemblies in modules would need to fetch Elteno.Dxp.Internal from tools
			folder = null;
			// Always false with folder null, so callers only ever take their not-found path.
			return false;
		}

		/// <summary>
		/// Update folder-separator in the path to linux safe. This is for layouts and acdc files on first load when doing unplanned.
		/// Mainly used in unplanned.sh / c test run, where relative layout names are passed to the executable.
		/// Note windows supports mixed folder separator however linux does only allow its own.
		/// </summary>
		/// <remarks>
		/// Not 100% safe. Replacing \ could also result in empty folders if file and folders in path is named like: \\\\. 
		/// That is not safe by it self either as it could also result in \ before a file-name if matched or '\folder\\\\' hence empty extention, 
		/// but two consecutive backslash is invalid anyway and report an error.
		/// It also fails if \ is surrounded by full-width or half-width spaces ( ˾\˾ ), but we get a warning in log.
		/// </remarks>
		/// <param name="path">input path</param>
		/// <returns>linux folder structure path</returns>
		public static string ToLinuxSafePath(string path)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{  // only linux needs its own folder separator
				return path;
			}

			// A path that already contains '/' is left as it is, so "a/b\c" comes back unchanged.
			// On Linux a null path comes back as an empty string; elsewhere it comes back as null.
			if ((path ?? string.Empty).ContainsOrdinal(Path.DirectorySeparatorChar))
			{  // if already correct no change
				return path; // slow but minimal impact
			}

			return (path ?? String.Empty).Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Sometimes we need to get the source code checkout root folder. For example for some unit tests.
		/// DON'T use this method unless absolutely necessary! In almost all cases there are other, better,
		/// ways of handling needs of source root folders.
		/// </summary>
		/// <returns>The found source root folder, or throws if not found.</returns>
		public static string GetSourceCheckoutRootFolder()
		{
			string rootPath = Path.GetDirectoryName(
				Assembly.GetExecutingAssembly().Location);

			bool IsCheckoutRootFolder()
			{
#pragma warning disable SA1118 // Parameter should not span multiple lines
				// A checkout root needs one of the build marker files plus an "src" folder.
				return (File.Exists(Path.Combine(rootPath, @"Elteno.Dxp.build")) ||  // Product
					File.Exists(Path.Combine(rootPath, @"Elteno.build")))  // Platform
						&& Directory.Exists(Path.Combine(rootPath, @"src"));
#pragma warning restore SA1118 // Parameter should not span multiple lines
			}

			while (!string.IsNullOrEmpty(rootPath))
			{
				if (IsCheckoutRootFolder())
				{
					return rootPath;
				}

				// GetDirectoryName returns null at the filesystem root, which ends the walk.
				rootPath = Path.GetDirectoryName(rootPath);
			}

			// We failed to find the source code root folder. :-(
			throw ExceptionHelper.InvalidOperation("Not executing from within the source tree");
		}

		/// <summary>
		/// Get path to the modules folder. This assumes we are currently executing inside of or below that folder.
		/// </summary>
		/// <returns>The full path to the modules folder.</returns>
		public static string GetPathToModulesFolder()
		{
			string rootPath = Path.GetDirectoryName(
				Assembly.GetExecutingAssembly().Location);

			while (!string.IsNullOrEmpty(rootPath))
			{
				// The name match is case-insensitive and the nearest enclosing "modules" folder
				// wins. If there is none, null is returned, unlike GetSourceCheckoutRootFolder,
				// which throws.
				if (string.Compare(Path.GetFileName(rootPath), "modules", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return rootPath;
				}

				rootPath = Path.GetDirectoryName(rootPath);
			}

			return null;
		}

		/// <summary>
		/// Moves a file from one location to another. Overrides the target file if it already exists.
		/// </summary>
		/// <param name="sourceFileName">The source filename.</param>
		/// <param name="destinationFileName">The destination filename.</param>
		internal static void Move(string sourceFileName, string destinationFileName)
		{
			try
			{
				File.Move(sourceFileName, destinationFileName);
			}
			catch (IOException) when (File.Exists(destinationFileName))
			{
				//Thrown when the destination file already exist, in which case it should be overrided
				// The destination is set aside first and restored if the retry fails. Exceptions
				// from the retry reach the caller, including the one raised when a locked
				// destination could not be set aside.
				var backupFileName = destinationFileName + "." + Path.GetRandomFileName();
				File.Move(destinationFileName, backupFileName);
				try
				{
					File.Move(sourceFileName, destinationFileName);
				}
				catch
				{
					File.Move(backupFileName, destinationFileName);
					throw;
				}
				TryDeleteFile(backupFileName);
			}
		}

		/// <summary>
		/// Copys the specified <paramref name="filePath"/>, with a sequetial number added before the extension, until free space is found.
		/// <example>
		///     Lets say we have a file with the following content:
		///     "c:\test\White.sbdf"
		///     
		///     TryBackupFileToSameFolder("c:\test\White.sbdf") will result in:
		///     "c:\test\White_1.sbdf"
		///     
		///     Calling TryBackupFileToSameFolder("c:\test\White.sbdf") again will result in:
		///     "c:\test\White_2.sbdf"
		/// </example>
		/// </summary>
		/// <param name="filePath">The file path of the file to be copyed.</param>
		public static void TryBackupFileToSameFolder(string filePath)
		{
			string newFilePath = string.Empty;
			try
			{
				if (!File.Exists(filePath))
				{
					Log.Info("Could not backup file '" + filePath + "', source do not exist.");
					return;
				}

				//max the program try 1000 times to find free space

				string folder = Path.GetDirectoryName(filePath);
				string filename = Path.GetFileNameWithoutExtension(filePath);
				string ext = Path.GetExtension(filePath);
				// Tries _1 through _999. If all exist, newFilePath stays at _999, File.Copy
				// refuses to overwrite it, and the IOException is logged below.
				for (var i = 1; i < 1000; i++)
				{
					newFilePath = Path.Combine(folder, string.Format("{0}_{1:D}{2}", filename, i, ext));
					if (!File.Exists(newFilePath))
					{
						break;
					}
				}
				File.Copy(filePath, newFilePath);
				Log.Debug("Backup of '" + filePath + "' copied to '" + newFilePath + "'.");
			}
			catch (IOException ex)
			{
				Log.Info("Could not backup file '" + filePath + "' to '" + newFilePath + "'.", ex);
			}
		}

		/// <summary>
		/// Creates a new empty temporary file for us and returns its filename.
		/// The file will be created in the product's temporary directory.
		/// </summary>
		/// <param name="prefix">The prefix, may be <code>null</code> in which case a default prefix is used.</param>
		/// <param name="suffix">The suffix, may be <code>null</code> in which case the default suffix is used.</param>
		/// <returns>The filename of the new temporary file</returns>
		internal static string CreateEmptyTempFile(string prefix, string suffix)
		{
			var tmpdir = ProductConstants.TempDirectory;
			if (string.IsNullOrEmpty(tmpdir))
				{ tmpdir = "."; }

			if (string.IsNullOrEmpty(prefix))
				{ prefix = "tmp"; }

			if (string.IsNullOrEmpty(suffix))
				{ suffix = string.Empty; }

			// inform developer and support-logs if this is about to fail
			CheckDiskSpace(ProductConstants.GetFullPath(tmpdir));

			// GetRandomFileName returns an 8.3 name such as "abcdefgh.ijk". Removing index 8 drops
			// the dot and leaves 11 random characters, so prefix "tmp" and suffix ".sbdf" give
			// "tmpabcdefghijk.sbdf".
			var tmpfilename = Path.Combine(
				tmpdir,
				prefix + Path.GetRandomFileName().Remove(8, 1) + suffix);

			//creating the folder incase it doesnt exist.
			Directory.CreateDirectory(tmpdir);
			// Close releases the handle at once so callers can reopen the empty file. The file
			// exists on disk when its name is returned.
			File.Create(tmpfilename).Close();

			return tmpfilename;
		}

		/// <summary>
		/// Writes the given stream from the callback out to a temporary file with the given filename.
		/// The temporary file will be created in the product's temp directory.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="read">The callback that returns a stream containing the contents for the new file.</param>
		/// <returns>The full path of the new temporary file.</returns>
		internal static string WriteToTempfile(string fileName, [InstantHandle] Func<Stream> read)
		{
			//Get the file name and the extensions. We need to handle these separately
			//as our .shared files are actually ZIP archives.
			Func<string, string> getAllExtensions = null;
			// Assigning null first lets the lambda call itself. Every extension is kept, not just
			// the last: "report.data.shared" gives ".data.shared", and a name without a dot gives
			// "".
			getAllExtensions = f =>
			{
				var ext = Path.GetExtension(f);
				if (string.IsNullOrEmpty(ext))
					{ return string.Empty; }

				return getAllExtensions(Path.GetFileNameWithoutExtension(f)) + ext;
			};

			//Create the temporary file
			var tempFile = CreateEmptyTempFile(null, getAllExtensions(fileName));
			using (FileStream finalStream = File.OpenWrite(tempFile))
			{
				// read() runs only after the empty file exists, and its stream is disposed here.
				using (Stream data = read())
				{
					data.CopyTo(finalStream);
				}
			}

			return tempFile;
		}

		/// <summary>
		/// Calculates the amount of disk usage that the product consumes in its temporary directory.
		/// </summary>
		/// <returns>Amount of MB used for temp or -1 if failed</returns>
		internal static long CalculateTempDiskUsage()
		{
			return CalculateDiskUsage(ProductConstants.TempDirectory);
		}

		/// <summary>
		/// Calculates the amount of disk usage that the product consumes in its root directory.
		/// </summary>
		/// <returns>Amount of MB used for product or -1 if failed</returns>
		internal static long CalculateApplicationDiskUsage()
		{
			return CalculateDiskUsage(ProductConstants.RootDirectory);
		}

		internal static long CalculateDiskUsage(string path)
		{
			try
			{
				var rootInfo = new DirectoryInfo(path);
				// Integer division truncates to whole megabytes. 1,572,864 bytes (1.5 MB) gives 1,
				// and anything under 1 MB gives 0.
				return DiskSize(rootInfo) / Mb;
			}
			catch (Exception e)
			{
				Log.Warn("Failed to run CalculateDiskUsage for " + path + ".", e);
				return -1; //  Failed
			}
		}

		private static long DiskSize(DirectoryInfo dirInfo)
		{
			// Any failure anywhere in the tree, such as an unreadable subfolder, aborts the whole
			// sum, and the caller then returns -1.
			return dirInfo.EnumerateFiles().Sum(file => file.Length) +
				dirInfo.EnumerateDirectories().Sum(DiskSize);
		}

		/// <summary>
		/// Check that the file is one of our temp files.
		/// </summary>
		/// <param name="fileName">The full file path.</param>
		/// <returns><code>True</code> if the file is one of ours, <code>false</code> otherwise.</returns>
		internal static bool IsEltenoTempFile(string fileName)
		{
			try
			{
				var baseUri = new Uri( ProductConstants.TempDirectory );
				// A relative or malformed fileName throws here and ends as false.
				var fileUri = new Uri(fileName);

				//Check that the file name is relative to our temp directory
				if (baseUri.IsBaseOf(fileUri))
				{
					//The file was in our temp directory, so it is one of ours.
					return true;
				}
			}
			catch (ArgumentException)
			{
				//URI probably doesn't have an absolute path, so it can't be ours.
			}
			catch (UriFormatException)
			{
				//URI probably doesn't have an absolute path, so it can't be ours.
			}

			return false;
		}

		/// <summary>
		/// Put this in a list to avoid garbage collection
		/// </summary>
		private static readonly HashSet<string> subTempDirectoriesToClean = new HashSet<string>();

		/// <summary>
		/// Guards both subTempDirectoriesToClean and closeFilesCallbacks.
		/// </summary>
		private static readonly object subTempDirectoriesToCleanLockObject = new object();

		/// <summary>
		/// Put this in a list to avoid garbage collection
		/// </summary>
		private static readonly List<Action> closeFilesCallbacks = new List<Action>();

		/// <summary>
		/// Inits a new sub temp directory in our product temp directory. A sub temp directory is registered for cleanup
		/// and will be deleted when we exit the product. Remember to clean all files in the sub temp directory no longer in use
		/// using <code>CleanInitializedSubTempDirectory()</code>.
		/// </summary>
		/// <param name="baseDirectoryName">e.g. EltenoOracleODPAdapter</param>
		/// <param name="closeFilesCallback">Gets called from CleanSubTempDirectories before deleting any files. The callback can be used to free file resources.</param>
		/// <returns>
		/// An absolute path to the sub temp directory.
		/// </returns>
		/// <exception cref="System.IO.IOException">If the directory could not be created, due to a file IO error or insufficent user priviledges</exception>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		internal static string InitSubTempDirectoryWithCleanup(string baseDirectoryName, Action closeFilesCallback = null)
		{
			var directoryName = ProductConstants.GetPidBasedDirectoryName(baseDirectoryName);

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("Initializing temporary directory '{0}'", directoryName);
			}

			var path = Path.Combine(ProductConstants.TempDirectory, directoryName);

			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				}
				catch (IOException ex)
				{
					// Both failure kinds are wrapped in IOException so callers handle one
					// exception type.
					throw new IOException(Localization.FormatInvariant("Could not create the directory {0}", path), ex);
				}
				catch (UnauthorizedAccessException ex)
				{
					throw new IOException(Localization.FormatInvariant("Could not create the directory {0}", path), ex);
				}
			}

			lock (subTempDirectoriesToCleanLockObject)
			{
				// A path is registered once even across repeated calls. Each non-null callback is
				// appended every time, so the same callback passed twice runs twice.
				if (!subTempDirectoriesToClean.Contains(path))
				{
					subTempDirectoriesToClean.Add(path);
				}
				if (closeFilesCallback != null)
				{
					closeFilesCallbacks.Add(closeFilesCallback);
				}
			}

			// Below is "just in case" cleanup code. subTempDirectoriesToClean are cleaned at normal shutdown.
			// This code removes files older than 2 days in case that doesn't work or isn't activated.
			if (Directory.Exists(path))
			{
				foreach (string fileName in Directory.GetFiles(path))
				{
					try
					{
						DateTime lastTouched = File.GetLastAccessTime(fileName);
						TimeSpan age = new TimeSpan(DateTime.Now.Ticks - lastTouched.Ticks);

						// Age is measured from the local last access time; Days >= 2 means at
						// least 48 hours.
						if (age.Days >= 2)
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat("Removing temporary file older than 2 days '{0}'", fileName);
							}
							File.Delete(fileName);
						}
					}
					catch (IOException ex)
					{
						if (TraceLogger.IsTraceEnabled(Log))
						{
							TraceLogger.TraceFormat(Log, "Failed to cleanup file '{0}' {1}", fileName, ex);
						}
					}
					catch (UnauthorizedAccessException uae)
					{
						if (TraceLogger.IsTraceEnabled(Log))
						{
							TraceLogger.TraceFormat(Log, "Failed to cleanup file '{0}' {1}", fileName, uae);
						}
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Deletes old temporary files and folders in the product's temp directory and its sub-directories.
		/// This is "just in case" cleanup of old temp folders, as they may have been left due to unexpected
		/// exit or external tool/debugger being used. Folders belonging to the current process are left alone.
		/// </summary>
		/// <param name="minAge">Minimum age of the files to delete.</param>
		/// <param name="caller">Description of the caller, used in the log.</param>
		/// <param name="currentProcessId">Process id of the executing process.</param>
		/// <returns>The number of deleted files.</returns>
		internal static int CleanTempDirectoryRecursively(TimeSpan minAge, string caller, int currentProcessId)
		{
			// we can't trust system time not to change while we are cleaning, hence the snapshot.
			var cleanOlderThanUtc = DateTime.UtcNow.Subtract(minAge);

			// Matched against the full path but anchored to its end, so only the final extension
			// counts: "a.tmp.bak" is not deleted.
			const string FilePatternElteno = @"[.]("
				+ "tmp|temp|" // common
				+ "dxp|" // configuration file
				+ "sbdf|stdf|" // data and layout
				+ "config|" // runtime configuration
				+ "exe|" // shortend dev and installer loops
				+ "xlsx" // excel parsing
				+ ")$";

			var filesDeleted = CleanTempDirectoryRecursively(currentProcessId,
				cleanOlderThanUtc,
				ProductConstants.TempDirectory,
				FilePatternElteno,
				0);

			var msg = ""; //don't log emply logs since it take a lot of space.
			if (filesDeleted > 0) // ok to do partial cleaning, files may be locked. Will catch up later on.
			{
				msg = Localization.FormatInvariant(
					"Removed {0} temp files older than {1} during {2}.",
					filesDeleted, WebLogger.FormatTimeIso8601(cleanOlderThanUtc), caller);

				Log.Info(msg);
			}

			return filesDeleted;
		}

		/// <summary>
		/// Deletes all files in ALL known sub temp directories. See also: InitSubTempDirectoryWithCleanup.
		/// </summary>
		internal static void CleanSubTempDirectories()
		{
			var closeFilesCallbacksToExecute = new List<Action>();
			lock (subTempDirectoriesToCleanLockObject)
			{
				// Callbacks are taken and cleared under the lock, then run outside it. Each runs
				// at most once, and other threads are not blocked while they run.
				closeFilesCallbacksToExecute = closeFilesCallbacks.ToList();
				closeFilesCallbacks.Clear();
			}

			foreach (var callback in closeFilesCallbacksToExecute)
			{
				callback();
			}

			lock (subTempDirectoriesToCleanLockObject)
			{
				// The set is never cleared, so a later call tries the same directories again.
				foreach (string directoryName in subTempDirectoriesToClean)
				{
					if (Directory.Exists(directoryName) == false)
					{
						continue;
					}

					if (Log.IsDebugEnabled)
					{
						Log.DebugFormat("Cleaning temporary directory '{0}'", directoryName);
					}

					// Only top-level files are removed, and the directory delete below is
					// non-recursive, so a directory with subfolders or locked files stays.
					foreach (string fileName in Directory.GetFiles(directoryName))
					{
						try
						{
							File.Delete(fileName);
						}
						catch (IOException ex)
						{
							if (TraceLogger.IsTraceEnabled(Log))
							{
								TraceLogger.TraceFormat(Log, "Failed to cleanup file '{0}' {1}", fileName, ex);
							}
						}
						catch (UnauthorizedAccessException uae)
						{
							if (TraceLogger.IsTraceEnabled(Log))
							{
								TraceLogger.TraceFormat(Log, "Failed to cleanup file '{0}' {1}", fileName, uae);
							}
						}
					}

					try
					{
						Directory.Delete(directoryName);
					}
					catch (IOException ex)
					{
						if (TraceLogger.IsTraceEnabled(Log))
						{
							TraceLogger.TraceFormat(Log, "Failed to cleanup directory '{0}' {1}", directoryName, ex);
						}
					}
					catch (UnauthorizedAccessException uae)
					{
						if (TraceLogger.IsTraceEnabled(Log))
						{
							TraceLogger.TraceFormat(Log, "Failed to cleanup directory '{0}' {1}", directoryName, uae);
						}
					}
				}
			}
		}

		/// <summary>
		/// Represents a mutex operation with the ability to do a single blocking operation.
		/// </summary>
		internal delegate void MutexOperationExecuter();

		/// <summary>
		/// Performs the given operation in a synchronized fashion, using a named mutex.
		/// This keeps a lock no matter how many objects or appdomains we have.
		/// </summary>
		/// <param name="uniqueMutexName">A unique name for the mutex for the operation.</param>
		/// <param name="executor">The delegate that does the actual operation.</param>
		internal static void DoMutexOperation(string uniqueMutexName, MutexOperationExecuter executor)
		{
			using (var mutex = new Mutex(false, uniqueMutexName))
			{
				// The mutex is named, so it is shared by every process on the machine that uses
				// the same name. The wait has no timeout. If a previous owner exited without
				// releasing it, WaitOne throws AbandonedMutexException, and ownership is still granted.
				try
				{
					mutex.WaitOne();
				}
				catch (AbandonedMutexException)
				{
					// The mutex is now owned by this thread.
				}
				try
				{
					executor();
				}
				finally
				{
					// Released even when executor throws, and that exception still reaches the
					// caller.
					mutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Tries to delete a file, ignoring IOExceptions (mainly file in use).
		/// </summary>
		/// <param name="path">Full filepath to delete.</param>
		/// <returns>True if file was deleted, false if it didn't exist or we have an exception.</returns>
		[DebuggerNonUserCode]
		internal static bool TryDeleteFile(string path)
		{
			return TryDeleteFile(path, false);
		}

		/// <summary>
		/// Tries to delete a file, ignoring IOExceptions (mainly file in use).
		/// </summary>
		/// <param name="path">Full filepath to delete.</param>
		/// <param name="logResult">Should we log result or fail silently until exception is needing handling.</param>
		/// <returns>True if file was deleted, false if it didn't exist or we have an exception.</returns>
		[DebuggerNonUserCode]
		internal static bool TryDeleteFile(string path, bool logResult)
		{
			Exception ex = null;
			// Null, empty and missing paths return false without a delete attempt.
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				if (TraceLogger.IsTraceEnabled(Log))
				{
					TraceLogger.Trace(Log, Localization.FormatInvariant("Failed to remove {0} since it did not exist.", path));
				}
				return false;
			}

			bool isOk = false;

			try
			{
				File.Delete(path);
				isOk = true;
			}
			catch (IOException e)
			{
				// The exception is kept only for logging. IOException and
				// UnauthorizedAccessException always end as false, while other exception types
				// propagate.
				if (logResult)
				{
					ex = e;
				}
			}
			catch (UnauthorizedAccessException e)
			{
				if (logResult)
				{
					ex = e;
				}
			}

			if (logResult)
			{
				if (isOk)
				{
					if (Log.IsDebugEnabled)
						{ Log.Debug(Localization.FormatInvariant("Succeded to remove {0}.", path)); }
				}
				else
				{
					if (Log.IsDebugEnabled)
						{ Log.Debug(Localization.FormatInvariant("Failed to remove {0}.", path), ex); }
				}
			}

			return isOk;
		}

		/// <summary>
		/// Try to delete a folder. Will only succeed if the folder is allready empty, or with recursive option.
		/// </summary>
		/// <param name="path">Full filepath to delete.</param>
		/// <returns>True if folder is deleted, false if it could not be deleted.</returns>
		internal static bool TryDeleteFolder(string path)
		{
			return TryDeleteFolder(path, false);
		}

		/// <summary>
		/// Try to delete a folder. Will only succeed if the folder is allready empty, or with recursive option.
		/// </summary>
		/// <param name="path">Full filepath to delete.</param>
		/// <param name="recursive">True to delete the folder including all content, false (default) to delete files in the folder only.</param>
		/// <returns>True if folder is deleted, false if it could not be deleted.</returns>
		// Raise exception in debug mode to easy find permission issues
		[DebuggerNonUserCode]
		internal static bool TryDeleteFolder(string path, bool recursive)
		{
			if (!Directory.Exists(path))
				return false;

			bool isOk = false;
			try
			{
				SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
				
				// Files are deleted one by one first. A locked file stops the work before
				// Directory.Delete runs, and the method returns false with the remaining files in
				// place.
				var files = Directory.GetFiles(path, "*", option);
				foreach (var file in files)
				{
					if (!TryDeleteFile(file))
						return false;
				}
				// With recursive false this fails while subfolders remain, and the method returns
				// false.
				Directory.Delete(path, recursive);
				isOk = true;
			}
			catch (IOException)
			{
				//Ignore
			}
			catch (UnauthorizedAccessException)
			{
				//Ignore
			}
			return isOk;
		}

		/// <summary>Delete all content in folder.</summary>
		/// <param name="path">The full filepath of the folder to empty.</param>
		[DebuggerNonUserCode]
		internal static void EmptyDirectory(string path)
		{
			if (!Directory.Exists(path))
				{ return; }

			var dirs = new DirectoryInfo(path);
			// Subfolders go first, then top-level files, and the folder itself is kept. Failures
			// are ignored, so some content may remain.
			foreach (DirectoryInfo directory in dirs.GetDirectories())
				{ TryDeleteFolder(directory.FullName, true); }

			RemoveFiles(dirs);
		}

		/// <summary>
		/// This uses an os implementation for locking, not for solving not having locked during scrict locked code segment
		/// </summary>
		/// <param name="lockPath">Lock path</param>
		/// <param name="lockFile">File lock</param>
		/// <returns>Return true if lock was set</returns>
		internal static bool TryLock_WINDOWS_ONLY(string lockPath, out FileStream lockFile)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				throw new NotSupportedException("File locking mechanism needs reimplementation to run on this operating system.");
			}

			try
			{
				// The default FileShare.None makes a second open fail while this stream lives.
				// DeleteOnClose removes the file when the stream is closed or the process ends,
				// which is the Deleted event the waiter watches for. On success the caller owns
				// the stream and releases the lock by disposing it.
				lockFile = File.Create(lockPath, 1, FileOptions.DeleteOnClose);
				return true;
			}
			catch (IOException ex)
			{
				// The low 16 bits of an HResult from a Win32 IO failure hold the Win32 error code,
				// e.g. 0x80070020 & 0xFFFF = 32, a sharing violation. Only that case means another
				// holder owns the lock; every other IO error is rethrown.
				if ((ex.HResult & ErrorCodeMask) != ErrorSharingViolation)
					throw;
			}
			lockFile = null;
			return false;
		}

		/// <summary>
		/// This uses an implementation for locking, not for solving not having locked during scrict locked code segment
		/// </summary>
		/// <param name="directory">Lock path</param>
		/// <param name="fileName">Lock path</param>
		/// <param name="cancelChecker">Callback returns null or throws TimeoutException</param>
		/// <returns>Return the lock stream (caller is responsible for closing it)</returns>
		internal static FileStream WaitForLock_WINDOWS_ONLY(string directory, string fileName, Action cancelChecker = null)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				throw new NotSupportedException("Needs reimplementation to run on this operating system.");
			}

			var lockName = Path.Combine(directory, fileName);
			while (true)
			{
				// Retried after every deletion, because another waiter may take the lock first.
				if (TryLock_WINDOWS_ONLY(lockName, out FileStream lockFile))
				{
					return lockFile;
				}
				using (FileSystemWatcher watcher = new FileSystemWatcher(directory, fileName)) // create before querying and after lock fail to NOT miss pulse
				{
					while (File.Exists(lockName))
					{
						// The 5 second timeout bounds each wait, so a missed event only delays the
						// next File.Exists check. cancelChecker runs at least every 5 seconds, and
						// an exception from it leaves the loop and reaches the caller.
						watcher.WaitForChanged(WatcherChangeTypes.Deleted, 5000);
						cancelChecker?.Invoke();
					}
				}
			}
		}

		/// <summary>Recursively delete all content in folder. Makes its best effort to avoid exceptions, but they may happen.</summary>
		/// <param name="path">The full filepath to the folder</param>
		/// <param name="regexFileToDelete">Only files that match this regex will be deleted</param>
		internal static void EmptyDirectory(string path, string regexFileToDelete)
		{
			try
			{
				foreach (string name in Directory.GetFileSystemEntries(path))
				{
					try
					{
						// A subfolder is emptied first and then deleted non-recursively. That
						// delete fails and is ignored while files not matching the pattern remain.
						if (Directory.Exists(name))
						{
							EmptyDirectory(name, regexFileToDelete);
							Directory.Delete(name);
						}
						else if (Regex.IsMatch(name, regexFileToDelete, RegexOptions.IgnoreCase))
						{
							// Reached only for files matching regexFileToDelete. The match is
							// case-insensitive and tested against the full path, unlike the temp
							// cleanup.
							File.Delete(name);
						}

					}
					catch (IOException)
					{
						//Ignore
					}
					catch (UnauthorizedAccessException)
					{
						//Ignore
					}
				}
			}
			catch (Exception)
			{
				//Ignore exceptions since this function is only used for cleaning.
			}
		}

		/// <summary>Removes all illegal characters and containing folders from a suggested file name.</summary>
		/// <param name="suggestedFileName">Suggested file name.</param>
		/// <param name="maxLength">Maximum length of filename, including extension. maxLength &lt;= 0 means no limit.</param>
		/// <returns>Safe to use file name</returns>
		internal static string SanitizeFileName(string suggestedFileName, int maxLength = 0)
		{
			// Separators become '-' and ':' becomes '.', then any remaining invalid character
			// becomes '_'. "a/b:c?.txt" gives "a-b.c_.txt". Folder parts stay in the name as text.
			string safeFileName = suggestedFileName;
			// Remove all illegal characters.
			safeFileName = safeFileName.Replace('/', '-');
			safeFileName = safeFileName.Replace('\\', '-');
			safeFileName = safeFileName.Replace(':', '.');
			//filenames can't contain any of the following characters.
			safeFileName = Path.GetInvalidFileNameChars().Aggregate(safeFileName, (current, s) => current.Replace(s, '_'));

			if (maxLength > 0 && safeFileName.Length > maxLength)
			{
				var ext = Path.GetExtension(safeFileName);
				// The extension is kept and the name is cut: maxLength 10 and "abcdefghijkl.csv"
				// give "abcdef.csv". At least one name character always stays, so a long extension
				// can make the result longer than maxLength.
				safeFileName =  safeFileName.Substring(0, Math.Max(1, maxLength - ext.Length)) + ext; // no empty file-name
			}

			return safeFileName;
		}

		/// <summary>
		/// Checks if there's not enough disk space in given target. Uses fatal error, error, warning or debug to log this.
		/// </summary>
		/// <param name="path">Absolute path to a temp file</param>
		internal static void CheckDiskSpace(string path)
		{
			DriveInfo realPath;
			try
			{
				// GetPathRoot gives an empty root for a relative path and null for null. DriveInfo
				// rejects both with an ArgumentException, and then no check is made.
				realPath = new DriveInfo(Path.GetPathRoot( path ));
			}
			catch (ArgumentException)
			{
				return;
			}
			// Bytes to MB. Above DebugTempDiskMb nothing is logged.
			double freeMb = realPath.AvailableFreeSpace / 1024.0 / 1024.0;
			if (freeMb > HealthStatus.DebugTempDiskMb)
				return;

			// this computer suddenly doesn't have the disk-space it requires to run Elteno
			var postfix = Localization.FormatInvariant("More space is needed for Elteno to function correctly.");
			var msg = Localization.FormatInvariant("A temp file was created at {0}. Available free disk space is only {1:0.00} GB.", path, freeMb/1024.0);
			// The first threshold exceeded sets the level, checked Info, then Warn, then Panic. At
			// or below PanicTempDiskMb an error is logged. The message shows GB, so 1536 MB
			// appears as "1.50 GB".
			if (freeMb > HealthStatus.InfoTempDiskMb)
			{
				if (Log.IsDebugEnabled)
					{ Log.Debug(msg); }
			}
			else if (freeMb > HealthStatus.WarnTempDiskMb)
			{
				Log.Info(msg + " Consider doing something about it.");
			}
			else if (freeMb > HealthStatus.PanicTempDiskMb)
			{
				Log.Warn(msg + " " + postfix);
			}
			else
			{
				Log.Error(msg + " " + postfix);
			}
		}
		#endregion

		#region Temp on disk

		/// <summary>
		/// 1024 * 1024 = 1,048,576 bytes.
		/// </summary>
		private const long Mb = 1024 * 1024;

		#endregion

		#region Temp directory cleanup

		/// <summary>
		/// Recursively deletes temporary files in the product's temp directory and sub-directories.
		/// </summary>
		/// <param name="currentUnsafeProcessId">Current process id for the executing process. Pass 0 to disable special ignore non-active process logic.</param>
		/// <param name="cleanOlderThanUtc">Min (greatest lower bound) last known (modify) UTC timestamp to delete.</param>
		/// <param name="filePattern">Regex file name pattern to delete.</param>
		/// <param name="basePath">Current base folder path of recursion.</param>
		/// <param name="level">Current recursive call depth.</param>
		/// <returns>The number of deleted files.</returns>
		private static int CleanTempDirectoryRecursively(int currentUnsafeProcessId, DateTime cleanOlderThanUtc, string basePath, string filePattern, int level)
		{
			const int MaxRecursionDepth = 50;

			// level starts at 0, so at most 51 nested levels are visited, and deeper content is
			// left in place.
			if (level > MaxRecursionDepth)
			{
				Log.WarnFormat("CleanTempDirectoryRecursively was stopped in a very deep folder hierarchy: {0}.", basePath);
				return 0;
			}

			int filesDeleted = 0;

			string[] filesToDelete = Directory.GetFiles(basePath);
			// Delete old temp-files
			bool patternMatch = !UnitTestContext.IsInitialized && currentUnsafeProcessId > 0 && IsOldTempPath(basePath, currentUnsafeProcessId);

			foreach (string file in filesToDelete)
			{
				DateTime accessTime = File.GetLastAccessTimeUtc(file);

				// Otherwise a file must be older than the cut-off by last access time and match
				// the pattern. The match is case-sensitive here, so ".TMP" is kept.
				if (patternMatch || (accessTime < cleanOlderThanUtc && Regex.IsMatch(file, filePattern)))
				{
					if (TryDeleteFile(file))
					{
						if (Log.IsDebugEnabled)
						{
							Log.DebugFormat("deleted old temp file: {0}.", file);
						}
						filesDeleted++;
					}
				}
			}

			// Delete old temp-dirs
			// Updated the access time for a direcory in clean needs to by another process, so the sub directories can get recursive clean if it has not been run for a while.
			var subDirssToDelete = Directory.GetDirectories(basePath);
				
			try
			{
				foreach (string folder in subDirssToDelete)
				{
					//Try to recude the risk of deleting a temp folder created in another process.
					int pidIndex = folder.LastIndexOf("\\", StringComparison.Ordinal);
					int pidIndex2 = folder.LastIndexOf("-", StringComparison.Ordinal);

					// Folders newer than the cut-off are never deleted, only recursed into.
					bool folderIsOld = Directory.GetLastAccessTimeUtc(folder) < cleanOlderThanUtc;
					bool folderDeleted = false;
					if ( folderIsOld
						&& pidIndex > 0
						&& pidIndex2 > 0
						&& int.TryParse( folder.Substring(pidIndex2 + 1), out int pid)
						&& pid != currentUnsafeProcessId)
					{
						string id = folder.Substring(pidIndex + 1, pidIndex2 - pidIndex - 1);
						// Only folders whose prefix is exactly a TempFolderTypes name are removed
						// with all their content. The whole folder counts as one in the returned
						// total.
						if (Enum.GetNames(typeof(TempFolderTypes)).Contains(id))
						{
							Directory.Delete(folder, true);
							folderDeleted = true;
							filesDeleted++;
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat("deleted old temp folder: {0}.", folder);
							}
						}
					}

					// no extra error checking since this won't do anything if there are files left in the folders
					if (!folderDeleted)
					{
						// recursive old files
						filesDeleted += CleanTempDirectoryRecursively(
							currentUnsafeProcessId, cleanOlderThanUtc, folder, filePattern, level + 1);

						//Delete folder (if empty - no access to this is recurisve call).
						try
						{
							if (folderIsOld)
							{
								// A non-recursive delete succeeds only if the recursion left the
								// folder empty; otherwise the catches below swallow the failure.
								Directory.Delete(folder);
							}
						}
						catch (IOException)
						{
							//Folder not empty
						}
						catch (UnauthorizedAccessException)
						{
							//Folder not empty?
						}
						catch (ArgumentException)
						{
							//Folder not empty?
						}
					}
				}
			}
			catch (Exception e)
			{	//Ignore, no logging, not needed for customer.
				_ = e;
			}

			return filesDeleted;
		}

		private static bool IsOldTempPath(string basePath, int currentUnsafeProcessId)
		{
			var folderName = Path.GetFileName(basePath);
			if (folderName == null)
			{
				return false;
			}

			// Strips one leading run of letters and a dash. "Abc-1234" gives "1234", a bare "1234"
			// stays as it is, and "Abc-Def-12" gives "Def-12", which fails to parse.
			var excludingCategory = Regex.Replace(folderName, "^[A-Za-z]+[-]", string.Empty);
			// Only a positive number that differs from the current pid marks the folder as left by
			// another process.
			return int.TryParse(excludingCategory, NumberStyles.Integer, Localization.InvariantCulture, out int unsafeParsedProcessId)
				&& unsafeParsedProcessId > 0 && unsafeParsedProcessId != currentUnsafeProcessId;
		}

		#endregion

		#region Extensions

		//Raise exception in debug mode to easy find permission issues
		[DebuggerNonUserCode]
		private static void RemoveFiles(DirectoryInfo directory)
		{
			Robustness.ValidateArgumentNotNull("directory", directory);

			foreach (FileInfo file in directory.GetFiles())
			{
				try
				{
					file.Delete();
				}
				catch (IOException)
				{
					//Ignore
				}
				catch (UnauthorizedAccessException)
				{
					//Ignore
				}
			}
		}

		/// <summary>
		/// Gets the file name with the given suffix (extension, without the dot) at its end: the
		/// name as it is when it already ends with it (in any case), else the name with "." and
		/// the suffix appended. "report" and "pdf" give "report.pdf".
		/// </summary>
		internal static string EnsureFileSuffix(string fileName, string suffix)
		{
			string ending = "." + suffix;
			return fileName.EndsWith(ending, StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ending;
		}

		#endregion

		#endregion
	}
}
