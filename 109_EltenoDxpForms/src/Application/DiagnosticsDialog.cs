using InternalCxx = Elteno.Dxp.Data.Cxx;
using SystemInformation = Elteno.Dxp.Internal.Diagnostics.SystemInformation;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Xml.XPath;

using Microsoft.Win32;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services;
using Elteno.Dxp.Forms.Application.CrashDump;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Application
{
	using SortOrder = System.Windows.Forms.SortOrder;
	internal class DiagnosticsDialog : Form
	{
		static readonly ILog Logger = LogManager.GetLogger(typeof(DiagnosticsDialog));

		readonly DiagnosticsHelper helper;

		static string defaultLogFileName;
		static string defaultQueryLogFileName;
		static string defaultPerformanceCounterLogName;

		// for the logging settings gui
		bool initLogTab;

		const string ApplicationGroup = "ApplicationGroup";
		const string SystemGroup = "SystemGroup";
		const string ServerGroup = "ServerGroup";
		const string SplusGroup = "SplusGroup";
		const string RGroup = "RGroup";
		const string SNextGroup = "SNextGroup";
		const string SasGroup = "SasGroup";
		const string MatlabGroup = "MatlabGroup";

		const string LogFileName = "Elteno.Dxp.SupportDiagnostics.log";
		const string QueryLogFileName = "Elteno.Dxp.QueryLog.log";
		const string PerformanceCounterLogFileName = "PerformanceCounterLog.txt";

		const string SupportLogPatternLayout = "%date{yyyy-MM-dd'T'HH:mm:ss,fffzzz} %utcdate{ISO8601} %identity [%thread] %-5level %logger [%ndc] - %message%newline";
		const string SupportLogFileAppenderName = "Elteno.Dxp Support Diagnostics File Appender";

		const string QueryLogPatternLayout = "%-5level;%property{hostName};%property{timeStamp};%property{timeStampUtc};%property{queryId};%identity;%property{status};%property{duration};%property{rowCount};%property{columnCount};%property{dataSourceType};%property{server};%property{database};%property{databaseUser};%property{analysis};%property{visualization};%property{operation};%property{dataSourceInfo};%property{parameters};%property{queryString}%newline";

		const string PerformanceCounterLogPatternLayout = "%-5level;%property{hostName};%property{timeStamp};%property{timeStampUtc};%property{counterCategory};%property{counterName};%property{counterInstance};%property{counterValue};%property{instanceId};%property{serviceId}%newline";

		const string PerformanceCounterLogHeader = "Level;HostName;TimeStamp;UTC TimeStamp;CounterCategory;CounterName;CounterInstance;Value;InstanceId;ServiceInstanceId\r\nString;String;DateTime;DateTime;String;String;String;Real;String;String\r\n";

		const string QueryLogHeader = "Level;HostName;TimeStamp;UTC TimeStamp;QueryId;UserName;Status;DurationMs;RowCount;ColumnCount;DataSourceType;DatabaseServer;Database;DatabaseUser;Analysis;Visualization;Operation;DataSourceInfo;Parameters;QueryString\r\nString;String;DateTime;DateTime;String;String;String;Long;Long;Long;String;String;String;String;String;String;String;String;String;String\r\n";

		const int SupportLogMaxFileSizeMb = 250; // 250 MB
		const int PerformanceCounterLogBackups = 10;
		const int PerformanceCounterLogMaxFileSizeMb = 250; // 250 MB
		const int SupportLogMaxSizeRollBackups = 2;

		static readonly Dictionary<string, string> DataLoadInfoMap = new Dictionary<string, string>
		{
			{ DataLoadInfo.InfoType.TotalTableLoadTime.ToString(), Resources.DiagnosticsTotalTableLoadTime },
			{ DataLoadInfo.InfoType.EmbeddedDataLoadTime.ToString(), Resources.DiagnosticsEmbeddedDataLoadTime },
			{ DataLoadInfo.InfoType.DocumentLoadTime.ToString(), Resources.DiagnosticsDocumentLoadTime }
		};

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button copyButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button systemInfoButton;
		private System.Windows.Forms.TabPage productTabPage;
		private System.Windows.Forms.ListView fileListView;
		private System.Windows.Forms.ColumnHeader fileNameHeader;
		private System.Windows.Forms.ColumnHeader fileVersionHeader;
		private System.Windows.Forms.ColumnHeader assemblyVersionHeader;
		private System.Windows.Forms.TabPage diagnosticTabPage;
		private System.Windows.Forms.ListView versionListView;
		private System.Windows.Forms.ColumnHeader itemHeader;
		private System.Windows.Forms.ColumnHeader valueHeader;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage loggingTabPage;
		private System.Windows.Forms.Button openFolderButton;
		private System.Windows.Forms.LinkLabel logFileLinkLabel;
		private System.Windows.Forms.Label logFileLabel;
		private System.Windows.Forms.ComboBox logLevelComboBox;
		private System.Windows.Forms.Label logLevelLabel;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.Panel infoPanel;
		private System.Windows.Forms.RichTextBox infoTextBox;
		private System.Windows.Forms.PictureBox infoPictureBox;
		private System.Windows.Forms.CheckBox windowsErrorReportingDisabledCheckBox;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TabPage dumpTabPage;
		private System.Windows.Forms.Button createDumpButton;
		private System.Windows.Forms.TabPage preferencesTabPage;
		private System.Windows.Forms.ListView preferencesListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.GroupBox dumpFileGroupBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button performanceLoggerButton;
		private System.Windows.Forms.LinkLabel performanceLoggerLinkLabel;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button garbageCollectionButton;
		private System.Windows.Forms.TabPage browserInfoTabPage;

		public DiagnosticsDialog()
		{
			InitializeComponent();
			infoPictureBox.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Information_16x16;
			InitLoggingTab();
		}

		public DiagnosticsDialog(IServiceProvider serviceProvider) : this()
		{
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			fileListView.BeginUpdate();
			fileListView.Items.Clear();
			foreach (ClientInfoStringHelper.AssemblyInfo item in ClientInfoStringHelper.GetLoadedAssemblies())
			{
				fileListView.Items.Add(new ListViewItem(ClientInfoStringHelper.GetStrings(item)));
			}
			fileListView.EndUpdate();

			versionListView.BeginUpdate();
			versionListView.Items.Clear();
			ConnectivityService connectivityService = serviceProvider.GetService<ConnectivityService>();
			versionListView.Groups.Add(new ListViewGroup(ApplicationGroup, Resources.DiagnosticsApplicationInformation));
			versionListView.Groups.Add(new ListViewGroup(SystemGroup, Resources.DiagnosticsSystemInformation));
			if (!connectivityService.Serverless)
			{
				versionListView.Groups.Add(new ListViewGroup(ServerGroup, Resources.DiagnosticsServerInformation));
			}
			versionListView.Groups.Add(new ListViewGroup(SplusGroup, Resources.DiagnosticsSplusServerInformation));
			versionListView.Groups.Add(new ListViewGroup(RGroup, Resources.DiagnosticsRServerInformation));
			versionListView.Groups.Add(new ListViewGroup(SNextGroup, Resources.DiagnosticsSNextServerInformation));
			versionListView.Groups.Add(new ListViewGroup(SasGroup, Resources.DiagnosticsSasServerInformation));
			versionListView.Groups.Add(new ListViewGroup(MatlabGroup, Resources.DiagnosticsMatlabServerInformation));
			helper = new DiagnosticsHelper(serviceProvider);
			foreach (NameValueGroup item in helper.GetInformation())
			{
				var lvi = item.ToListViewItem();
				lvi.Group = versionListView.Groups[item.Group];
				if(item.Failed)
				{
					lvi.ForeColor = Color.Red;
				}
				versionListView.Items.Add(lvi);
			}
			versionListView.EndUpdate();

			// This tab depends on the server connection status, so we keep this last for this constructor
			InitPreferencesTab();

			var app = serviceProvider.GetService<Elteno.Dxp.Application.AnalysisApplication>();
			createDumpButton.Enabled = app != null && app.Document != null;

			UpdatePerformanceLoggerButton(true);
		}

		private void UpdatePerformanceLoggerButton(bool updateLogFile) {
			var cxxQLogger = InternalCxx.CxxQueryLoggerService.Instance;
			var isLogging = cxxQLogger.IsLogging;
			if (isLogging) {
				performanceLoggerButton.Text = Elteno.Dxp.Application.Properties.Resources.DiagnosticsDialog_StopPerformanceLogger;
				if (updateLogFile) {
					performanceLoggerLinkLabel.Text = cxxQLogger.CurrentLogFile;
				}
			} else {
				if (updateLogFile) {
					performanceLoggerLinkLabel.Text = GetLogFileDirectory();
				}
				performanceLoggerButton.Text = Elteno.Dxp.Application.Properties.Resources.DiagnosticsDialog_StartPerformanceLogger;
			}
		}

		private void InitPreferencesTab()
		{
			preferencesListView.BeginUpdate();
			preferencesListView.Items.Clear();
			foreach (NameValueGroup item in helper.GetPreferences())
			{
				preferencesListView.Items.Add(item.ToListViewItem());
			}
			preferencesListView.EndUpdate();
		}

		void TabControlSelected(object sender, TabControlEventArgs e)
		{
			// Special case: the diagnostics tab, we initialize the Browser Info tab when the user activates it on this
			// tab (rather than being created during loading of the tabbed dialog box).
			if (ReferenceEquals(e.TabPage, browserInfoTabPage) && browserInfoTabPage.Controls.Count == 0)
			{
				var browser = WebBrowserFactory.Create(new Uri("chrome://version"));
				browserInfoTabPage.Controls.Add(browser.AsControl());
			}

			copyButton.Enabled = !ReferenceEquals(e.TabPage, loggingTabPage);
		}

		void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		void CopyButtonClick(object sender, EventArgs e)
		{
			string text = Localization.Format(diagnosticTabPage.Text + Resources.ColonWithoutSpaceStringForDisplay + Environment.NewLine + "{0}" + Environment.NewLine + productTabPage.Text + Resources.ColonWithoutSpaceStringForDisplay + Environment.NewLine + "{1}", helper, ClientInfoStringHelper.GetString(ClientInfoStringHelper.GetLoadedAssemblies()));

			Clipboard.Clear();
			ClipboardHelper.TrySetText(text, true);
			MessageBoxUtilities.ShowLocalizedInformation(this, Resources.DiagnosticsConfirmClipboardCopy);
		}

		void SystemInfoButtonClick(object sender, EventArgs e)
		{
			try
			{
				string path = string.Empty;
				if (GetMsinfo32Path(ref path))
				{
					Process.Start(path);
				}
				else
				{
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Resources.DiagnosticsCannotLaunchSystemInformation);
					systemInfoButton.Enabled = false;
				}
			}
			catch (Win32Exception ex)
			{
				Logger.Error(Resources.DiagnosticsCannotLaunchSystemInformation, ex);
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Resources.DiagnosticsCannotLaunchSystemInformation);
				systemInfoButton.Enabled = false;
			}
		}

		private static string GetDefaultSupportLogFileName()
		{
			return Path.Combine(GetLogFileDirectory(), LogFileName);
		}

		private static string GetDefaultQueryLogFileName()
		{
			return Path.Combine(GetLogFileDirectory(), QueryLogFileName);
		}

		private static string GetDefaultPerformanceCounterLogFileName()
		{
			return Path.Combine(GetLogFileDirectory(), PerformanceCounterLogFileName);
		}

		void LogLevelComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (initLogTab)
			{
				return;
			}

			Log4NetLevelWrapper selectedItem = (Log4NetLevelWrapper)logLevelComboBox.SelectedItem;
			PersistLogSettings(selectedItem.Level, true);
		}

		void LogFileLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			FileInfo file = new FileInfo(defaultLogFileName);
			if (file.Exists)
			{
				try
				{
					Process.Start(new ProcessStartInfo(file.FullName) { UseShellExecute = true });
				}
				catch (Exception ex)
				{
					Logger.Error("logging tab (Support Diagnostics dialog): Unable to start the default program for " + defaultLogFileName, ex);
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Resources.DiagnosticsLoggingCannotStartLogFileDefaultApp, defaultLogFileName);
				}
			}
			else
			{
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Asterisk, Resources.DiagnosticsLoggingLogFileDoesNotExist);
			}
		}

		void WindowsErrorReportingDisabledCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (initLogTab)
			{
				return;
			}

			if (!WindowsErrorReporting.StoreLocalSettingForWindowsErrorReporting(windowsErrorReportingDisabledCheckBox.Checked))
			{
				MessageBoxUtilities.ShowLocalizedError(this, Resources.WindowsReportingConfigFileError);
			}
		}

		void OpenLogFileFolderButtonClick(object sender, EventArgs e)
		{
			try
			{
				var logFileDir = GetLogFileDirectory();
				if (Directory.Exists(logFileDir))
				{
					Process.Start("explorer.exe", logFileDir);
				}
				else
				{
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Asterisk, Resources.DiagnosticsLoggingLogFileDoesNotExist);
				}
			}
			catch (Exception ex)
			{
				Logger.Warn("logging tab (Support Diagnostics dialog): Error opening Windows Explorer", ex);
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Resources.DiagnosticsLoggingCannotStartWindowsExplorer);
			}
		}

		static bool GetMsinfo32Path(ref string strPath)
		{
			strPath = string.Empty;
			object value = null;
			RegistryKey msInfoReg = Registry.LocalMachine;
			if (msInfoReg != null)
			{
				msInfoReg = msInfoReg.OpenSubKey("Software\\Microsoft\\Shared Tools\\MSInfo");
				if (msInfoReg != null)
				{
					value = msInfoReg.GetValue("Path");
				}
				if (value == null)
				{
					using (msInfoReg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Shared Tools Location"))
					{
						if (msInfoReg != null)
						{
							value = msInfoReg.GetValue("MSInfo");
							if (value != null)
							{
								strPath = Path.Combine(value.ToString(), "MSInfo32.exe");
							}
						}
					}
				}
				else
				{
					strPath = value.ToString();
				}
				try
				{
					var file = new FileInfo(strPath);
					return file.Exists;
				}
				catch (ArgumentException)
				{
					strPath = string.Empty;
				}
			}
			return false;
		}

		static string GetLogFileDirectory()
		{
			return ProductConstants.GetLocalApplicationLogDirectory();
		}

		static FileInfo GetGeneratedLogSettingsConfigFile()
		{
			// The user is not supposed to edit this file. It will be re-generated after setting change through the UI.
			return new FileInfo(Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), Log4NetMethods.GeneratedLog4NetFileName));
		}

		static string GetUserLog4NetConfigFilePath()
		{
			return Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), "log4net.config");
		}


		void InitLoggingTab()
		{
			try
			{
				initLogTab = true;

				Log4NetLevelWrapper[] logLevels =
				{
					new Log4NetLevelWrapper(Level.Off),
					new Log4NetLevelWrapper(Level.Trace),
					new Log4NetLevelWrapper(Level.Debug),
					new Log4NetLevelWrapper(Level.Info),
					new Log4NetLevelWrapper(Level.Warn),
					new Log4NetLevelWrapper(Level.Error),
					new Log4NetLevelWrapper(Level.Fatal)
				};
				logLevelComboBox.Items.AddRange(logLevels);

				// Default log file paths used for the LinkLabels
				defaultLogFileName = GetDefaultSupportLogFileName();
				defaultQueryLogFileName = GetDefaultQueryLogFileName();
				defaultPerformanceCounterLogName = GetDefaultPerformanceCounterLogFileName();
				logFileLinkLabel.Text = defaultLogFileName;

				// Until we know more, let's set this to false
				infoPanel.Visible = false;

				// Check if the user has their own log4net.config file
				if (File.Exists(GetUserLog4NetConfigFilePath()))
				{
					// Show a little message about that
					infoPanel.Visible = true;
					DisableLogSettingsUI();

					string info = Localization.FormatInvariant(Resources.DiagnosticsLoggingUserWrittenConfigFileExist, GetUserLog4NetConfigFilePath());
					infoTextBox.Text = info;
				}
				else
				{
					Log4NetLevelWrapper currentLevel = LoadLogLevelSetting(GetGeneratedLogSettingsConfigFile(), logLevels) ??  logLevels[0]; // Off

					// Synchronize our combo box with the log settings
					logLevelComboBox.SelectedItem = currentLevel;
				}

				// Register handlers after the combo box has been set. We do not want the handlers to be called yet.
				logLevelComboBox.SelectedIndexChanged += LogLevelComboBoxSelectedIndexChanged;
				windowsErrorReportingDisabledCheckBox.Checked = WindowsErrorReporting.IsWindowsErrorReportingDisabled();
			}
			finally
			{
				// clean up even if we get a unexpected exception
				initLogTab = false;
			}
		}

		void DisableLogSettingsUI()
		{
			logLevelComboBox.Enabled = false;
			logLevelComboBox.SelectedIndex = -1;
			logFileLinkLabel.Enabled = false;
			openFolderButton.Enabled = false;
		}

		internal static bool PersistLogSettings(Level level, bool canOverwrite)
		{
			FileInfo file = GetGeneratedLogSettingsConfigFile();
			if (file.Exists &&  !canOverwrite)
			{
				// we should not overwrite, let's return
				return false;
			}

			// Update default log file paths used for the LinkLabels
			defaultLogFileName = GetDefaultSupportLogFileName();
			defaultQueryLogFileName = GetDefaultQueryLogFileName();
			defaultPerformanceCounterLogName = GetDefaultPerformanceCounterLogFileName();

			// We store the log settings on this in a file even if level is Off
			XmlTextWriter writer;
			CxxLogLevel cxxLevel;

			try
			{
				writer = new XmlTextWriter(file.CreateText())
				{
					Formatting = System.Xml.Formatting.Indented
				};

				writer.WriteStartDocument();
				writer.WriteComment("DO NOT EDIT THIS FILE: This file is generated by Elteno. Contents WILL be overwritten");
				writer.WriteComment("If you need to provide your own log4net configuration you should create a log4net config file with the name log4net.config instead of changing this file");
				writer.WriteComment("If log4net.config exists that file will be used for log4net configuration instead of this file.");

				writer.WriteStartElement("log4net");

				WriteElementNoEnd(writer, "appender", "name", SupportLogFileAppenderName, "type", "log4net.Appender.RollingFileAppender");
				WriteElement(writer, "file", "value", defaultLogFileName);
				WriteSomeAppenderStuff(writer, SupportLogMaxFileSizeMb, SupportLogMaxSizeRollBackups);
				WriteElement(writer, "conversionPattern", "value", SupportLogPatternLayout);
				writer.WriteEndElement(); // </layout>
				writer.WriteEndElement(); // </appender>

				WriteElementNoEnd(writer, "appender", "name", QueryLogger.QueryLogFileAppenderName, "type", typeof(WebLoggerFileAppender).FullName ?? "log4net.Appender.RollingFileAppender");
				WriteElement(writer, "file", "value", defaultQueryLogFileName, "type", "log4net.Util.PatternString");
				WriteSomeAppenderStuff(writer, SupportLogMaxFileSizeMb, SupportLogMaxSizeRollBackups);
				WriteElement(writer, "header", "value", QueryLogHeader);
				WriteElement(writer, "conversionPattern", "value", QueryLogPatternLayout);
				writer.WriteEndElement(); // </layout>
				writer.WriteEndElement(); // </appender>

				WriteElementNoEnd(writer, "appender", "name", WebLogger.PerformanceCounterAppenderName, "type", typeof(WebLoggerFileAppender).FullName ?? "log4net.Appender.RollingFileAppender");
				WriteElement(writer, "file", "value", defaultPerformanceCounterLogName, "type", "log4net.Util.PatternString");
				WriteSomeAppenderStuff(writer, PerformanceCounterLogMaxFileSizeMb, PerformanceCounterLogBackups);
				WriteElement(writer, "header", "value", PerformanceCounterLogHeader);
				WriteElement(writer, "conversionPattern", "value", PerformanceCounterLogPatternLayout);
				writer.WriteEndElement(); // </layout>
				writer.WriteEndElement(); // </appender>

				if (level != Level.Off)
				{
					// Support diagnostics log file: log4net
					writer.WriteStartElement("root");
					WriteElement(writer, "level", "value", level.Name);
					WriteElement(writer, "appender-ref", "ref", SupportLogFileAppenderName);
					writer.WriteEndElement(); // </root>

					// Support diagnostics log file: C++
					if (CxxLogManager.TryConvertToCxxLogLevel(level, out cxxLevel))
					{
						WriteElementNoEnd(writer, "logger", "name", "Cxx");
						WriteElement(writer, "level", "value", level.Name);
						writer.WriteEndElement(); // </logger>
					}

					WriteLogger(writer, QueryLogger.QueryLogFileAppenderName, level.Name);
					WriteLogger(writer, WebLogger.PerformanceCounterAppenderName, level.Name);
				}

				// To be able to log web services diagnostics (like performance counter information and server perf info) in the normal
				// support diagnostics log file, we need to set the three loggers (DateTimesLog, OutgoingRequestLog and WebTimingLog) to off since
				// the out of the box setting enables these loggers.
				// We also disable the WebAudit log to avoid cluttering the normal support log file.
				DisableLogger(writer, "WebLogger.DateTimesLog");
				DisableLogger(writer, "WebLogger.OutgoingRequestLog");
				DisableLogger(writer, "WebLogger.WebTimingLog");
				DisableLogger(writer, "WebLogger.WebAuditLog");

				writer.WriteEndElement(); // </log4net>
				writer.Close();
			}
			catch (Exception ex)
			{
				Logger.Error("Cannot persist log settings (" + Resources.DiagnosticsLoggingConfigFileCreateError +  ")", ex);
				return false;
			}

			// Activate log settings
			XmlConfigurator.ConfigureAndWatch(file);

			return true;
		}

		private static void DisableLogger(XmlTextWriter writer, string name)
		{
			WriteElementNoEnd(writer, "logger", "name", name);
			WriteElement(writer, "level", "value", Level.Off.Name);
			writer.WriteEndElement();
		}

		private static void WriteLogger(XmlTextWriter writer, string loggerName, string level)
		{
			WriteElementNoEnd(writer, "logger", "name", loggerName ?? "", "additivity", "false");
			WriteElement(writer, "appender-ref", "ref", loggerName);
			WriteElement(writer, "level", "value", level);
			writer.WriteEndElement();
		}

		private static void WriteElement(XmlTextWriter writer, string element, string name, string value)
		{
			writer.WriteStartElement(element);
			writer.WriteAttributeString(name, value);
			writer.WriteEndElement();
		}

		private static void WriteElementNoEnd(XmlTextWriter writer, string element, string name, string value)
		{
			writer.WriteStartElement(element);
			writer.WriteAttributeString(name, value);
		}

		private static void WriteElement(XmlTextWriter writer, string element, string name1, string value1, string name2, string value2)
		{
			writer.WriteStartElement(element);
			writer.WriteAttributeString(name1, value1);
			writer.WriteAttributeString(name2, value2);
			writer.WriteEndElement();
		}

		private static void WriteElementNoEnd(XmlTextWriter writer, string element, string name1, string value1, string name2, string value2)
		{
			writer.WriteStartElement(element);
			writer.WriteAttributeString(name1, value1);
			writer.WriteAttributeString(name2, value2);
		}

		private static void WriteSomeAppenderStuff(XmlTextWriter writer, int maxFileSizeMb, int maxRollBackups)
		{
			WriteElement(writer, "appendToFile", "value", "true");    // append to file, or overwrite file?
			WriteElement(writer, "immediateFlush", "value", "true");
			WriteElement(writer, "rollingStyle", "value", "size"); // by size or date
			WriteElement(writer, "lockingModel", "type", new FileAppender.ExclusiveLock().ToString());
			WriteElement(writer, "maximumFileSize", "value", string.Format("{0}MB", maxFileSizeMb));
			WriteElement(writer, "maxSizeRollBackups", "value", string.Format("{0}", maxRollBackups));

			// Layout
			WriteElementNoEnd(writer, "layout", "type", "log4net.Layout.PatternLayout");
		}

		// Returns log level wrapper that matches the logLevels name, or null if no match was found.
		static Log4NetLevelWrapper LoadLogLevelSetting(FileInfo configFile, Log4NetLevelWrapper[] logLevels)
		{
			try
			{
				if (configFile.Exists)
				{
					string logLevelName = Level.Off.Name;

					XPathDocument document = SafeXmlHelper.GetXPathDocument(configFile.OpenText());
					XPathNavigator n = document.CreateNavigator().SelectSingleNode("//root/level");
					if (n != null)
					{
						string name =  n.GetAttribute("value", n.NamespaceURI);
						if (!string.IsNullOrEmpty(name))
						{
							logLevelName = name;
						}
					}

					// Loop through the valid levels to find the matching one(s)
					foreach (Log4NetLevelWrapper logLevel in logLevels)
					{
						if (logLevelName.Equals(logLevel.Level.Name))
						{
							return logLevel;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("An exception occurred while reading the log settings config file", ex);
			}

			return null;
		}

		void CreateDumpButtonClick(object sender, EventArgs e)
		{
			var app = helper.ServiceProvider.GetService<Elteno.Dxp.Application.AnalysisApplication>();
			CrashDumpCreator.CreateDump(this, app, null);
		}

		void PerformanceLoggerButtonClick(object sender, EventArgs e) {
			var instance = InternalCxx.CxxQueryLoggerService.Instance;
			if (instance.IsLogging) {
				instance.StopLogging();
				MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Asterisk, Localization.Format(Elteno.Dxp.Application.Properties.Resources.DiagnosticsDialog_FinishedCreatingPerformanceLoggerFile, instance.CurrentLogFile));
				UpdatePerformanceLoggerButton(false);
			} else {
				var logFields = new CxxQueryLoggerFieldSettings();
				logFields.Callstack = true;
				logFields.DotTiming = true;
				logFields.ExecutionTime = true;
				logFields.LoggingEnded = true;
				logFields.LoggingStarted = true;
				logFields.OverheadTime = true;
				logFields.Query = false;
				logFields.QueryWithoutGuids = true;
				logFields.ThreadId = true;
				logFields.ThreadName = true;

				var directory = GetLogFileDirectory();
				var creationTime = DateTime.Now;
				var logFileName ="PerformanceDiagnostics_" + creationTime.ToString("yyyy-MM-dd-HH-mm-ss", Localization.InvariantCulture) + ".log";
				var logFile = Path.Combine(directory, logFileName);
				performanceLoggerLinkLabel.Text = logFile;

				instance.StartLogging(logFields, logFile);
				UpdatePerformanceLoggerButton(true);
			}
		}

		void PerformanceLoggerLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			FileInfo file = new FileInfo(performanceLoggerLinkLabel.Text);
			if (file.Exists)
			{
				try
				{
					Process.Start(new ProcessStartInfo(file.FullName) { UseShellExecute = true });
				}
				catch (Exception ex)
				{
					Logger.Error("debug tab (Support Diagnostics dialog): Unable to start the default program for " + performanceLoggerLinkLabel.Text, ex);
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Resources.DiagnosticsLoggingCannotStartLogFileDefaultApp, defaultLogFileName);
				}
			}
			else
			{
				var dir = new DirectoryInfo(performanceLoggerLinkLabel.Text);
				if (dir.Exists)
				{
					try
					{
						Process.Start(new ProcessStartInfo(file.FullName) { UseShellExecute = true });
					}
					catch (Exception ex)
					{
						Logger.Error("debug tab (Support Diagnostics dialog): Unable to start the default program for " + performanceLoggerLinkLabel.Text, ex);
						MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Exclamation, Resources.DiagnosticsLoggingCannotStartLogFileDefaultApp, defaultLogFileName);
					}
				}
				else
				{
					MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Asterisk, Resources.DiagnosticsLoggingLogFileDoesNotExist);
				}
			}
		}

		void GarbageCollectionButtonClick(object sender, EventArgs e)
		{
			MemoryInternals.RunTwoGcAndCompact("GarbageCollectionButton was clicked.", true);
			MessageBoxUtilities.ShowLocalized(this, MessageBoxIcon.Asterisk, Elteno.Dxp.Application.Properties.Resources.DiagnosticsDialog_FinishedRunningGarbageCollection);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DiagnosticsDialog));
			okButton = new System.Windows.Forms.Button();
			copyButton = new System.Windows.Forms.Button();
			helpButton = new System.Windows.Forms.Button();
			productTabPage = new System.Windows.Forms.TabPage();
			fileListView = new System.Windows.Forms.ListView();
			fileNameHeader = new System.Windows.Forms.ColumnHeader();
			fileVersionHeader = new System.Windows.Forms.ColumnHeader();
			assemblyVersionHeader = new System.Windows.Forms.ColumnHeader();
			diagnosticTabPage = new System.Windows.Forms.TabPage();
			versionListView = new System.Windows.Forms.ListView();
			itemHeader = new System.Windows.Forms.ColumnHeader();
			valueHeader = new System.Windows.Forms.ColumnHeader();
			tabControl = new System.Windows.Forms.TabControl();
			loggingTabPage = new System.Windows.Forms.TabPage();
			groupBox2 = new System.Windows.Forms.GroupBox();
			windowsErrorReportingDisabledCheckBox = new System.Windows.Forms.CheckBox();
			groupBox1 = new System.Windows.Forms.GroupBox();
			openFolderButton = new System.Windows.Forms.Button();
			logFileLinkLabel = new System.Windows.Forms.LinkLabel();
			logFileLabel = new System.Windows.Forms.Label();
			logLevelComboBox = new System.Windows.Forms.ComboBox();
			logLevelLabel = new System.Windows.Forms.Label();
			infoPanel = new System.Windows.Forms.Panel();
			infoTextBox = new System.Windows.Forms.RichTextBox();
			infoPictureBox = new System.Windows.Forms.PictureBox();
			dumpTabPage = new System.Windows.Forms.TabPage();
			groupBox4 = new System.Windows.Forms.GroupBox();
			label3 = new System.Windows.Forms.Label();
			garbageCollectionButton = new System.Windows.Forms.Button();
			groupBox3 = new System.Windows.Forms.GroupBox();
			performanceLoggerLinkLabel = new System.Windows.Forms.LinkLabel();
			performanceLoggerButton = new System.Windows.Forms.Button();
			label4 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			dumpFileGroupBox = new System.Windows.Forms.GroupBox();
			label1 = new System.Windows.Forms.Label();
			createDumpButton = new System.Windows.Forms.Button();
			preferencesTabPage = new System.Windows.Forms.TabPage();
			preferencesListView = new System.Windows.Forms.ListView();
			columnHeader1 = new System.Windows.Forms.ColumnHeader();
			columnHeader2 = new System.Windows.Forms.ColumnHeader();
			browserInfoTabPage = new System.Windows.Forms.TabPage();
			systemInfoButton = new System.Windows.Forms.Button();
			helpProvider = new DxpHelpProvider();
			productTabPage.SuspendLayout();
			diagnosticTabPage.SuspendLayout();
			tabControl.SuspendLayout();
			loggingTabPage.SuspendLayout();
			groupBox2.SuspendLayout();
			groupBox1.SuspendLayout();
			infoPanel.SuspendLayout();
			((ISupportInitialize)infoPictureBox).BeginInit();
			dumpTabPage.SuspendLayout();
			groupBox4.SuspendLayout();
			groupBox3.SuspendLayout();
			dumpFileGroupBox.SuspendLayout();
			preferencesTabPage.SuspendLayout();
			SuspendLayout();
			//
			// okButton
			//
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.Cancel;
			okButton.Name = "okButton";
			helpProvider.SetShowHelp(okButton, (bool)resources.GetObject("okButton.ShowHelp"));
			okButton.UseVisualStyleBackColor = true;
			//
			// copyButton
			//
			resources.ApplyResources(copyButton, "copyButton");
			copyButton.Name = "copyButton";
			helpProvider.SetShowHelp(copyButton, (bool)resources.GetObject("copyButton.ShowHelp"));
			copyButton.UseVisualStyleBackColor = true;
			copyButton.Click += CopyButtonClick;
			//
			// helpButton
			//
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpProvider.SetShowHelp(helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButtonClick;
			//
			// productTabPage
			//
			productTabPage.Controls.Add(fileListView);
			resources.ApplyResources(productTabPage, "productTabPage");
			productTabPage.Name = "productTabPage";
			helpProvider.SetShowHelp(productTabPage, (bool)resources.GetObject("productTabPage.ShowHelp"));
			productTabPage.UseVisualStyleBackColor = true;
			//
			// fileListView
			//
			fileListView.AllowColumnReorder = true;
			fileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { fileNameHeader, fileVersionHeader, assemblyVersionHeader });
			resources.ApplyResources(fileListView, "fileListView");
			fileListView.FullRowSelect = true;
			fileListView.HideSelection = false;
			fileListView.Name = "fileListView";
			helpProvider.SetShowHelp(fileListView, (bool)resources.GetObject("fileListView.ShowHelp"));
			fileListView.Sorting = SortOrder.Ascending;
			fileListView.UseCompatibleStateImageBehavior = false;
			fileListView.View = View.Details;
			//
			// fileNameHeader
			//
			resources.ApplyResources(fileNameHeader, "fileNameHeader");
			//
			// fileVersionHeader
			//
			resources.ApplyResources(fileVersionHeader, "fileVersionHeader");
			//
			// assemblyVersionHeader
			//
			resources.ApplyResources(assemblyVersionHeader, "assemblyVersionHeader");
			//
			// diagnosticTabPage
			//
			diagnosticTabPage.Controls.Add(versionListView);
			resources.ApplyResources(diagnosticTabPage, "diagnosticTabPage");
			diagnosticTabPage.Name = "diagnosticTabPage";
			helpProvider.SetShowHelp(diagnosticTabPage, (bool)resources.GetObject("diagnosticTabPage.ShowHelp"));
			diagnosticTabPage.UseVisualStyleBackColor = true;
			//
			// versionListView
			//
			versionListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { itemHeader, valueHeader });
			resources.ApplyResources(versionListView, "versionListView");
			versionListView.HideSelection = false;
			versionListView.Name = "versionListView";
			helpProvider.SetShowHelp(versionListView, (bool)resources.GetObject("versionListView.ShowHelp"));
			versionListView.UseCompatibleStateImageBehavior = false;
			versionListView.View = View.Details;
			//
			// itemHeader
			//
			resources.ApplyResources(itemHeader, "itemHeader");
			//
			// valueHeader
			//
			resources.ApplyResources(valueHeader, "valueHeader");
			//
			// tabControl
			//
			resources.ApplyResources(tabControl, "tabControl");
			tabControl.Controls.Add(productTabPage);
			tabControl.Controls.Add(diagnosticTabPage);
			tabControl.Controls.Add(loggingTabPage);
			tabControl.Controls.Add(dumpTabPage);
			tabControl.Controls.Add(preferencesTabPage);
			tabControl.Controls.Add(browserInfoTabPage);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			helpProvider.SetShowHelp(tabControl, (bool)resources.GetObject("tabControl.ShowHelp"));
			tabControl.Selected += TabControlSelected;
			//
			// loggingTabPage
			//
			loggingTabPage.Controls.Add(groupBox2);
			loggingTabPage.Controls.Add(groupBox1);
			loggingTabPage.Controls.Add(infoPanel);
			resources.ApplyResources(loggingTabPage, "loggingTabPage");
			loggingTabPage.Name = "loggingTabPage";
			helpProvider.SetShowHelp(loggingTabPage, (bool)resources.GetObject("loggingTabPage.ShowHelp"));
			loggingTabPage.UseVisualStyleBackColor = true;
			//
			// groupBox2
			//
			resources.ApplyResources(groupBox2, "groupBox2");
			groupBox2.Controls.Add(windowsErrorReportingDisabledCheckBox);
			groupBox2.Name = "groupBox2";
			helpProvider.SetShowHelp(groupBox2, (bool)resources.GetObject("groupBox2.ShowHelp"));
			groupBox2.TabStop = false;
			//
			// windowsErrorReportingDisabledCheckBox
			//
			resources.ApplyResources(windowsErrorReportingDisabledCheckBox, "windowsErrorReportingDisabledCheckBox");
			windowsErrorReportingDisabledCheckBox.Name = "windowsErrorReportingDisabledCheckBox";
			helpProvider.SetShowHelp(windowsErrorReportingDisabledCheckBox, (bool)resources.GetObject("windowsErrorReportingDisabledCheckBox.ShowHelp"));
			windowsErrorReportingDisabledCheckBox.UseVisualStyleBackColor = true;
			windowsErrorReportingDisabledCheckBox.CheckedChanged += WindowsErrorReportingDisabledCheckBoxCheckedChanged;
			//
			// groupBox1
			//
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Controls.Add(openFolderButton);
			groupBox1.Controls.Add(logFileLinkLabel);
			groupBox1.Controls.Add(logFileLabel);
			groupBox1.Controls.Add(logLevelComboBox);
			groupBox1.Controls.Add(logLevelLabel);
			groupBox1.Name = "groupBox1";
			helpProvider.SetShowHelp(groupBox1, (bool)resources.GetObject("groupBox1.ShowHelp"));
			groupBox1.TabStop = false;
			//
			// openFolderButton
			//
			resources.ApplyResources(openFolderButton, "openFolderButton");
			openFolderButton.Name = "openFolderButton";
			helpProvider.SetShowHelp(openFolderButton, (bool)resources.GetObject("openFolderButton.ShowHelp"));
			openFolderButton.UseVisualStyleBackColor = true;
			openFolderButton.Click += OpenLogFileFolderButtonClick;
			//
			// logFileLinkLabel
			//
			resources.ApplyResources(logFileLinkLabel, "logFileLinkLabel");
			logFileLinkLabel.AutoEllipsis = true;
			logFileLinkLabel.Name = "logFileLinkLabel";
			helpProvider.SetShowHelp(logFileLinkLabel, (bool)resources.GetObject("logFileLinkLabel.ShowHelp"));
			logFileLinkLabel.TabStop = true;
			logFileLinkLabel.LinkClicked += LogFileLinkLabelLinkClicked;
			//
			// logFileLabel
			//
			resources.ApplyResources(logFileLabel, "logFileLabel");
			logFileLabel.Name = "logFileLabel";
			helpProvider.SetShowHelp(logFileLabel, (bool)resources.GetObject("logFileLabel.ShowHelp"));
			//
			// logLevelComboBox
			//
			logLevelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			logLevelComboBox.FormattingEnabled = true;
			resources.ApplyResources(logLevelComboBox, "logLevelComboBox");
			logLevelComboBox.Name = "logLevelComboBox";
			helpProvider.SetShowHelp(logLevelComboBox, (bool)resources.GetObject("logLevelComboBox.ShowHelp"));
			//
			// logLevelLabel
			//
			resources.ApplyResources(logLevelLabel, "logLevelLabel");
			logLevelLabel.Name = "logLevelLabel";
			helpProvider.SetShowHelp(logLevelLabel, (bool)resources.GetObject("logLevelLabel.ShowHelp"));
			//
			// infoPanel
			//
			resources.ApplyResources(infoPanel, "infoPanel");
			infoPanel.Controls.Add(infoTextBox);
			infoPanel.Controls.Add(infoPictureBox);
			infoPanel.Name = "infoPanel";
			helpProvider.SetShowHelp(infoPanel, (bool)resources.GetObject("infoPanel.ShowHelp"));
			//
			// infoTextBox
			//
			resources.ApplyResources(infoTextBox, "infoTextBox");
			infoTextBox.BackColor = SystemColors.Window;
			infoTextBox.BorderStyle = BorderStyle.None;
			infoTextBox.Name = "infoTextBox";
			infoTextBox.ReadOnly = true;
			helpProvider.SetShowHelp(infoTextBox, (bool)resources.GetObject("infoTextBox.ShowHelp"));
			//
			// infoPictureBox
			//
			resources.ApplyResources(infoPictureBox, "infoPictureBox");
			infoPictureBox.Name = "infoPictureBox";
			helpProvider.SetShowHelp(infoPictureBox, (bool)resources.GetObject("infoPictureBox.ShowHelp"));
			infoPictureBox.TabStop = false;
			//
			// dumpTabPage
			//
			dumpTabPage.Controls.Add(groupBox4);
			dumpTabPage.Controls.Add(groupBox3);
			dumpTabPage.Controls.Add(dumpFileGroupBox);
			resources.ApplyResources(dumpTabPage, "dumpTabPage");
			dumpTabPage.Name = "dumpTabPage";
			helpProvider.SetShowHelp(dumpTabPage, (bool)resources.GetObject("dumpTabPage.ShowHelp"));
			dumpTabPage.UseVisualStyleBackColor = true;
			//
			// groupBox4
			//
			resources.ApplyResources(groupBox4, "groupBox4");
			groupBox4.Controls.Add(label3);
			groupBox4.Controls.Add(garbageCollectionButton);
			groupBox4.Name = "groupBox4";
			helpProvider.SetShowHelp(groupBox4, (bool)resources.GetObject("groupBox4.ShowHelp"));
			groupBox4.TabStop = false;
			//
			// label3
			//
			resources.ApplyResources(label3, "label3");
			label3.AutoEllipsis = true;
			label3.Name = "label3";
			helpProvider.SetShowHelp(label3, (bool)resources.GetObject("label3.ShowHelp"));
			//
			// garbageCollectionButton
			//
			resources.ApplyResources(garbageCollectionButton, "garbageCollectionButton");
			garbageCollectionButton.Name = "garbageCollectionButton";
			helpProvider.SetShowHelp(garbageCollectionButton, (bool)resources.GetObject("garbageCollectionButton.ShowHelp"));
			garbageCollectionButton.UseVisualStyleBackColor = true;
			garbageCollectionButton.Click += GarbageCollectionButtonClick;
			//
			// groupBox3
			//
			resources.ApplyResources(groupBox3, "groupBox3");
			groupBox3.Controls.Add(performanceLoggerLinkLabel);
			groupBox3.Controls.Add(performanceLoggerButton);
			groupBox3.Controls.Add(label4);
			groupBox3.Controls.Add(label2);
			groupBox3.Name = "groupBox3";
			helpProvider.SetShowHelp(groupBox3, (bool)resources.GetObject("groupBox3.ShowHelp"));
			groupBox3.TabStop = false;
			//
			// performanceLoggerLinkLabel
			//
			performanceLoggerLinkLabel.AutoEllipsis = true;
			resources.ApplyResources(performanceLoggerLinkLabel, "performanceLoggerLinkLabel");
			performanceLoggerLinkLabel.Name = "performanceLoggerLinkLabel";
			helpProvider.SetShowHelp(performanceLoggerLinkLabel, (bool)resources.GetObject("performanceLoggerLinkLabel.ShowHelp"));
			performanceLoggerLinkLabel.TabStop = true;
			performanceLoggerLinkLabel.LinkClicked += PerformanceLoggerLinkLabelLinkClicked;
			//
			// performanceLoggerButton
			//
			resources.ApplyResources(performanceLoggerButton, "performanceLoggerButton");
			performanceLoggerButton.Name = "performanceLoggerButton";
			helpProvider.SetShowHelp(performanceLoggerButton, (bool)resources.GetObject("performanceLoggerButton.ShowHelp"));
			performanceLoggerButton.UseVisualStyleBackColor = true;
			performanceLoggerButton.Click += PerformanceLoggerButtonClick;
			//
			// label4
			//
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			helpProvider.SetShowHelp(label4, (bool)resources.GetObject("label4.ShowHelp"));
			//
			// label2
			//
			resources.ApplyResources(label2, "label2");
			label2.AutoEllipsis = true;
			label2.Name = "label2";
			helpProvider.SetShowHelp(label2, (bool)resources.GetObject("label2.ShowHelp"));
			//
			// dumpFileGroupBox
			//
			resources.ApplyResources(dumpFileGroupBox, "dumpFileGroupBox");
			dumpFileGroupBox.Controls.Add(label1);
			dumpFileGroupBox.Controls.Add(createDumpButton);
			dumpFileGroupBox.Name = "dumpFileGroupBox";
			helpProvider.SetShowHelp(dumpFileGroupBox, (bool)resources.GetObject("dumpFileGroupBox.ShowHelp"));
			dumpFileGroupBox.TabStop = false;
			//
			// label1
			//
			resources.ApplyResources(label1, "label1");
			label1.AutoEllipsis = true;
			label1.Name = "label1";
			helpProvider.SetShowHelp(label1, (bool)resources.GetObject("label1.ShowHelp"));
			//
			// createDumpButton
			//
			resources.ApplyResources(createDumpButton, "createDumpButton");
			createDumpButton.Name = "createDumpButton";
			helpProvider.SetShowHelp(createDumpButton, (bool)resources.GetObject("createDumpButton.ShowHelp"));
			createDumpButton.UseVisualStyleBackColor = true;
			createDumpButton.Click += CreateDumpButtonClick;
			//
			// preferencesTabPage
			//
			preferencesTabPage.Controls.Add(preferencesListView);
			resources.ApplyResources(preferencesTabPage, "preferencesTabPage");
			preferencesTabPage.Name = "preferencesTabPage";
			helpProvider.SetShowHelp(preferencesTabPage, (bool)resources.GetObject("preferencesTabPage.ShowHelp"));
			preferencesTabPage.UseVisualStyleBackColor = true;
			//
			// preferencesListView
			//
			preferencesListView.AllowColumnReorder = true;
			preferencesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { columnHeader1, columnHeader2 });
			resources.ApplyResources(preferencesListView, "preferencesListView");
			preferencesListView.FullRowSelect = true;
			preferencesListView.HideSelection = false;
			preferencesListView.Name = "preferencesListView";
			helpProvider.SetShowHelp(preferencesListView, (bool)resources.GetObject("preferencesListView.ShowHelp"));
			preferencesListView.Sorting = SortOrder.Ascending;
			preferencesListView.UseCompatibleStateImageBehavior = false;
			preferencesListView.View = View.Details;
			//
			// columnHeader1
			//
			resources.ApplyResources(columnHeader1, "columnHeader1");
			//
			// columnHeader2
			//
			resources.ApplyResources(columnHeader2, "columnHeader2");
			//
			// browserInfoTabPage
			//
			resources.ApplyResources(browserInfoTabPage, "browserInfoTabPage");
			browserInfoTabPage.Name = "browserInfoTabPage";
			browserInfoTabPage.UseVisualStyleBackColor = true;
			//
			// systemInfoButton
			//
			resources.ApplyResources(systemInfoButton, "systemInfoButton");
			systemInfoButton.Name = "systemInfoButton";
			helpProvider.SetShowHelp(systemInfoButton, (bool)resources.GetObject("systemInfoButton.ShowHelp"));
			systemInfoButton.UseVisualStyleBackColor = true;
			systemInfoButton.Click += SystemInfoButtonClick;
			//
			// helpProvider
			//
			resources.ApplyResources(helpProvider, "helpProvider");
			//
			// DiagnosticsDialog
			//
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = okButton;
			Controls.Add(systemInfoButton);
			Controls.Add(tabControl);
			Controls.Add(okButton);
			Controls.Add(helpButton);
			Controls.Add(copyButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DiagnosticsDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			productTabPage.ResumeLayout(false);
			diagnosticTabPage.ResumeLayout(false);
			tabControl.ResumeLayout(false);
			loggingTabPage.ResumeLayout(false);
			loggingTabPage.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			infoPanel.ResumeLayout(false);
			((ISupportInitialize)infoPictureBox).EndInit();
			dumpTabPage.ResumeLayout(false);
			groupBox4.ResumeLayout(false);
			groupBox4.PerformLayout();
			groupBox3.ResumeLayout(false);
			groupBox3.PerformLayout();
			dumpFileGroupBox.ResumeLayout(false);
			dumpFileGroupBox.PerformLayout();
			preferencesTabPage.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		static class ClientInfoStringHelper
		{
			internal static AssemblyInfo[] GetLoadedAssemblies()
			{
				Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
				var asmCol = new List<AssemblyInfo>(asms.Length);
				// Get the location, version and assembly version for all .NET assemblies.
				foreach (Assembly asm in asms)
				{
					if (!asm.IsDynamic)
					{
						try
						{
							string loc = asm.Location;
							string fileName = Path.GetFileName(loc);
							if (fileName.Length > 0)
							{
								string fileVersion = AssemblyInformation.GetFileVersion(asm);
								string assemblyVersion = AssemblyInformation.GetVersion(asm);
								asmCol.Add(new AssemblyInfo(fileName,
									fileVersion.Length > 0 ? fileVersion : Resources.DiagnosticsInfoNotFound,
									assemblyVersion.Length > 0 ? assemblyVersion : Resources.DiagnosticsInfoNotFound));
							}
						}
						catch (NotSupportedException)
						{
                            // The Location property could not be retrieved, go on with the loop.
                        }
					}
				}

				// Get the location, version and assembly version for all native assemblies.
				using (Process proc = Process.GetCurrentProcess())
				{
					foreach (ProcessModule module in proc.Modules)
					{
						try
						{
							FileVersionInfo ver = FileVersionInfo.GetVersionInfo(module.FileName);
							AssemblyInfo info = new AssemblyInfo(Path.GetFileName(ver.FileName), Localization.FormatInvariant("{0}.{1}.{2}.{3}", ver.FileMajorPart, ver.FileMinorPart, ver.FileBuildPart, ver.FilePrivatePart), Resources.DiagnosticsInfoNotFound);

							bool exists = false;
							for (int i = 0; i < asmCol.Count; i++)
							{
								if (info.CompareTo(asmCol[i]) == 0)
								{
									asmCol[i] = new AssemblyInfo(asmCol[i].FileName, info.FileVersion, asmCol[i].AssemblyVersion);
									exists = true;
								}
							}
							if (!exists)
							{
								asmCol.Add(info);
							}
						}
						catch (IOException)
						{
                            // The FileVersionInfo could not be retrieved, go on with the loop.
                        }
					}
				}

				asmCol.Sort();
				return asmCol.ToArray();
			}

			internal static string[] GetStrings(AssemblyInfo info)
			{
				return new[] { info.FileName, info.FileVersion, info.AssemblyVersion };
			}

			internal static string GetString(AssemblyInfo[] infoArray)
			{
				string str = string.Empty;
				foreach (AssemblyInfo info in infoArray)
				{
					str = str + info.FileName + Resources.ColonWithSpaceStringForDisplay + info.FileVersion + "; " + info.AssemblyVersion + Environment.NewLine;
				}
				return str;
			}

			[DoNotUseOutsideAssemblyAttribute]
			internal readonly struct AssemblyInfo : IComparable<AssemblyInfo>
			{
				public readonly string FileName;
				public readonly string FileVersion;
				public readonly string AssemblyVersion;

				internal AssemblyInfo(string fileName, string fileVersion, string assemblyVersion)
				{
					FileName = fileName;
					FileVersion = fileVersion;
					AssemblyVersion = assemblyVersion;
				}

				public int CompareTo(AssemblyInfo other)
				{
					return string.Compare(FileName, other.FileName, StringComparison.OrdinalIgnoreCase);
				}
			}
		}

		class DiagnosticsHelper
		{
			readonly IServiceProvider serviceProvider;
			ServerDiagnostics serverDiagnostics;
			readonly List<NameValueGroup> info = new List<NameValueGroup>();
			readonly List<NameValueGroup> preferences = new List<NameValueGroup>();

			public DiagnosticsHelper(IServiceProvider serviceProvider)
			{
				this.serviceProvider = serviceProvider;
				Initialize();
			}

			private void AddStatsGroup(string group, TypeIdentifier server)
			{
				if (!serviceProvider.GetService<FunctionExecutorRegistry>().TryGetFunctionProvider(server, out IFunctionExecutor provider) || !provider.IsEnabled(serviceProvider))
				{
					return;
				}

				string serverUrl = SPlusFunctionExecutor.GetServerUrl(serviceProvider, server);
				if (string.IsNullOrEmpty(serverUrl))
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsSplusServerUrl, Resources.DiagnosticsSplusServerNotSet, group));
					return;
				}

				info.Add(new NameValueGroup(Resources.DiagnosticsSplusServerUrl, serverUrl, group));
				FunctionClient client = SPlusFunctionExecutor.TryGetConnectedClient(serviceProvider, server);
				if(client is null)
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsServerStatus, Resources.DiagnosticsServerStatusOffline, group, true));
					return;
				}
				foreach (FunctionClient.Diagnostic d in client.GetDiagnostics())
				{
					string value = d.Value;
					if (d.Name.Equals("splus.server.engine.type"))
					{
						switch (value)
						{
						case "SAS":
							value = "SAS® Software";
							break;
						case "MATLAB":
							value = "MATLAB®";
							break;
						case "SNEXT":
							value = "Elteno Enterprise Runtime for R";
							break;
						}
					}
					else if(d.Name.Equals("EngineType"))
					{
						continue;
					}
					info.Add(new NameValueGroup(d.Name, value, group));
				}
			}

			public IServiceProvider ServiceProvider
			{
				get { return serviceProvider; }
			}

			private void Initialize()
			{
				ConnectivityService connectivityService = serviceProvider.GetService<ConnectivityService>();
				RenderManager renderManager = serviceProvider.GetService<RenderManager>();

				info.Add(new NameValueGroup(ProductConstants.InstalledClientProductCaptionTrademarked, ProductConstants.ProductVersionName, ApplicationGroup));
				if (GraphicsFactory.IsRunning(GraphicsBackend.SystemDrawing))
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsGraphicsBackend, Resources.DiagnosticsGraphicsBackendSystemDrawing, ApplicationGroup));
				}
				else
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsGraphicsBackend, Resources.DiagnosticsGraphicsBackendSkia, ApplicationGroup));
				}
				renderManager.Update();
				if (renderManager.SupportsAcceleration)
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsDirectX, Resources.DiagnosticsDirectXVersion9, ApplicationGroup));
				}
				else
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsDirectX, Resources.DiagnosticsDirectXUnsupported, ApplicationGroup, true));
				}
				if (!renderManager.SupportsAcceleration)
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsHardware, Resources.DiagnosticsHardwareFailed, ApplicationGroup, true));
				}
				else if (renderManager.AccelerationEnabled)
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsHardware, Resources.DiagnosticsHardwareEnabled, ApplicationGroup));
				}
				else
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsHardware, Resources.DiagnosticsHardwareDisabled, ApplicationGroup, true));
				}

				CxxSession cxxSession = serviceProvider.GetService<CxxSession>();

				info.Add(new NameValueGroup(Resources.DiagnosticsInternalTableCount, cxxSession.ColumnManager.Tables.Count.ToString(CultureInfo.InvariantCulture), ApplicationGroup));
				Document doc = serviceProvider.GetService<Elteno.Dxp.Application.AnalysisApplication>()?.Document;
				if (!(doc is null))
				{
					CxxColumnManager cxxColumnManager = cxxSession.ColumnManager;
					long tableSize = 0;
					foreach (global::Elteno.Dxp.Data.DataTable table in doc.Data.Tables)
					{
						long tSize = table.ApproximateMemoryUsage();
						tableSize += tSize;
						info.Add(new NameValueGroup(Localization.Format(Resources.DiagnosticsTableSize, table.Name), ByteMeasureConverter.Convert(tSize), ApplicationGroup));
					}
					info.Add(new NameValueGroup(Resources.DiagnosticsTotalTableSize, ByteMeasureConverter.Convert(tableSize), ApplicationGroup));

					Dictionary<string, ulong> vizToSize = new Dictionary<string, ulong>();
					ulong viewSize = 0;
					int nodeCount = 0;
					doc.ForEachNodeInSubTree(node => {
						++nodeCount;
						if (node is DataView2Cxx view && view.IsEvaluated()) {
							ulong mem = cxxColumnManager.GuessMemorySize(view.GetLowLevelId());
							viewSize += mem;

							var viz = view.Context.GetAncestor<Visualization>();
							if (viz != null && viz.Title != null) {
								if (!vizToSize.ContainsKey(viz.Title)) {
									vizToSize.Add(viz.Title, 0);
								}
								vizToSize[viz.Title] += mem;
							}
						}
					});
					foreach (var pair in vizToSize) {
						info.Add(new NameValueGroup(Localization.Format(Resources.DiagnosticsViewSize, pair.Key), ByteMeasureConverter.Convert((double) pair.Value), ApplicationGroup));
					}
					info.Add(new NameValueGroup(Resources.DiagnosticsTotalViewSize, ByteMeasureConverter.Convert((double) viewSize), ApplicationGroup));
					info.Add(new NameValueGroup(Resources.DiagnosticsNodeCount, nodeCount.ToString(CultureInfo.InvariantCulture), ApplicationGroup));
				}
				info.Add(new NameValueGroup(Resources.DiagnosticsQueryCacheSize, ByteMeasureConverter.Convert(cxxSession.GetApproximateQueryCacheMemoryUsage()), ApplicationGroup));
				var ageSeconds = global::Elteno.Dxp.Data.Properties.Settings.Default.QueryCacheEntryMaxAge.TotalMinutes;
				if (ageSeconds <= 0)
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsQueryCacheMaxAge, Resources.DiagnosticsDefaultQueryCacheMaxAge, ApplicationGroup));
				}
				else
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsQueryCacheMaxAge, ageSeconds.ToString(CultureInfo.CurrentCulture), ApplicationGroup));
				}

				Size vaSize = GetCanvasSize();
				if (!vaSize.IsEmpty)
				{
					var vaSizeString = string.Format(CultureInfo.InvariantCulture, Resources.DiagnosticsCanvasSizePattern, vaSize.Width,  vaSize.Height);
					info.Add(new NameValueGroup(Resources.DiagnosticsCanvasSize, vaSizeString, ApplicationGroup));
				}

				AddDataLoadInfo();

				info.Add(new NameValueGroup(Resources.DiagnosticsOSName, SystemInformation.GetOsProductName(), SystemGroup));
				info.Add(new NameValueGroup(Resources.DiagnosticsOSVersion, SystemInformation.GetOsVersionBuildNumber().ToString(CultureInfo.InvariantCulture), SystemGroup));
				info.Add(new NameValueGroup(Resources.DiagnosticsSystemType, SystemInformation.GetProcessorArchitecture(), SystemGroup));
				info.Add(new NameValueGroup(Resources.DiagnosticsNETVersion, SystemInformation.GetNetVersion(), SystemGroup));


				if (connectivityService.IsOnline)
				{
					serverDiagnostics = new ServerDiagnostics(connectivityService.Server, Resources.InformationUnavailable);

					info.Add(new NameValueGroup(Resources.DiagnosticsServerUrl, connectivityService.Server.Uri.ToString(), ServerGroup));
					info.Add(new NameValueGroup(Resources.DiagnosticsServerArea, connectivityService.Area, ServerGroup));
					info.Add(new NameValueGroup(Resources.DiagnosticsServerStatus, Resources.DiagnosticsServerStatusConnected, ServerGroup));
					info.Add(new NameValueGroup(Resources.DiagnosticsServerInfoServerProductVersion, serverDiagnostics.ServerProductVersion, ServerGroup));
					info.Add(new NameValueGroup(Resources.DiagnosticsServerInfoServerTechnicalVersion, serverDiagnostics.ServerTechnicalVersion, ServerGroup));
				}
				else if(!connectivityService.Serverless)
				{
					info.Add(new NameValueGroup(Resources.DiagnosticsServerStatus, Resources.DiagnosticsServerStatusOffline, ServerGroup, true));
				}

				if (!connectivityService.Serverless)
				{
					AddStatsGroup(SplusGroup, DataFunctionExecutorTypeIdentifiers.SPlusExecutor);
					AddStatsGroup(RGroup, DataFunctionExecutorTypeIdentifiers.RExecutor);
					AddStatsGroup(SNextGroup, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);
					AddStatsGroup(SasGroup, DataFunctionExecutorTypeIdentifiers.SasScriptExecutor);
					AddStatsGroup(MatlabGroup, DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor);
				}

				// Add preferences
				InternalPreferenceManager prufInternal = serviceProvider.GetService<InternalPreferenceManager>();
				if (prufInternal != null)
				{
					foreach (PreferenceBase pref in prufInternal.FindAllGroupEnabledPreferences())
					{
						string category = pref.Category ?? string.Empty;
						string subCategory = pref.SubCategory ?? string.Empty;
						foreach (PreferencePropertyBase prefProp in pref.AllProperties)
						{
							string propName = prefProp.Name;
							string key = Localization.FormatInvariant("{0}.{1}.{2}", category, subCategory, propName);
							object val = prefProp.DiagnosticsValue ?? string.Empty;
							if (!(val is string)) {
								if (val is IEnumerable col) {
									StringBuilder builder = new StringBuilder();
									string sep = string.Empty;
									builder.Append("[");
									IEnumerator enumerator = col.GetEnumerator();
									while (enumerator.MoveNext()) {
										builder.Append(sep);
										sep = ", ";
										if (enumerator.Current == null) {
											builder.Append("null");
										} else {
											builder.Append(enumerator.Current);
										}
									}
									builder.Append("]");
									val = builder.ToString();
								}
							}
							preferences.Add(new NameValueGroup(key, val.ToString(), null));
						}
					}
				}
			}

			private void AddDataLoadInfo()
			{
				Document document = serviceProvider.GetService<Elteno.Dxp.Application.AnalysisApplication>().Document;
				if (document == null)
				{
					return;
				}
				LoadInfo loadInfo = document.LoadInfo;
				foreach (KeyValuePair<string, string> infoPair in loadInfo.DocumentLoadInfo)
				{
					string key = infoPair.Key;
					DataLoadInfoMap.TryGetValue(key, out var name);
					if (name == null)
					{
						name = key;
					}
					info.Add(new NameValueGroup(name, infoPair.Value, ApplicationGroup));
				}

				foreach(KeyValuePair<string, string> infoPair in loadInfo.TableLoadInfo)
				{
					string key = infoPair.Key;
					info.Add(new NameValueGroup(Localization.Format(Resources.DiagnosticsTableLoadTime, key), infoPair.Value, ApplicationGroup));
				}
			}

			public NameValueGroup[] GetInformation()
			{
				return info.ToArray();
			}

			public NameValueGroup[] GetPreferences()
			{
				return preferences.ToArray();
			}

			public override string ToString()
			{
				StringBuilder ret = new StringBuilder();
				AppendInformation(ret, info.FindAll(item => ApplicationGroup.Equals(item.Group)));
				AppendInformation(ret, info.FindAll(item => SystemGroup.Equals(item.Group)));
				AppendInformation(ret, info.FindAll(item => ServerGroup.Equals(item.Group)));
				AppendInformation(ret, info.FindAll(item => SplusGroup.Equals(item.Group)));
				AppendInformation(ret, preferences);
				return ret.ToString();
			}

			private static void AppendInformation(StringBuilder builder, List<NameValueGroup> list)
			{
				if (list.Count > 0)
				{
					foreach (NameValueGroup group in list)
					{
						builder.Append(group).Append(Environment.NewLine);
					}
					builder.Append(Environment.NewLine);
				}
			}

			private Size GetCanvasSize()
			{
				Document document = serviceProvider.GetService<Elteno.Dxp.Application.AnalysisApplication>().Document;
				if (document is null)
				{
					return Size.Empty;
				}
				VisualizationAreaSize vaSize = document.Pages.VisualizationAreaSize;
				if (!vaSize.FitToWindow)
				{
					return vaSize.Size;
				}
				return Size.Empty;
			}
		}

		readonly struct NameValueGroup
		{
			readonly string name;
			readonly string value;
			public readonly string Group;
			public readonly bool Failed;

#pragma warning disable
			public ListViewItem ToListViewItem()
			{
				return new ListViewItem(new[] { name, value });
			}
#pragma warning restore
			public NameValueGroup(string name, string value, string group, bool failed = false)
			{
				this.name = name;
				this.value = value;
				this.Group = group;
				this.Failed = failed;
			}

			public override string ToString()
			{
				return name + Resources.ColonWithSpaceStringForDisplay + value;
			}
		}

		private class Log4NetLevelWrapper
		{
			readonly Level level;

			internal Log4NetLevelWrapper(Level level)
			{
				this.level = level;
			}

			internal Level Level
			{
				get { return level; }
			}

			public override string ToString()
			{
				if (level == Level.Off)
				{
					return "None";
				}
				return level.DisplayName;
			}
		}
	}
}
