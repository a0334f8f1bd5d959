/*
 * Oracle data adapter that wraps one OracleConnectionSettings instance and hands it to the
 * connection, credential-test and XML-writing paths. It is built either from settings supplied by
 * OracleAdapterBuilder, or from an adapter XML element whose ConnectionSettings child
 * OracleConnectionSettings.Create turns into the matching settings subclass. Connecting,
 * credential prompts and credential tests are handed to OracleAdapterConnection and
 * OracleCredentialsPromptModel. IsAvailable checks whether the Oracle client assembly can be
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using log4net;
using Oracle.DataAccess.Client;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	[ImmutableObject(true)]
	internal sealed class OracleAdapter : DataAdapter
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OracleAdapter));


		/// <summary>
		/// Shared defaults; the settings classes use DefaultPort, DefaultService and DefaultUseSid
		/// as fallbacks when reading XML and when building a data source.
		/// </summary>
		public const int DefaultConnectionLifetime = 0;
		public const bool DefaultHAEvents = false;
		public const bool DefaultLoadBalancing = false;
		public const bool DefaultStatementCachePurge = false;
		public const int DefaultStatementCacheSize = 0;
		public const string DefaultProxyUserId = "";
		public const string DefaultProxyPassword = "";
		public const int DefaultConnectionTimeout = 15;
		public const int DefaultCommandTimeout = 120;
		public const long DefaultFetchSize = 131072L;
		public const int DefaultPort = 1521;
		public const string DefaultService = "orcl";
		public const bool DefaultUseSid = true;
		public const bool DefaultUseDatabase = false;


		public OracleAdapter(OracleConnectionSettings connectionSettings)
		{
			Settings = connectionSettings;
		}

		public OracleAdapter(XmlElement adapterElement)
		{
			XmlElement connectionSettingsElement = adapterElement.SelectRequiredElement("ConnectionSettings");
			if (connectionSettingsElement != null)
			{
				Settings = OracleConnectionSettings.Create(connectionSettingsElement);
			}
		}


		protected override DataAdapterCapabilities CapabilitiesCore { get; } = new OracleCapabilities();


		/// <summary>
		/// The type reference sits in a separate method, so a failure to load the Oracle client
		/// assembly is raised when that method runs, inside this try block. Any exception is
		/// swallowed and turned into false after a debug log entry.
		/// </summary>
		public static bool IsAvailable
		{
			get
			{
				try
				{
					TypeInitializationTest();
					return true;
				}
				catch { }
				Logger.Debug("Initialization of managed driver for Oracle failed. Installed driver installation is probably incomplete.");
				return false;
			}
		}
	

		public static string UnavailableMessage => Properties.Resources.FailedToLoadOracleDriver;

		
		public OracleConnectionSettings Settings { get; }

	
		protected override DataAdapterTypeIdentifier TypeIdentifierCore => OracleAdapterFactory.TypeIdSingleton;

		
		/// <summary>
		/// Exposes a single "Server" entry. For a connect descriptor this is the descriptor without
		/// line breaks; otherwise it is just the host name.
		/// </summary>
		protected override DataSourceInfo ConnectionInfoCore =>
			new DataSourceInfo(new Dictionary<string, string>
			{
				["Server"] = Settings.DataSourceInfoServerValue
			});


		protected override AdapterDisplayInfo AdapterDisplayInfoCore => 
			new AdapterDisplayInfo(Settings.AdapterDisplayInfoEntries);


		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			return new OracleAdapterConnection(this, executionContext, credentials);
		}
		
		
		protected override bool HasCustomCredentialsPromptModelCore()
		{
			return true;
		}

		protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
		{
			return new OracleCredentialsPromptModel(executionContext, this, options);
		}

		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
		{
			return OracleAdapterConnection.TestConnection(credentials, Settings);
		}

		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
		{
			// Runs the same connection test as the database-credentials path above, but with null
			// credentials.
			return OracleAdapterConnection.TestConnection(null, Settings);
		}


		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Base adapter content is written first, then the settings, which write their own
			// elements.
			base.WriteToXmlCore(writer);
			Settings.WriteToXml(writer);
		}
		
		private static void TypeInitializationTest()
		{
			Type oracleExceptionType = typeof(OracleException);
			Logger.DebugFormat("Using assembly '{0}' located at '{1}'.", oracleExceptionType.Assembly.FullName, oracleExceptionType.Assembly.Location);
		}
		
	}
}
