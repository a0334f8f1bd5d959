using System;
using System.Configuration;
using System.IO;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.CrashDump
{
	/// <summary>
	/// Reads and stores the local setting that turns off Windows Error Reporting for this program.
	/// The setting is kept in the appSettings of the program's configuration file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class WindowsErrorReporting
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WindowsErrorReporting));

		private const string DisabledSettingKey = "WindowsErrorReportingDisabled";

		/// <summary>
		/// Whether the local setting turns Windows Error Reporting off; false when it is not set or
		/// cannot be read.
		/// </summary>
		public static bool IsWindowsErrorReportingDisabled()
		{
			try
			{
				bool disabled;
				return bool.TryParse(ConfigurationManager.AppSettings[DisabledSettingKey], out disabled) && disabled;
			}
			catch (ConfigurationErrorsException ex)
			{
				Log.Warn("Could not read the Windows Error Reporting setting.", ex);
				return false;
			}
		}

		/// <summary>
		/// Stores whether Windows Error Reporting is turned off in the program's configuration file.
		/// </summary>
		/// <returns>False when the configuration file could not be written.</returns>
		public static bool StoreLocalSettingForWindowsErrorReporting(bool disabled)
		{
			try
			{
				Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;
				settings.Remove(DisabledSettingKey);
				settings.Add(DisabledSettingKey, disabled.ToString());
				configuration.Save(ConfigurationSaveMode.Modified);
				ConfigurationManager.RefreshSection("appSettings");
				return true;
			}
			catch (Exception ex) when (ex is ConfigurationErrorsException || ex is IOException || ex is UnauthorizedAccessException)
			{
				Log.Error("Could not store the Windows Error Reporting setting.", ex);
				return false;
			}
		}
	}
}
