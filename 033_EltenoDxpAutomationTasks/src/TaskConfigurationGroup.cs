/*
 * Holds the automation task settings as a process-wide singleton built once, either from an
 * explicit file through Configure or lazily from the application's own configuration on first
 * access to Instance. Once an instance exists, later Configure calls return without effect, so
 * whichever path runs first decides the settings. Both paths pull the same three sections and then
 * log them at debug level with secrets masked.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using log4net;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks
{
	internal class TaskConfigurationGroup : ConfigurationSectionGroup
	{
		private static TaskConfigurationGroup internalInstance;

		private static readonly ILog Log = LogManager.GetLogger(typeof(TaskConfigurationGroup));

		public static TaskConfigurationGroup Instance
		{
			get
			{
				// In the worker host the default application configuration is not used; Instance
				// throws there unless Configure has already run.
				if (internalInstance == null)
				{
					// this is needed since I don't know how to do conditionalization in the app.config files.
					if (Assembly.GetEntryAssembly() != null && string.Equals(Assembly.GetEntryAssembly().ManifestModule.Name, "Elteno.Dxp.Worker.Host.exe", StringComparison.OrdinalIgnoreCase))
					{
						throw new InvalidOperationException("Automation settings are not initiated before usage.");
					}

					// Each section comes from the application's default configuration by its full
					// group/section path; a section missing from it leaves that property null,
					// which LogSettings tolerates.
					internalInstance = new TaskConfigurationGroup
					{
						SaveAnalysisSettings = (SaveAnalysisSettings)ConfigurationManager.GetSection("elteno.dxp.automation.tasks/saveAnalysis"),
						SmtpSettings = (SmtpSettings)ConfigurationManager.GetSection("elteno.dxp.automation.tasks/smtp"),
						TaskPreferenceSettings = (TaskPreferenceSettings)ConfigurationManager.GetSection("elteno.dxp.automation.tasks/preferences"),
					};

					LogSettings();
				}
				return internalInstance;
			}
		}

		public SaveAnalysisSettings SaveAnalysisSettings { get; private set; }
		public SmtpSettings SmtpSettings { get; private set; }
		public TaskPreferenceSettings TaskPreferenceSettings { get; private set; }

		public static void Configure(string configurationFilePath)
		{
			// First configuration wins: this check also ignores the file when Instance has already
			// loaded the default configuration.
			if (internalInstance != null)
			{
				//Tasks.config is tried to read multiple times with different paths when executing command runAutomation or 
				// when running the UI test so if its already configured we just let it be.
				// (The warning log "No entry point available." still happens for some reason in the later cases)
				return;
			}

			var configExeMap = new ExeConfigurationFileMap
			{
				ExeConfigFilename = configurationFilePath
			};

			if (!File.Exists(configExeMap.ExeConfigFilename))
			{
				throw new FileNotFoundException("Automation services configuration file not found in folder.", configExeMap.ExeConfigFilename);
			}

			var configuration = ConfigurationManager.OpenMappedExeConfiguration(configExeMap, ConfigurationUserLevel.None);
			// The cast requires the file to declare the group with this type; a missing group
			// yields null and the exception below.
			var configGroup = (TaskConfigurationGroup)configuration.GetSectionGroup("elteno.dxp.automation.tasks");

			if (configGroup == null)
			{
				throw new ConfigurationErrorsException("Could not read TaskConfigurationGroup section from " + configurationFilePath);
			}

			// Sections are looked up by their short names within the group, matching the full
			// paths used by Instance.
			configGroup.SaveAnalysisSettings = (SaveAnalysisSettings)configGroup.Sections["saveAnalysis"];
			configGroup.SmtpSettings = (SmtpSettings)configGroup.Sections["smtp"];
			configGroup.TaskPreferenceSettings = (TaskPreferenceSettings)configGroup.Sections["preferences"];

			// Assigned only after the file and group checks pass, so a failed Configure leaves no
			// instance and can be retried.
			internalInstance = configGroup;

			LogSettings();
		}

		private static void LogSettings()
		{
			if (internalInstance != null && Log.IsDebugEnabled)
			{
				if (internalInstance.SmtpSettings != null)
				{
					// Password and serial number are never written out: each appears as five
					// asterisks when set and as an empty string when not.
					Log.DebugFormat(Localization.InvariantCulture, "Automation Services 'elteno.dxp.automation.tasks/smtp' settings: UseTls={0}, UseWindowsAuthentication={1}, name={2} ({3}), UseCertificates={4}, StoreLocation={5}, StoreName={6}, SerialNumber={7}",
						internalInstance.SmtpSettings.UseTls,
						internalInstance.SmtpSettings.Authentication.UseWindowsAuthentication,
						internalInstance.SmtpSettings.Authentication.Username, string.IsNullOrEmpty(internalInstance.SmtpSettings.Authentication.Password) ? string.Empty : "*****",
						internalInstance.SmtpSettings.Certificates.UseCertificates, internalInstance.SmtpSettings.Certificates.StoreLocation,
						internalInstance.SmtpSettings.Certificates.StoreName, string.IsNullOrEmpty(internalInstance.SmtpSettings.Certificates.SerialNumber) ? string.Empty : "*****");
				}

				if (internalInstance.SaveAnalysisSettings != null)
				{
					Log.DebugFormat(Localization.InvariantCulture, "Automation Services 'elteno.dxp.automation.tasks/saveAnalysis' settings: ForceUpdateBehaviorManualWhenEmbeddingData={0}",
						internalInstance.SaveAnalysisSettings.ForceUpdateBehaviorManualWhenEmbeddingData);
				}

				if (internalInstance.TaskPreferenceSettings != null)
				{
					Log.DebugFormat("Automation Services 'elteno.dxp.automation.tasks/preferences' settings: {0}", internalInstance.TaskPreferenceSettings.GetAllKeyValuesForLogging());
				}
			}
		}
	}
}
