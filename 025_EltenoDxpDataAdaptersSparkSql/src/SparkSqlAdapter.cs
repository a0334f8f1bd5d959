/*
 * Describes one Spark SQL ODBC connection and turns it into a driver connection string. An adapter
 * is created in one of two ways: from explicit values, with SparkSqlAdapterBuilder setting the
 * rest through the internal setters, or by reading an XML element. WriteToXmlCore writes the same
 * element names back, so a saved adapter reloads with equal settings. The static
 * BuildConnectionString maps the settings to ODBC keys. The instance overload and both credential
 * tests feed it this adapter's properties, and ConnectCore hands the adapter to
 * SparkSqlAdapterConnection. Display rows and the credentials prompt model are derived from the
 * same properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
	/// <summary>
	/// A Spark SQL data adapter.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class SparkSqlAdapter : DatabaseAdapter
	{
		/// <summary>
		/// Used only to trace the connection string after the password has been removed.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof (SparkSqlAdapter));
		
		/// <summary>
		/// Fallbacks used when the saved XML has no ConnectionTimeout or CommandTimeout element.
		/// </summary>
		internal const int DefaultConnectionTimeout = 120;
		internal const int DefaultCommandTimeout = 1800;
		
		/// <summary>
		/// Element names in the adapter XML. The HttpPath, Catalog and AllowSelfSignedServerCert
		/// names are also used verbatim as ODBC connection string keys, so renaming one changes
		/// both the saved format and the key sent to the driver.
		/// </summary>
		private const string DataSourceXmlLocalName = "DataSource";
		private const string AuthenticationModeXmlLocalName = "AuthenticationMode";
		private const string RealmXmlLocalName = "Realm";
		private const string HttpPathXmlLocalName = "HTTPPath";
		private const string CatalogXmlLocalName = "Catalog";
		private const string ConnectionTimeoutXmlLocalName = "ConnectionTimeout";
		private const string CommandTimeoutXmlLocalName = "CommandTimeout";
		private const string HostFqdnXmlLocalName = "HostFqdn";
		private const string ServiceNameXmlLocalName = "ServiceName";
		private const string UseSslXmlLocalName = "UseSsl";
		private const string AllowNameMismatchXmlLocalName = "AllowNameMismatch";
		private const string AllowSelfSignedServerCertXmlLocalName = "AllowSelfSignedServerCert";
		private const string TransportTypeXmlLocalName = "ThriftTransportType";
		private const string SystemXmlLocalName = "System";

		/// <summary>
		/// The Kerberos service name used when ServiceName is empty, and the port used when the
		/// data source names none.
		/// </summary>
		private const string DefaultServiceName = "spark";
		private const string DefaultPort = "10000";

		/// <summary>
		/// Sets only system, database and data source. Every other setting keeps its default unless
		/// assigned through the internal setters, as SparkSqlAdapterBuilder does.
		/// </summary>
		public SparkSqlAdapter(SparkSqlSystem system, string database, string dataSource)
			: base(database)
		{
			DataSource = dataSource;
			System = system;
			Capabilities = new SparkSqlCapabilities();
		}

		/// <summary>
		/// Reads the element written by WriteToXmlCore. A missing child element falls back to the
		/// given default, while a timeout or boolean that cannot be parsed makes int.Parse or
		/// bool.Parse throw.
		/// </summary>
		internal SparkSqlAdapter(XmlElement adapterElement)
			: base(adapterElement)
		{
			DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
			Capabilities = new SparkSqlCapabilities();

			SparkSqlAuthenticationType authenticationMode;
			// Enum.TryParse also accepts numeric strings outside the defined values, so such a
			// number reaches the default branch and throws. A name it does not know fails TryParse
			// and leaves AuthenticationMode at its default.
			if (Enum.TryParse(adapterElement.ReadElementString(AuthenticationModeXmlLocalName, "0"), out authenticationMode))
			{
				switch (authenticationMode)
				{
					case SparkSqlAuthenticationType.NoAuthentication:
					case SparkSqlAuthenticationType.KerberosAuthentication:
					case SparkSqlAuthenticationType.UserNameAuthentication:
					case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
					case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
						AuthenticationMode = authenticationMode;
						UseSsl = bool.Parse(adapterElement.ReadElementString(UseSslXmlLocalName, bool.FalseString));
						break;
					// These two stored modes are folded into UserNamePasswordAuthentication2, with
					// SSL taken from the mode instead of from the UseSsl element. WriteToXmlCore
					// reverses this, so UserNamePasswordAuthentication2 with UseSsl true is
					// written back as UserNamePasswordAuthenticationSsl.
					case SparkSqlAuthenticationType.UserNamePasswordAuthentication:
						AuthenticationMode = SparkSqlAuthenticationType.UserNamePasswordAuthentication2;
						UseSsl = false;
						break;
					case SparkSqlAuthenticationType.UserNamePasswordAuthenticationSsl:
						AuthenticationMode = SparkSqlAuthenticationType.UserNamePasswordAuthentication2;
						UseSsl = true;
						break;
					default:
						throw new EnumNotImplementedException<SparkSqlAuthenticationType>(authenticationMode);
				}
			}
			
			SparkSqlThriftTransportType transportType;
			if (Enum.TryParse(adapterElement.ReadElementString(TransportTypeXmlLocalName, "0"), out transportType))
			{
				TransportType = transportType;
			}

			SparkSqlSystem system;
			// System is written as the enum name, which Enum.TryParse accepts just as it accepts a
			// number.
			if (Enum.TryParse(adapterElement.ReadElementString(SystemXmlLocalName, "0"), out system))
			{
				System = system;
			}

			HttpPath = adapterElement.ReadElementString(HttpPathXmlLocalName, string.Empty);
			Catalog = adapterElement.ReadElementString(CatalogXmlLocalName, string.Empty);
			// Timeouts are parsed and written with the invariant culture, so the saved value reads
			// the same under any locale.
			ConnectionTimeout = int.Parse(adapterElement.ReadElementString(ConnectionTimeoutXmlLocalName, DefaultConnectionTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			CommandTimeout = int.Parse(adapterElement.ReadElementString(CommandTimeoutXmlLocalName, DefaultCommandTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			Realm = adapterElement.ReadElementString(RealmXmlLocalName, string.Empty);
			HostFqdn = adapterElement.ReadElementString(HostFqdnXmlLocalName, string.Empty);
			ServiceName = adapterElement.ReadElementString(ServiceNameXmlLocalName, string.Empty);
			AllowNameMismatch = bool.Parse(adapterElement.ReadElementString(AllowNameMismatchXmlLocalName, bool.FalseString));
			AllowSelfSignedServerCertificate = bool.Parse(adapterElement.ReadElementString(AllowSelfSignedServerCertXmlLocalName, bool.FalseString));
		}

		/// <summary>
		/// Gets the Spark SQL System
		/// </summary>
		public SparkSqlSystem System { get; }

		internal SparkSqlAuthenticationType AuthenticationMode { get; set; }
		internal bool UseSsl { get; set; }
		internal string HttpPath { get; set; }
		internal string Catalog { get; set; }
		internal string Realm { get; set; }
		internal string HostFqdn { get; set; }
		internal string ServiceName { get; set; }
		internal string DataSource { get; private set; }
		internal bool AllowNameMismatch { get; set; }
		internal bool AllowSelfSignedServerCertificate { get; set; }
		internal SparkSqlThriftTransportType TransportType { get; set; }
		internal int ConnectionTimeout { get; set; }
		internal int CommandTimeout { get; set; }

		/// <inheritdoc />
		protected override DataAdapterTypeIdentifier TypeIdentifierCore => SparkSqlAdapterFactory.GetTypeId(System);

		/// <inheritdoc />
		protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>
		{
			["Database"] = Database,
			["Server"] = DataSource
		});

		/// <summary>
		/// Builds the label/value rows shown for the adapter, in a fixed order that always starts
		/// with the data source and authentication method and ends with the database.
		/// </summary>
		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				var adapterDisplayInfoList = new List<LocalizedKeyValuePair>();

				adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.DataSource, DataSource));
				adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.AuthenticationMethod, GetAuthenticationMode(AuthenticationMode)));

				// The transport row is left out only for SnappyData with the Default transport;
				// every other system lists it even when it is Default.
				if (System != SparkSqlSystem.SnappyData || TransportType != SparkSqlThriftTransportType.Default)
					adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.TransportType, GetTransportType(TransportType)));

				if (!string.IsNullOrEmpty(HttpPath))
				{
					var httpPath = new LocalizedKeyValuePair(Properties.Resources.HttpPath, HttpPath);
					adapterDisplayInfoList.Add(httpPath);
				}

				if (!string.IsNullOrEmpty(Catalog))
				{
					var catalog = new LocalizedKeyValuePair(Properties.Resources.Catalog, Catalog);
					adapterDisplayInfoList.Add(catalog);
				}

				// With Kerberos, realm, host FQDN and service name are always listed, showing
				// NotApplicable for an empty value, so all three rows are present.
				if (AuthenticationMode == SparkSqlAuthenticationType.KerberosAuthentication)
				{
					if (!string.IsNullOrEmpty(Realm))
					{
						adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.Realm, Realm));
					}
					else
					{
						adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.Realm, Properties.Resources.NotApplicable));
					}

					if (!string.IsNullOrEmpty(HostFqdn))
					{
						adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.HostFqdn, HostFqdn));
					}
					else
					{
						adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.HostFqdn, Properties.Resources.NotApplicable));
					}

					if (!string.IsNullOrEmpty(ServiceName))
					{
						adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.ServiceName, ServiceName));
					}
					else
					{
						adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.ServiceName, Properties.Resources.NotApplicable));
					}
				}

				// The SSL row is always present and is formatted with the current culture for
				// display, unlike the invariant form written to XML.
				adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.SSL, UseSsl.ToString(CultureInfo.CurrentCulture)));

				// The certificate options are used only together with SSL, so they are listed only
				// when UseSsl is true.
				if (UseSsl)
				{
					adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.AllowNameMismatch, AllowNameMismatch.ToString(CultureInfo.CurrentCulture)));
					adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.AllowSelfSignedServerCertificate, AllowSelfSignedServerCertificate.ToString(CultureInfo.CurrentCulture)));
				}
				
				adapterDisplayInfoList.Add(new LocalizedKeyValuePair(Properties.Resources.Database, Database));

				return new AdapterDisplayInfo(adapterDisplayInfoList);
			}
		}

		/// <inheritdoc />
		protected override bool UsesCredentialsCore => AuthenticationMode != SparkSqlAuthenticationType.NoAuthentication;

		/// <summary>
		/// Maps the settings onto ODBC keyword/value pairs for the driver installed for the given
		/// system and returns the resulting string. An authentication or transport value not
		/// handled below throws EnumNotImplementedException. When trace logging is on, the string
		/// is logged with the password removed.
		/// </summary>
		public static string BuildConnectionString(
			SparkSqlSystem system,
			SparkSqlAuthenticationType authenticationMethod,
			AdapterCredentialsValue credentials,
			SparkSqlThriftTransportType transportType,
			string dataSource,
			string database,
			string httpPath,
			string realm,
			string hostFqdn,
			string serviceName,
			string catalog,
			bool allowNameMismatch,
			bool useSsl,
			bool allowSelfSignedCertificate,
			IDataAdapterExecutionContext executionContext)
		{
			var builder = new OdbcConnectionStringBuilder
				{
					Driver = SparkSqlAdapterFactory.GetInstalledDriver(system),
				};
			
			// dataSource is a HostName, HostName:port, (Valid IP Addresses should work, but are not officially supported) 
			string[] splitDataSource = dataSource.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);

			// Splitting at most once keeps everything after the first colon as the port. With
			// "node1:10001" the host is "node1" and the port "10001", while "node1", or "node1:"
			// whose empty part is removed, falls back to port 10000.
			string host = splitDataSource[0];

			// Ensure that port number's value is not null or empty. 
			string port = splitDataSource.Length > 1 && !string.IsNullOrWhiteSpace(splitDataSource[1]) ? splitDataSource[1] : DefaultPort;

			// Each authentication type maps to its own AuthMech value; user name and password are
			// added further down from the credentials.
			switch (authenticationMethod)
			{
				case SparkSqlAuthenticationType.NoAuthentication:
					builder.Add("AuthMech", "0");
					break;

				case SparkSqlAuthenticationType.KerberosAuthentication:
					// The check expects no credentials with Kerberos, whose settings come from
					// realm, host FQDN and service name; an empty service name becomes "spark".
					Robustness.Validate(credentials == null, "Credentials should not be provided when using Kerberos.");
					builder.Add("AuthMech", "1");
					builder.Add("KrbHostFQDN", hostFqdn);
					builder.Add("KrbRealm", realm);
					builder.Add("KrbServiceName", string.IsNullOrEmpty(serviceName) ? DefaultServiceName : serviceName);
					break;

				case SparkSqlAuthenticationType.UserNameAuthentication:
					builder.Add("AuthMech", "2");
					break;

				case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
					builder.Add("AuthMech", "3");
					break;

				case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
					builder.Add("AuthMech", "6");
					break;
				
				default:
					throw new EnumNotImplementedException<SparkSqlAuthenticationType>(authenticationMethod);
			}

			// Only the part of the product version before the first space goes into
			// UserAgentEntry.
			string applicationVersion = executionContext.GetService<IClientInformationService>().ProductVersion.Split(' ')[0];

			var userAgentEntry = new StringBuilder("MelbeNo/");
			userAgentEntry.Append(applicationVersion);
			builder.Add("UserAgentEntry", userAgentEntry.ToString());

			// These four keys are added for every connection, whatever the system, authentication
			// or transport.
			builder.Add("SparkServerType", "3");
			builder.Add("Host", host);
			builder.Add("Port", port);
			builder.Add("GetTablesWithQuery", "1");

			// The HTTPPath key is added only when a path is set; otherwise it is absent from the
			// string.
			if (!string.IsNullOrEmpty(httpPath))
			{
				builder.Add(HttpPathXmlLocalName, httpPath);
			}
			
			// Default writes no ThriftTransport key at all, while the other three values each
			// write their own number.
			switch (transportType)
			{
				case SparkSqlThriftTransportType.Binary:
					builder.Add("ThriftTransport", "0");
					break;

				case SparkSqlThriftTransportType.Sasl:
					builder.Add("ThriftTransport", "1");
					break;

				case SparkSqlThriftTransportType.Http:
					builder.Add("ThriftTransport", "2");
					break;

				case SparkSqlThriftTransportType.Default:
					break;

				default:
					throw new EnumNotImplementedException<SparkSqlThriftTransportType>(transportType);
			}

			// The two certificate keys are written only alongside SSL=1; with SSL off, none of the
			// three keys appears.
			if (useSsl)
			{
				builder.Add("SSL", "1");
				builder.Add(AllowSelfSignedServerCertXmlLocalName, allowSelfSignedCertificate ? "1" : "0");
				builder.Add("CAIssuedCertNamesMismatch", allowNameMismatch ? "1" : "0");
			}
			// UID is added whenever a user name is given, but PWD is skipped for
			// UserNameAuthentication even when a password is supplied. Null credentials, as in the
			// integrated-security test, add neither key.
			if (credentials != null)
			{
				if (credentials.Username != null)
				{
					builder.Add("UID", credentials.Username);
				}

				if (credentials.Password != null && authenticationMethod != SparkSqlAuthenticationType.UserNameAuthentication)
				{
					builder.Add("PWD", credentials.Password);
				}
			}

			// The database goes under the Schema key and the catalog under its own key; an empty
			// value adds no key.
			if (!string.IsNullOrEmpty(database))
			{
				builder.Add("Schema", database);
			}
			if(!string.IsNullOrEmpty(catalog))
			{
				builder.Add(CatalogXmlLocalName, catalog);
			}

			string connectionString = builder.ToString();
			if (Logger.IsTraceEnabled())
			{
				// The pattern matches PWD= case-insensitively, followed either by a braced value,
				// where "}}" is an escaped brace, or by a plain value up to the next semicolon,
				// and then that semicolon. For "UID=u;PWD={a;b};Host=h" it leaves "UID=u;Host=h".
				const string passwordConnectionStringPart = @"PWD=(\{(?:[^}]|\}\})*\}|[^;]*);?";
				string connectionStringCensored = Regex.Replace(connectionString, passwordConnectionStringPart, string.Empty, RegexOptions.IgnoreCase);
				Logger.TraceFormat("The connection for Spark SQL is: {0}", connectionStringCensored);
			}

			return connectionString;
		}

		/// <summary>
		/// Returns the display text for an authentication type. Any type not listed, including
		/// WindowsAzureHDInsightService, yields an empty string.
		/// </summary>
		public static string GetAuthenticationMode(SparkSqlAuthenticationType type)
		{
			switch (type)
			{
				case SparkSqlAuthenticationType.NoAuthentication:
					return Properties.Resources.NoAuthentication;
				case SparkSqlAuthenticationType.KerberosAuthentication:
					return Properties.Resources.KerberosAuthentication;
				case SparkSqlAuthenticationType.UserNameAuthentication:
					return Properties.Resources.UserNameAuthentication;
				case SparkSqlAuthenticationType.UserNamePasswordAuthentication2: 
					return Properties.Resources.UserNamePasswordAuthentication;
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Returns the display text for a transport type, or an empty string for a value not
		/// listed.
		/// </summary>
		public static string GetTransportType(SparkSqlThriftTransportType transportType)
		{
			switch (transportType)
			{
				case SparkSqlThriftTransportType.Default: 
					return Properties.Resources.TransportTypeDefault;
				case SparkSqlThriftTransportType.Http: 
					return Properties.Resources.TransportTypeHttp;
				case SparkSqlThriftTransportType.Binary:
					return Properties.Resources.TransportTypeBinary;
				case SparkSqlThriftTransportType.Sasl: 
					return Properties.Resources.TransportTypeSasl;
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Builds the connection string from this adapter's own settings plus the given
		/// credentials.
		/// </summary>
		public string BuildConnectionString(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
		{
			return BuildConnectionString(
				System,
				AuthenticationMode,
				credentials,
				TransportType,
				DataSource,
				Database,
				HttpPath,
				Realm,
				HostFqdn,
				ServiceName,
				Catalog, 
				AllowNameMismatch,
				UseSsl,
				AllowSelfSignedServerCertificate,
				executionContext);
		}

		/// <inheritdoc />
		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
		{
			// Realm, host FQDN and service name are passed as null, so this test relies on the
			// supplied credentials and the remaining connection settings.
			return TestCredentials(BuildConnectionString(
				System,
				AuthenticationMode,
				credentials,
				TransportType,
				DataSource,
				Database,
				HttpPath,
				null,
				null,
				null,
				Catalog,
				AllowNameMismatch,
				UseSsl,
				AllowSelfSignedServerCertificate,
				executionContext));
		}

		/// <inheritdoc />
		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
		{
			// Passes no credentials, so no UID or PWD is added, while the saved Kerberos settings
			// are passed through.
			return TestCredentials(BuildConnectionString(
				System,
				AuthenticationMode,
				null,
				TransportType,
				DataSource,
				Database,
				HttpPath,
				Realm,
				HostFqdn,
				ServiceName,
				Catalog,
				AllowNameMismatch,
				UseSsl,
				AllowSelfSignedServerCertificate,
				executionContext));
		}

		/// <inheritdoc />
		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			return new SparkSqlAdapterConnection(this, executionContext, credentials);
		}

		/// <inheritdoc />
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// The base content is written first, then the Spark SQL elements that the XML
			// constructor reads back.
			base.WriteToXmlCore(writer);
			writer.WriteElementString(DataSourceXmlLocalName, DataSource);
			writer.WriteElementString(TransportTypeXmlLocalName, ((int)TransportType).ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(HttpPathXmlLocalName, HttpPath);
			writer.WriteElementString(ConnectionTimeoutXmlLocalName, ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(CommandTimeoutXmlLocalName, CommandTimeout.ToString(CultureInfo.InvariantCulture));
			// Kerberos fields are written only in Kerberos mode; for other modes they are absent
			// and read back as empty strings.
			if (AuthenticationMode == SparkSqlAuthenticationType.KerberosAuthentication)
			{
				writer.WriteElementString(RealmXmlLocalName, Realm);
				writer.WriteElementString(HostFqdnXmlLocalName, HostFqdn);
				writer.WriteElementString(ServiceNameXmlLocalName, ServiceName);
			}
			writer.WriteElementString(AllowNameMismatchXmlLocalName, AllowNameMismatch.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(UseSslXmlLocalName, UseSsl.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(AllowSelfSignedServerCertXmlLocalName, AllowSelfSignedServerCertificate.ToString(CultureInfo.InvariantCulture));
			// Reverses the folding done when reading: UserNamePasswordAuthentication2 is stored as
			// one of the two separate modes, chosen by UseSsl, and the constructor maps either one
			// back to UserNamePasswordAuthentication2 with the matching UseSsl.
			if (AuthenticationMode == SparkSqlAuthenticationType.UserNamePasswordAuthentication2)
			{
				var authMode = UseSsl
					? SparkSqlAuthenticationType.UserNamePasswordAuthenticationSsl
					: SparkSqlAuthenticationType.UserNamePasswordAuthentication;
				writer.WriteElementString(AuthenticationModeXmlLocalName, ((int)authMode).ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteElementString(AuthenticationModeXmlLocalName, ((int)AuthenticationMode).ToString(CultureInfo.InvariantCulture));
			}

			// Catalog is written only when non-empty; a missing element reads back as an empty
			// string.
			if (!string.IsNullOrEmpty(Catalog))
			{
				writer.WriteElementString(CatalogXmlLocalName, Catalog);
			}
			
			// System is stored by name, whereas transport type and authentication mode are stored
			// as numbers.
			writer.WriteElementString(SystemXmlLocalName, System.ToString());
		}

		/// <inheritdoc />
		protected override bool HasCustomCredentialsPromptModelCore()
		{
			return true;
		}

		/// <inheritdoc />
		protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
		{
			// Supplies the Spark SQL credentials prompt model, built from this adapter and the
			// given options.
			return new SparkSqlCredentialsPromptModel(executionContext, this, options);
		}

		/// <summary>
		/// Opens a throwaway ODBC connection with the adapter's connection timeout and returns the
		/// result of TryOpenConnection. The using block disposes the connection whatever that
		/// result is.
		/// </summary>
		private DataAdapterMethodError TestCredentials(string connectionString)
		{
			using(var connection = new OdbcConnection(connectionString))
				return SparkSqlAdapterConnection.TryOpenConnection(connection, ConnectionTimeout);
		}
	}
}
