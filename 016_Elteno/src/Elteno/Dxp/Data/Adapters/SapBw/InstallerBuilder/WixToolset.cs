/*
 * Finds a usable bin directory for the toolset. TryToLocateWixExecutables scans the two fixed
 * Program Files roots for folders matching 'WiX Toolset v*' and reads the number after the 'v'
 * from each name. It keeps the bin subfolder with the highest such number that
 * IsWixToolsetDirectory accepts, and returns its full path, or an empty string if none qualifies.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
    internal static class WixToolset
    {
        internal const string WixDownloadLocationLink = @"http://wixtoolset.org/releases/";

        internal static string TryToLocateWixExecutables()
        {
            string[] roots = new string[] { @"C:\Program Files (x86)", @"C:\Program Files" };
            DirectoryInfo result = null;
            double bestVersion = -1.0;
            foreach (string root in roots)
            {
                DirectoryInfo wixDir = new DirectoryInfo(root);
                if (!wixDir.Exists)
                {
                    continue;
                }
                DirectoryInfo[] wixDirs = wixDir.GetDirectories("WiX Toolset v*");
                if (wixDirs.Length > 0)
                {
                    Regex regex = new Regex(@"wix toolset v(\d+\.\d+).*", RegexOptions.IgnoreCase);
                    foreach (DirectoryInfo dir in wixDirs)
                    {
                        Match match = regex.Match(dir.Name);
                        double version;
                        // For 'WiX Toolset v3.14' the group is '3.14', parsed invariantly as 3.14;
                        // names that do not match are skipped.
                        if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                        {
                            DirectoryInfo[] binDirs = dir.GetDirectories("bin");
                            // The strict comparison keeps the first folder found on a tie, and the
                            // x86 root is scanned first.
                            if (binDirs.Length > 0 && IsWixToolsetDirectory(binDirs[0]) && version > bestVersion)
                            {
                                result = binDirs[0];
                                bestVersion = version;
                            }
                        }
                    }
                }
            }
            return result == null ? string.Empty : result.FullName;
        }

        internal static bool IsWixToolsetDirectory(DirectoryInfo directory)
        {
            // Both candle.exe and light.exe must sit directly in the directory, because GetFiles
            // searches only the top level here.
            return directory != null && directory.Exists && directory.GetFiles("candle.exe").Length > 0 && directory.GetFiles("light.exe").Length > 0;
        }
    }
}
