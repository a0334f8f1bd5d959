using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	/// <summary>
	/// Operations for Oracle Essbase Client
	/// </summary>
	internal static class OracleEssbaseClient
	{
		/// <summary>
		/// Holds the link to the Oracle Enterprise Performance Management download location.
		/// </summary>
		internal const string DownloadLocationLink = "https://edelivery.oracle.com/";

		/// <summary>
		/// The directory holding the runtime components within the Oracle Essbase Client installer.
		/// </summary>
		internal const string RuntimeClientDirectory = @"common\EssbaseRTC-64\11.1.2.0";

		// The folder within the RuntimeClientDirectory holding Essbase specific DLLs. 
		private const string RuntimeClientDirectoryBin = @"common\EssbaseRTC-64\11.1.2.0\bin";

		/// <summary>
		/// Return the location of an existing Oracle Essbase Client installation
		/// </summary>
		/// <returns>The path to an Oracle Essbase Client installation. Otherwise <c>null</c></returns>
		/// <remarks>
		/// Will only return a non-null value if the Oracle Essbase client has the require files needed to run the XNA Connector.
		/// </remarks>
		internal static string TryToLocateOracleEssbaseClient()
		{
			// EPM_ORACLE_HOME takes priority over the fixed locations, but only when it passes the
			// same validation.
			var currentValue = Environment.GetEnvironmentVariable("EPM_ORACLE_HOME");
			if (!string.IsNullOrWhiteSpace(currentValue) &&
				IsOracleEssbaseClientDirectory(new DirectoryInfo(currentValue)))
			{
				return currentValue;
			}

			// The candidates are checked in order and the first valid one wins; the result is null
			// when none qualifies.
			return new[] { @"C:\Oracle\Middleware\EPMSystem11R1", @"C:\Program Files\Oracle\Middleware\EPMSystem11R1", @"C:\Program Files (x86)\Oracle\Middleware\EPMSystem11R1" }
				.FirstOrDefault(baseDir => IsOracleEssbaseClientDirectory(new DirectoryInfo(baseDir)));
		}

		/// <summary>
		/// Checks whether the given directory is a validate Oracle Essbase Client install directory.
		/// </summary>
		/// <param name="directory">The directory to examine</param>
		/// <returns><c>true</c> if the directory holds an Oracle Essbase Client install directory.</returns>
		internal static bool IsOracleEssbaseClientDirectory(DirectoryInfo directory)
		{
			if (directory == null)
			{
				return false;
			}

			// A directory is valid only when bin, the runtime client bin, and all three required
			// files exist.
			var oracleBinDir = new DirectoryInfo(Path.Combine(directory.FullName, "bin"));
			if (!oracleBinDir.Exists)
			{
				return false;
			}

			var essbaseBinDir = new DirectoryInfo(Path.Combine(directory.FullName, RuntimeClientDirectoryBin));
			if (!essbaseBinDir.Exists)
			{
				return false;
			}

			var essapinu = new FileInfo(Path.Combine(essbaseBinDir.FullName, "essapinu.dll"));
			var essotlnu = new FileInfo(Path.Combine(essbaseBinDir.FullName, "essotlnu.dll"));
			var essbaseMdb = new FileInfo(Path.Combine(essbaseBinDir.FullName, "essbase.mdb"));

			return essapinu.Exists && essotlnu.Exists && essbaseMdb.Exists;
		}

		/// <summary>
		/// Gets version information for the given Oracle Essbase Client root directory.
		/// </summary>
		/// <param name="rootDirectory">The Oracle Essbase Client's root directory</param>
		/// <returns>
		/// An array of version information. Use <c>string.Compare</c> to check whether one version information is greater than the other.
		/// The entire array is empty if the version information couldn't be found.
		/// </returns>
		internal static string[] GetVersionInformation(string rootDirectory)
		{
			// rootDirectory is the client root; the DLL is looked up under the runtime client bin
			// folder.
			var essapinu = Path.Combine(rootDirectory, RuntimeClientDirectoryBin, "essapinu.dll");

			try
			{
				// A null product version becomes empty, so the loop does not run and an empty
				// array is returned.
				var versionString = FileVersionInfo.GetVersionInfo(essapinu).ProductVersion ?? string.Empty;

				var versionInformations = new List<string>();
				var endIndex = 0;
				while (endIndex < versionString.Length)
				{
					var startIndex = endIndex;
					while (endIndex < versionString.Length && char.IsDigit(versionString[endIndex]))
					{
						endIndex++;
					}

					if (startIndex == endIndex)
					{
						return Array.Empty<string>();
					}

					versionInformations.Add(versionString.Substring(startIndex, endIndex - startIndex));

					if (endIndex >= versionString.Length)
					{
						break;
					}
					else if (versionString[endIndex] == '.')
					{
						endIndex++;
					}
					else
					{
						return Array.Empty<string>();
					}
				}

				return versionInformations.ToArray();
			}
			catch (FileNotFoundException)
			{
				// Only a missing file is turned into an empty result; other exceptions reach the
				// caller.
				return Array.Empty<string>();
			}
		}
	}
}
