namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System.Globalization;
	using System.IO;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Locates the WiX Toolset that builds the MSI file: the bin folder, holding candle.exe and
	/// light.exe, of the highest "WiX Toolset v&lt;major&gt;.&lt;minor&gt;" in the Program Files folders.
	/// </summary>
	internal static class WixToolset
	{
		/// <summary>
		/// Returns the bin folder of the highest WiX Toolset version found, or an empty string.
		/// </summary>
		internal static string TryToLocateWixExecutables()
		{
			DirectoryInfo result = null;
			double bestVersion = -1.0;
			Regex regex = new Regex(@"wix toolset v(\d+\.\d+).*", RegexOptions.IgnoreCase);
			foreach (string root in new[] { @"C:\Program Files (x86)", @"C:\Program Files" })
			{
				DirectoryInfo rootDir = new DirectoryInfo(root);
				if (!rootDir.Exists)
				{
					continue;
				}

				foreach (DirectoryInfo dir in rootDir.GetDirectories("WiX Toolset v*"))
				{
					Match match = regex.Match(dir.Name);
					double version;
					if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
					{
						DirectoryInfo[] binDirs = dir.GetDirectories("bin");
						if (binDirs.Length > 0 && IsWixToolsetDirectory(binDirs[0]) && version > bestVersion)
						{
							result = binDirs[0];
							bestVersion = version;
						}
					}
				}
			}
			return result == null ? string.Empty : result.FullName;
		}

		/// <summary>
		/// True when the folder exists and holds candle.exe and light.exe directly.
		/// </summary>
		internal static bool IsWixToolsetDirectory(DirectoryInfo directory)
		{
			return directory != null && directory.Exists && directory.GetFiles("candle.exe").Length > 0 && directory.GetFiles("light.exe").Length > 0;
		}
	}
}
