/*
 * Builds human-readable descriptions of the operating system, .NET runtime, machine and process
 * for startup logging. On Windows most values come from HKLM registry keys, with Environment or
 * RuntimeInformation values as fallbacks, while Linux uses RuntimeInformation and Environment
 * directly. OS name and version both read the build number so they can report builds of 22000 and
 * above as Windows 11. The .NET description maps the registry release number onto framework
 * labels. The Log methods combine a machine string and a process string, and the memory-aware
 * variant also warns about small temp disks.
 */
using Microsoft.Win32;
using log4net;
using System;
using Elteno.Dxp.Internal.Utilities;
using System.Reflection;
using System.Runtime.InteropServices;

using static Elteno.Dxp.Internal.Utilities.RegistrySettings;

namespace Elteno.Dxp.Internal.Diagnostics
{
	internal static class SystemInformation
	{
		/// <summary>
		/// Release value that GetLongNetVersion labels as .NET Core 5.0 or later. It is matched
		/// exactly, before the descending threshold checks.
		/// </summary>
		private const int NetCoreRelease = 1500000;

		private static readonly ILog Log = LogManager.GetLogger(typeof(SystemInformation));
		private const long Gb = 1024L * 1024L * 1024L;

		public static string GetProcessorArchitecture()
		{
			return RuntimeInformation.ProcessArchitecture.ToString();
		}

		/// <summary>
		/// Starts from the registry ProductName, or falls back to OSDescription if that is
		/// unreadable. For builds of 22000 and above, "Windows 10" in the name is rewritten to
		/// "Windows 11", and DisplayVersion is appended when present. For example, "Windows 10 Pro"
		/// at build 22631 with DisplayVersion 23H2 becomes "Windows 11 Pro 23H2".
		/// </summary>
		public static string GetOsProductName()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return RuntimeInformation.OSDescription;
			}

			if (!TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", string.Empty, out string name))
			{
				return RuntimeInformation.OSDescription;
			}

			int niceVersion = GetOsVersionBuildNumber();
			if ( niceVersion >= 22000)
			{
				name = name.Replace("Windows 10", "Windows 11");
			}
			if (TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "DisplayVersion", string.Empty, out string verison))
			{
				name += " " + verison;
			}
			return name;
		}

		/// <summary>
		/// Returns -1 when CurrentBuildNumber is missing or not an integer, which keeps every
		/// "&gt;= 22000" check in this class false.
		/// </summary>
		public static int GetOsVersionBuildNumber()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return Environment.OSVersion.Version.Build;
			}

			int build;
			if (TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuildNumber", null, out string versionBuildString) && int.TryParse(versionBuildString, out build))
			{
				return build;
			}
			return -1;
		}

		/// <summary>
		/// Prefers the LCUVer string, swapping its leading "10" for "11" on builds of 22000 and
		/// above. For example, "10.0.22631.2861" becomes "11.0.22631.2861". Otherwise it assembles
		/// major.minor.build from the registry, for example 10, 0 and 19045 give "10.0.19045". A
		/// missing major or minor number falls back to Environment.OSVersion.
		/// </summary>
		public static string GetOsVersion()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return Environment.OSVersion.Version.ToString();
			}

			int niceBuild = GetOsVersionBuildNumber();
			if (TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "LCUVer", null, out string version))
			{
				if (!string.IsNullOrEmpty(version) && version.StartsWith("10") && niceBuild >= 22000)
				{
					return "11" + version.Substring(2);
				}
				else
				{
					return version;
				}
			}

			int major;
			if (!TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber", -1, out major))
			{
				return Environment.OSVersion.Version.ToString();
			}
			if (major == 10 && niceBuild >= 22000)
			{
				major = 11;
			}

			int minor;
			if (!TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber", -1, out minor))
			{
				return Environment.OSVersion.Version.ToString();
			}

			return $"{major}.{minor}.{niceBuild}";
		}

		/// <summary>
		/// Appends " - ReleaseId" when that value exists, then the version in parentheses.
		/// </summary>
		public static string GetOsNameAndVersion()
		{
			string productName = GetOsProductName();
			if (TryGetRegistryValue("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ReleaseId", string.Empty, out string release))
			{
				productName += $" - {release}";
			}

			return productName + " (" + GetOsVersion() + ")";
		}

		public static int GetNetRelease()
		{
			int release;
			// Uses the release number whether or not the registry read succeeded, so -1 comes back
			// when it failed.
			GetNetVersion(out _, out release);
			return release;
		}

		public static string GetNetVersion()
		{
			string version;
			GetNetVersion(out version, out _);
			return version;
		}

		/// <summary>
		/// With a registry release, thresholds are tested from highest to lowest, so the first
		/// match wins. For example, release 461900 fails the 533320, 528040 and 528033 checks but
		/// passes 461808, giving the 4.7.2 label.
		/// </summary>
		public static string GetLongNetVersion()
		{
			string version;
			int release;
			if (GetNetVersion(out version, out release))
			{
				if (release == NetCoreRelease)
				{
					return version + " (.NET Core 5.0 or later)";
				}
				else if (release >= 533320)
				{
					return version + " (.NET Framework 4.8.1)";
				}
				else if (release >= 528040)
				{
					return version + " (.NET Framework 4.8)";
				}
				else if (release >= 528033)
				{
					return version + " (.NET Framework 4.8.0 pre-release)";
				}
				else if (release >= 461808)
				{
					return version + " (.NET Framework 4.7.2)";
				}
				else if (release >= 461308)
				{
					return version + " (.NET Framework 4.7.1)";
				}
				else if (release >= 460798)
				{
					return version + " (.NET Framework 4.7)";
				}
				else if (release >= 394802)
				{
					return version + " (.NET Framework 4.6.2)";
				}
				else if (release >= 394254)
				{
					return version + " (.NET Framework (4.6.1)";
				}
				else if (release >= 393295)
				{
					return version + " (4.6.0)";
				}
				else if (release >= 379893)
				{
					return version + " (.NET Framework (4.5.2)";
				}
				else if (release >= 378675)
				{
					return version + " (.NET Framework (4.5.1)";
				}
				else if (release >= 378389)
				{
					return version + " (.NET Framework (4.5.0)";
				}
				else
				{
					return version + " (.NET Framework)";
				}
			}
			else
			{
				// Here version is Environment.Version, so the label is chosen by exact string
				// match and unknown strings are returned unlabelled.
				switch (version)
				{
					case "4.0.30319.42000":
						return version + " (4.6, 4.7 or 4.8)";

					case "4.0.30319.34209":
						return version + " (4.5.2)";

					case "4.0.30319.34014":
					case "4.0.30319.18444":
					case "4.0.30319.18408":
						return version + " (4.5.1)";

					case "4.0.30319.18010":
					case "4.0.30319.17929":
					case "4.0.30319.17626":
					case "4.0.30319.18052":
					case "4.0.30319.18063":
						return version + " (4.5.0)";

					default:
						return version;
				}
			}
		}

		/// <summary>
		/// Succeeds only if both Version and Release are read. The result is "Version.Release", for
		/// example "4.8.0" and 533320 give "4.8.0.533320". On failure both outputs are replaced
		/// with Environment.Version and -1.
		/// </summary>
		private static bool GetNetVersion(out string version, out int release)
		{
			string registrySubKey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full";
			if (TryGetRegistryValue(registrySubKey, "Version", "---", out version) && TryGetRegistryValue(registrySubKey, "Release", -1, out release))
			{
				version = $"{version}.{release}";
				return true;
			}

			version = Environment.Version.ToString();
			release = -1;
			return false;
		}

        public static string MallocAssembliesLoaded { get; set; } = string.Empty;
        public static int MallocArenaMax { get; set; } = -1;

		/// <summary>
		/// Writes the machine line and then the process line, only when Info is enabled. The
		/// memory-aware string may also emit the temp-disk warning.
		/// </summary>
		public static void LogSystemEnvironment(ILog log, IMemoryStatus memoryStatus)
		{
			if (log.IsInfoEnabled)
			{
				log.Info(GetMachineEnvironmentLogString(memoryStatus));
				log.Info(GetProcessEnvironmentLogString());
			}
		}

        public static void LogSystemEnvironment(ILog log)
        {
            if (log.IsInfoEnabled)
            {
                log.Info(GetMachineEnvironmentLogString());
                log.Info(GetProcessEnvironmentLogString());
            }
        }

		/// <summary>
		/// Sizes are converted to gigabytes. A warning goes to this class's own logger when free
		/// temp disk is under twice the RAM: 16 GB RAM with 20 GB free warns, because 20 &lt; 32.
		/// The warning is issued on every call, independent of the caller's log.
		/// </summary>
		public static string GetMachineEnvironmentLogString(IMemoryStatus memoryStatus)
		{
			var ramSizeGb = memoryStatus.TotalPhys / (double)Gb;
			var ramAvailGb = memoryStatus.AvailPhys / (double)Gb;
            var availableTempDiskSpaceInGigaBytes = (double)InternalIOUtilities.AvailableTempDiskSpace / Gb;

            if (availableTempDiskSpaceInGigaBytes < ramSizeGb * 2)
			{
				Log.Warn($"This machine has {ramSizeGb:0.##} GB RAM and only {availableTempDiskSpaceInGigaBytes:0.##} GB available temp disk. " +
				  "It's recommended to have a temp disk size of at least two times the installed RAM size.");
			}

			return $"Machine environment: Name={Environment.MachineName}, OS Version={GetOsNameAndVersion()}, " +
				$"Is 64 bit OS={Environment.Is64BitOperatingSystem}, Processor count={Environment.ProcessorCount}, " +
				$"RAM size={ramSizeGb:0.##} GB, RAM available={ramAvailGb:0.##} GB, " +
				$".NET version={GetLongNetVersion()}, available temp disk={availableTempDiskSpaceInGigaBytes:0.##} GB.";
		}

        /// <summary>
        /// Same line as the memory-aware overload, but without the RAM fields and without the
        /// temp-disk check.
        /// </summary>
        public static string GetMachineEnvironmentLogString()
        {
            var availableTempDiskSpaceInGigaBytes = (double)InternalIOUtilities.AvailableTempDiskSpace / Gb;
            
            return $"Machine environment: Name={Environment.MachineName}, OS Version={GetOsNameAndVersion()}, " +
                $"Is 64 bit OS={Environment.Is64BitOperatingSystem}, Processor count={Environment.ProcessorCount}, " +
                $".NET version={GetLongNetVersion()}, available temp disk={availableTempDiskSpaceInGigaBytes:0.##} GB.";
        }

        public static string GetProcessEnvironmentLogString()
		{
			// Off Windows the domain and user name are joined by two backslash characters, since
			// the literal escapes two.
			string identity = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? WindowsIdentityHandler.GetCurrentName() : Environment.UserDomainName + "\\\\" + Environment.UserName;
			string verificationMessage = " (official build)";

			string productIdentity = $"Product version={ProductConstants.ProductVersionName} {ProductConstants.SourceVersion} {ProductConstants.SourceRevision} {verificationMessage}";
			string productVersion = $"Build version={ProductConstants.ProductBuildVersionString}";
			string assemblyVersion = $"Assembly version={Assembly.GetExecutingAssembly().GetName().Version}";
			string runUser = $"Runs as={identity}";
			string processId = $"Process ID={ProductConstants.GetProcessId()}";
			string bitness = $"Is 64 bit process={Environment.Is64BitProcess}";
			return $"Process environment: {productIdentity}, {productVersion}, {assemblyVersion}, {runUser}, {bitness}, {processId}.";
		}

		/// <summary>
		/// Every registry read in this class goes through here against HKEY_LOCAL_MACHINE.
		/// </summary>
		private static bool TryGetRegistryValue<T>(string path, string valueName, T defaultValue, out T value)
		{
			return RegistrySettings.TryGetRegistryValue(RegistryHive.LocalMachine, path, valueName, defaultValue, out value, true);
		}
	}
}
