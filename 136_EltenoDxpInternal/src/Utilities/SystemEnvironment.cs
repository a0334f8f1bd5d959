using System;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Tells which Windows version the process runs on, for code that works around the look of
	/// older native controls.
	/// </summary>
	internal static class SystemEnvironment
	{
		/// <summary>
		/// True on Windows XP (NT 5.1) or later.
		/// </summary>
		public static bool IsAtLeastWindowsXP
		{
			get { return IsAtLeastWindows(new Version(5, 1)); }
		}

		/// <summary>
		/// True on Windows Vista (NT 6.0) or later.
		/// </summary>
		public static bool IsAtLeastWindowsVista
		{
			get { return IsAtLeastWindows(new Version(6, 0)); }
		}

		private static bool IsAtLeastWindows(Version version)
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && os.Version >= version;
		}
	}
}
