/*
 * Reads the automation security section from configuration and uses it to decide whether a file
 * path may be accessed or deleted. ConfigureAfterCreate must run before validation, because it
 * turns the configured folders into absolute paths against a root folder. Without that call, a
 * section with allowAll set to false rejects every path. ValidatePath checks that a path lies
 * under one of those folders. ValidateDeletePath also checks that the file exists and limits how
 * old its creation and last write times may be. Refusals are logged and thrown with messages that
 * name the setting to change.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;

using log4net;

using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// Settings for the security schema built into the automation framework.
	/// </summary>
	internal class SecuritySettings : ConfigurationSection
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SecuritySettings));
		/// <summary>
		/// Holds the absolute allowed folders and is filled only by ConfigureAfterCreate, so it
		/// stays empty when allowAll is true.
		/// </summary>
		private readonly List<string> allowedFilePaths = new List<string>();


		internal SecuritySettings() { }

		#region Configuration elements

		[ConfigurationCollection(typeof(AllowedPathSettings))]
		private class AllowedPathSettingsCollection : ConfigurationElementCollection
		{
			/// <summary>
			/// Defaults to true, so unless allowAll="false" is written, every path passes and the
			/// folder list is ignored.
			/// </summary>
			[ConfigurationProperty("allowAll", DefaultValue = true)]
			public bool AllowAll
			{
				get { return (bool)this["allowAll"]; }
			}

			protected override ConfigurationElement CreateNewElement()
			{
				return new AllowedPathSettings();
			}

			protected override object GetElementKey(ConfigurationElement element)
			{
				return ((AllowedPathSettings)element).Path;
			}
		}

		private class AllowedPathSettings : ConfigurationElement
		{
			[ConfigurationProperty("path", IsKey = true, IsRequired = true)]
			public string Path
			{
				get { return (string)this["path"]; }
			}
		}

		/// <summary>
		/// A negative value turns off the existence and age checks in ValidateDeletePath, but the
		/// folder check still applies.
		/// </summary>
		[ConfigurationProperty("allowDeleteOfFilesModifiedLastMinutes", DefaultValue = 30)]
		public int AllowDeleteOfFilesModifiedLastMinutes
		{
			get { return (int)this["allowDeleteOfFilesModifiedLastMinutes"]; }
		}

		public bool AllowAllFilePaths
		{
			get { return AllowedFilePathList.AllowAll; }
		}

		internal List<string> AllowedFilePaths
		{
			get { return allowedFilePaths; }
		}

		[ConfigurationProperty("allowedFilePaths", IsRequired = false)]
		private AllowedPathSettingsCollection AllowedFilePathList
		{
			get { return (AllowedPathSettingsCollection)this["allowedFilePaths"]; }
		}

		#endregion

		/// <summary>
		/// Each call appends, so calling it twice lists every folder twice. Example: root C:\root
		/// with "exports" gives C:\root\exports, and "..\shared" gives C:\shared. A rooted entry
		/// such as D:\out is kept as is by Path.Combine. Empty entries are skipped.
		/// </summary>
		public void ConfigureAfterCreate(string rootPath)
		{
			if (AllowAllFilePaths)
			{
				return;
			}

			foreach (AllowedPathSettings allowedFilePath in AllowedFilePathList)
			{
				if (string.IsNullOrEmpty(allowedFilePath.Path) == false)
				{
					allowedFilePaths.Add(Path.GetFullPath(Path.Combine(rootPath, allowedFilePath.Path)));
				}
			}
		}

		/// <summary>
		/// The folder check runs first, so a path outside the allowed folders is refused before its
		/// existence or age is examined.
		/// </summary>
		public void ValidateDeletePath(string localOrGlobalPath)
		{
			ValidatePath(localOrGlobalPath);

			if (AllowDeleteOfFilesModifiedLastMinutes < 0)
			{
				// skip validation
				return;
			}

			// can only delete on paths already validated
			string absoluteFilePath = Path.GetFullPath(localOrGlobalPath);

			if (File.Exists(absoluteFilePath) == false)
			{
				Log.ErrorFormat(CultureInfo.InvariantCulture,
					"Access to the file '{0}' failed since it do not exist.", absoluteFilePath);

				// are mapping of exceptions during an execute to a message that the end user can often understand
				throw new FileNotFoundException(
					Localization.FormatInvariant("The path '{0}' to delete do not exist.", absoluteFilePath));
			}

			DateTime created = File.GetCreationTime(absoluteFilePath);
			DateTime modified = File.GetLastWriteTime(absoluteFilePath);
			// Example: with 30 minutes at 10:00 the cutoff is 09:30. A file created and last written
			// after 09:30 may be deleted, one created or written at 09:00 throws.
			DateTime allowedDateTimeToConsider = DateTime.Now - TimeSpan.FromMinutes(AllowDeleteOfFilesModifiedLastMinutes);

			// Both times must be strictly later than the cutoff, so a file just created but
			// carrying an older last write time is still refused.
			if (created > allowedDateTimeToConsider && modified > allowedDateTimeToConsider)
			{
				return;
			}

			Log.ErrorFormat(CultureInfo.InvariantCulture,
				"Access to the file '{0}' is not allowed since deletion is only allowed on files modified the last {1} minutes. " +
				"Created: {2}, Modified: {3}, Min write time {4}. " +
				"\nTo allow the file to be deleted change 'Elteno.Dxp.Automation.Framework/security/allowDeleteOfFilesModifiedLastMinutes' setting in 'Elteno.Dxp.Worker.Automation.config'.",
				absoluteFilePath, AllowDeleteOfFilesModifiedLastMinutes, created, modified, allowedDateTimeToConsider);

			throw new UnauthorizedAccessException(
				Localization.FormatInvariant(
					"Cannot delete file '{0}' due to setting 'Elteno.Dxp.Automation.Framework/security/allowDeleteOfFilesModifiedLastMinutes' in 'Elteno.Dxp.Worker.Automation.config'.",
					absoluteFilePath));
		}


		/// <summary>
		/// Null or empty input throws even when all paths are allowed, because the argument check
		/// comes first. The path is made absolute against the current directory with ".."
		/// collapsed, so C:\root\exports\..\secret.txt is judged as C:\root\secret.txt.
		/// </summary>
		public void ValidatePath(string localOrGlobalPath)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("localOrGlobalPath", localOrGlobalPath);

			if (AllowAllFilePaths)
			{
				return;
			}

			string absoluteFilePath = Path.GetFullPath(localOrGlobalPath);

			if (allowedFilePaths.Any(allowedPath => IsInsideAllowedPath(absoluteFilePath, allowedPath)))
			{
				// file is allowed to be accessed
				return;
			}

			Log.WarnFormat(
				"Access to the file '{0}' is not allowed. The file does not reside in one of the paths specified by the 'Elteno.Dxp.Automation.Framework/security/allowedFilePaths' setting in 'Elteno.Dxp.Worker.Automation.config'.",
				absoluteFilePath);

			// are mapping of exceptions during an execute to a message that the end user can often understand
			throw new UnauthorizedAccessException(
				Localization.FormatInvariant(
					"Cannot access file '{0}' due to setting 'Elteno.Dxp.Automation.Framework/security/allowedFilePaths' in 'Elteno.Dxp.Worker.Automation.config'.",
					absoluteFilePath));
		}

		/// <summary>
		/// Compares case-insensitively and requires a separator after the folder name. So C:\data
		/// allows C:\data itself and C:\data\a.txt, but not C:\database\a.txt. The last-character
		/// lookup needs a non-empty folder, which the absolute paths built by ConfigureAfterCreate
		/// always are.
		/// </summary>
		private static bool IsInsideAllowedPath(string absoluteFilePath, string allowedPath)
		{
			if (string.Equals(absoluteFilePath, allowedPath, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			char last = allowedPath[allowedPath.Length - 1];
			string prefix = last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar
				? allowedPath
				: allowedPath + Path.DirectorySeparatorChar;

			return absoluteFilePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}
	}
}
