using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Reflection;

namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// Group definition for Automation Framework settings from App.Config.
	/// The group is 'Elteno.Dxp.Automation.Framework' and is covering some sections,
	/// where the sections are declared in the Automation Framework. To register the
	/// sections add a section like below in your App.Config configuration file in section "configSection":
	/// 
	/// <![CDATA[
	/// <!-- Configurations -->
	///	<sectionGroup name="Elteno.Dxp.Automation.Framework" >
	///	  <!-- Security Settings, nothing by default. -->
	///	  <section name="security" type="Elteno.Dxp.Automation.Framework.SecuritySettings, Elteno.Dxp.Automation.Framework"
	///	  requirePermission="false" allowLocation="false" />
	///	</sectionGroup>
	/// ]]>
	/// </summary>
	internal class AutomationFrameworkSettingsGroup : ConfigurationSectionGroup
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(AutomationFrameworkSettingsGroup));

		private static AutomationFrameworkSettingsGroup instance;

		/// <summary>
		/// Gets the instance (singleton) of Automation Framework.
		/// </summary>
		public static AutomationFrameworkSettingsGroup Instance
		{
			get
			{
				// Lazy creation with no lock. Two threads can each build an instance, and the last
				// write wins.
				if (instance == null)
				{
                    // Inside the worker host the settings must already have been set through
                    // Configure, so a null instance there is an error, not a reason to load.
                    if (Assembly.GetEntryAssembly() != null && string.Equals(Assembly.GetEntryAssembly().ManifestModule.Name, "Elteno.Dxp.Worker.Host.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        // Don't read settings from configuration class directly. It can cause a deadlock because of some dependencies which are locked.
                        // So only throw exception instead. The settings should be updated before using the value.
                        throw new InvalidOperationException("Automation settings are not initiated before usage.");
                    }

                    var instanceAutomationFrameworkSettingsGroup = new AutomationFrameworkSettingsGroup();
                    // The process is disposed after use. Its main module path is what
                    // CreateSecuritySettings uses to find the config folder.
                    using (var currentProcess = Process.GetCurrentProcess())
                    {
					    instanceAutomationFrameworkSettingsGroup.SecuritySettings = CreateSecuritySettings(
						    ConfigurationManager.GetSection(@"Elteno.Dxp.Automation.Framework/security"),
						    currentProcess.MainModule.FileName);
                    }

                    // The instance is published only after SecuritySettings is set, so readers
                    // never see a half-built group.
                    instance = instanceAutomationFrameworkSettingsGroup;
					LogSettings();
				}

				return instance;
			}
		}

		public SecuritySettings SecuritySettings { get; private set; }

		/// <summary>
		/// Configures Automation Framework using a given configuration file.
		/// </summary>
		/// <param name="configurationFilePath">The absolute path of the configuration file.</param>
		public static void Configure(string configurationFilePath)
		{
			// The first configuration wins. Later calls, including ones with a different file, are
			// ignored without notice.
			if (instance != null) { return; }

			var configurationFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configurationFilePath };
			if (!File.Exists(configurationFileMap.ExeConfigFilename))
			{
				throw new FileNotFoundException("Automation services configuration file not found in folder.", configurationFileMap.ExeConfigFilename);
			}

			// This opens the given file instead of the application's own config, so its sections
			// are separate from ConfigurationManager.GetSection.
			var config = ConfigurationManager.OpenMappedExeConfiguration(configurationFileMap, ConfigurationUserLevel.None);

			AutomationFrameworkSettingsGroup automationFrameworkSettingsGroup = null;
			try
			{
				automationFrameworkSettingsGroup =
					(AutomationFrameworkSettingsGroup)config.GetSectionGroup("Elteno.Dxp.Automation.Framework");
				if (automationFrameworkSettingsGroup != null)
				{
					automationFrameworkSettingsGroup.SecuritySettings = CreateSecuritySettings(
						automationFrameworkSettingsGroup.Sections["security"], configurationFilePath);
				}
				else
				{
					// A missing section group is not fatal. Empty SecuritySettings are used
					// instead, and a warning is logged.
					automationFrameworkSettingsGroup = new AutomationFrameworkSettingsGroup();
					automationFrameworkSettingsGroup.SecuritySettings = new SecuritySettings();
					Log.Warn("Configuration file 'Elteno.Dxp.Worker.Automation.config' is not correct."
					+ "\nCould not read section 'configuration/Elteno.Dxp.Automation.Framework'."
					+ "\nThe registration section for 'Elteno.Dxp.Automation.Framework/' can be missing."
					+ "\nIf so add 'configuration/configSections/sectionGroup(Elteno.Dxp.Automation.Framework)/' and"
					+ " 'configuration/Elteno.Dxp.Automation.Framework' from the standard configuration file.\n");
				}
			}
			catch (Exception exception)
			{
				// Wraps every failure in the try, including a cast error when the group is
				// registered under another type.
				throw new ConfigurationErrorsException(
					"Configuration file 'Elteno.Dxp.Worker.Automation.config' is not correct."
					+ "\nCould not read section 'configuration/Elteno.Dxp.Automation.Framework'."
					+ "\nThe registration section for 'Elteno.Dxp.Automation.Framework/' can be missing."
					+ "\nIf so add 'configuration/configSections/sectionGroup(Elteno.Dxp.Automation.Framework)/' and"
					+ " 'configuration/Elteno.Dxp.Automation.Framework' from the standard configuration file.\n", exception);
			}

			instance = automationFrameworkSettingsGroup;

			LogSettings();
		}

		private static SecuritySettings CreateSecuritySettings(object section, string configFilePath)
		{
			// The check is for the exact type, so subclasses of SecuritySettings are rejected as
			// well. A null section is allowed and gives null settings.
			if (section != null && section.GetType() != typeof(SecuritySettings))
			{
				throw new ConfigurationErrorsException(
					"Configuration file 'Elteno.Dxp.Worker.Automation.config' is not correct."
					+ "\nThe registration section for 'Elteno.Dxp.Automation.Framework/security/' is missing."
					+ "\nAdd 'configuration/configSections/sectionGroup(Elteno.Dxp.Automation.Framework)/section(security)'"
					+ " from the standard configuration file.\n");
			}

			var securitySettings = (SecuritySettings) section;
			
			if (securitySettings != null)
			{
				// Relative paths in the settings are taken to be relative to the folder of the
				// config file or the executable.
				var configFolder = Path.GetDirectoryName(configFilePath);
				securitySettings.ConfigureAfterCreate(configFolder);
			}
			return securitySettings;
		}

		private static void LogSettings()
		{
			// Only logs. Null settings mean path checks are skipped, as in TaskExecutionContext.
			if (instance.SecuritySettings != null)
			{
				Log.DebugFormat(Localization.InvariantCulture, "Automation Services 'Elteno.Dxp.Automation.Framework/security/allowedFilePaths' settings: AllowDeleteOfFilesModifiedLastMinutes={0}, allowAll={1}, paths='{2}'.", instance.SecuritySettings.AllowDeleteOfFilesModifiedLastMinutes, instance.SecuritySettings.AllowAllFilePaths, String.Join(", ", instance.SecuritySettings.AllowedFilePaths));
			}
		}
	}

}
