/*
 * Holds the configuration of a Salesforce data source, an optional sandbox URL, which it reads
 * from and writes to XML and turns with credentials into an ODBC connection string. An empty or
 * null URL is treated as no sandbox, so the Server entry, the display pair, the URL key and the
 * XML element are all left out. Connections are created as SalesforceAdapterConnection objects.
 * Credential tests build the same connection string and try to open it while a SalesforceUserMutex
 * for the username is held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Net;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	/// <summary>
	/// The config for an adapter built for connecting Salesforce and reading data from it.
	/// Data is requested via the SalesforceAdapterConnection class.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class SalesforceAdapter : DataAdapter
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (SalesforceAdapter));
		private const string SandboxUrlXmlLocalName = "SandboxUrl";
		private readonly string sandboxUrl;
		protected override DataAdapterCapabilities CapabilitiesCore { get; } = new SalesforceCapabilities();

		public SalesforceAdapter(string sandboxUrl)
		{
			this.sandboxUrl = sandboxUrl;
		}

		internal SalesforceAdapter(XmlElement adapterElement)
		{
			// string.Empty is passed as the fallback, and every later check uses IsNullOrEmpty, so
			// a missing element behaves exactly like no sandbox.
			sandboxUrl = adapterElement.ReadElementString(SandboxUrlXmlLocalName, string.Empty);
		}

		internal string SandboxUrl
		{
			get { return sandboxUrl; }
		}

		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get
			{
				return SalesforceAdapterFactory.TypeIdSingleton;
			}
		}

		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				if (!string.IsNullOrEmpty(sandboxUrl))
				{
					var connectionInfo = new Dictionary<string, string>()
					{
						{"Server", sandboxUrl}
					};
					return new DataSourceInfo(connectionInfo);
				}

				return new DataSourceInfo();
			}
		}

		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				var adapterInformationPairs = new List<LocalizedKeyValuePair>();
				if (!string.IsNullOrEmpty(sandboxUrl))
				{
					adapterInformationPairs.Add(new LocalizedKeyValuePair(Properties.Resources.SandboxUrl, sandboxUrl));
				}

				return new AdapterDisplayInfo(adapterInformationPairs);
			}
		}

		internal static string GetConnectionString(AdapterCredentialsValue credentials, string sandboxUrl)
		{
			var builder = new OdbcConnectionStringBuilder() { Driver = SalesforceAdapterFactory.InstalledDriver };
			builder["UID"] = credentials.Username;
			builder["PWD"] = credentials.Password;
			builder["ParseMethod"] = 1;

			if (!string.IsNullOrEmpty(sandboxUrl))
			{
				builder["URL"] = sandboxUrl;
			}

			// GetProxy returns the destination URI itself when no proxy applies, so a host equal
			// to login.salesforce.com means a direct connection and no proxy keys are added.
			var defaultProxy = WebRequest.DefaultWebProxy.GetProxy(new Uri("https://login.salesforce.com/"));

			if (defaultProxy.Host != "login.salesforce.com")
			{
				Logger.DebugFormat("Using proxy {0}:{1} to connect to Salesforce.com.", defaultProxy.Host, defaultProxy.Port);
				builder["ProxyHost"] = defaultProxy.Host;
				builder["ProxyPort"] = defaultProxy.Port;
			}

			return builder.ConnectionString;
		}

		internal static DataAdapterMethodError TestCredentials(AdapterCredentialsValue credentials, string sandboxUrl)
		{
			var connectionString = GetConnectionString(credentials, sandboxUrl);
			// The mutex is taken before the connection exists and released only after it is
			// disposed, so the whole open attempt runs while it is held.
			using (new SalesforceUserMutex(credentials.Username))
			{
				using (var odbcConnection = new OdbcConnection(connectionString))
				{
					DataAdapterMethodError errorInfo;
					// The boolean result is ignored; the out error value is what callers receive.
					SalesforceAdapterConnection.TryOpenConnection(odbcConnection, out errorInfo);
					return errorInfo;
				}
			}
		}

		/// <summary>
		/// Instance overload that supplies this adapter's own sandbox URL to the shared static
		/// builder.
		/// </summary>
		internal string GetConnectionString(AdapterCredentialsValue credentials)
		{
			return GetConnectionString(credentials, sandboxUrl);
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			return new SalesforceAdapterConnection(this, executionContext, credentials);
		}

		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
		{
			return TestCredentials(credentials, sandboxUrl);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Base content is written first. The SandboxUrl element is skipped when empty, and the
			// XmlElement constructor reads that absence back as an empty URL.
			base.WriteToXmlCore(writer);
			if (!string.IsNullOrEmpty(sandboxUrl))
			{
				writer.WriteElementString(SandboxUrlXmlLocalName, sandboxUrl);
			}
		}
	}
}
