/*
 * Teradata database adapter that keeps immutable connection settings, either passed in directly or
 * parsed from an adapter XML element. Opening a connection and testing credentials follow the same
 * path: the current user name, domain and product version come from the execution context's client
 * information service, and the connection information turns them into a connection string. The
 * same settings drive the data source info, the localized display entries and the XML output.
 * IsAvailable checks that the Teradata client driver can be loaded by touching its connection
 * type.
 */
namespace Elteno.Dxp.Data.Adapters.Teradata
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Xml;
	using log4net;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Teradata.Properties;
	using Elteno.Dxp.Xml;
	using global::Teradata.Client.Provider;

	[ImmutableObject(true)]
	internal sealed class TeradataAdapter : DatabaseAdapter
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataAdapter));

		private readonly TeradataConnectionInformation connectionInformation;

		public TeradataAdapter(TeradataConnectionInformation connectionInformation)
			: base(connectionInformation.DatabaseName)
		{
			this.connectionInformation = connectionInformation;
			// Both constructors set the same capabilities object, so capabilities never depend on
			// how the adapter was created.
			this.Capabilities = new TeradataCapabilities();
		}

		public TeradataAdapter(XmlElement adapterElement, bool compatibilityUsesDatabaseCredentials) : base(adapterElement)
		{
			// The flag is only passed on to the connection information parser, which decides how
			// stored credentials are read.
			this.connectionInformation = new TeradataConnectionInformation(adapterElement, compatibilityUsesDatabaseCredentials);
			this.Capabilities = new TeradataCapabilities();
		}

		/// <summary>
		/// Evaluated again on each access with no caching; any exception during the check is logged
		/// at debug level and reported as false.
		/// </summary>
		public static bool IsAvailable
		{
			get
			{
				try
				{
					Logger.Debug("Checking availability of Teradata driver.");
					CheckDriverAvailability();
				}
				catch (Exception ex)
				{
					Logger.Debug("Error loading Teradata driver.", ex);
					return false;
				}
				return true;
			}
		}

		public static string UnavailableMessage { get { return Resources.FailedToLoadTeradataClient; } }

		public TeradataConnectionInformation ConnectionInformation { get { return this.connectionInformation; } }

		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get { return TeradataAdapterFactory.TypeIdSingleton; }
		}

		protected override DataAdapterAuthenticationMethod AuthenticationMethodCore
		{
			get { return this.connectionInformation.AuthenticationMethod; }
		}

		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				// Only two keys are exposed; "Server" takes its value from the data source
				// setting.
				var connectionInfo = new Dictionary<string, string>
				{
					{ "Database", this.Database },
					{ "Server", this.ConnectionInformation.DataSource },
				};
				return new DataSourceInfo(connectionInfo);
			}
		}

		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				// Entries are shown in the order they are added: data source, authentication
				// method, database, encryption, XViews, character set, session mode, the two
				// timeouts, then proxy entries.
				var connectionInfo = new List<LocalizedKeyValuePair>
				{
					new LocalizedKeyValuePair(Resources.DataSource, this.ConnectionInformation.DataSource),
				};

				var authenticationMethod = AuthenticationMethod.DisplayName;
				connectionInfo.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, authenticationMethod));

				connectionInfo.AddRange(new[]
				{
					new LocalizedKeyValuePair(Resources.Database, this.Database),
					new LocalizedKeyValuePair(Resources.UseDataEncryption, this.ConnectionInformation.UseDataEncryption.ToString(CultureInfo.InvariantCulture)),
					new LocalizedKeyValuePair(Resources.XViews, this.ConnectionInformation.UseXViews.ToString(CultureInfo.InvariantCulture)),
					new LocalizedKeyValuePair(Resources.SessionCharacterSet, this.ConnectionInformation.SessionCharacterSet),
					new LocalizedKeyValuePair(Resources.SessionMode, this.ConnectionInformation.SessionMode),
					new LocalizedKeyValuePair(Resources.ConnectionTimeout, this.ConnectionInformation.ConnectionTimeout.ToString(CultureInfo.InvariantCulture)),
					new LocalizedKeyValuePair(Resources.CommandTimeout, this.ConnectionInformation.CommandTimeout.ToString(CultureInfo.InvariantCulture)),
				});

				// Proxy entries appear only when proxy settings are enabled.
				if (this.ConnectionInformation.UseProxySettings)
				{
					// With UseCurrentUserAsProxyUser set, the localized current-user text is shown
					// instead of a configured name.
					connectionInfo.Add(new LocalizedKeyValuePair(Resources.ProxyUser,
						this.ConnectionInformation.UseCurrentUserAsProxyUser ? Resources.CurrentEltenoUser : this.ConnectionInformation.ProxyUser));
					// The role line is left out when the role is null or empty.
					if (!string.IsNullOrEmpty(this.ConnectionInformation.ProxyRole))
					{
						connectionInfo.Add(new LocalizedKeyValuePair(Resources.ProxyRole, this.ConnectionInformation.ProxyRole));
					}
				}

				return new AdapterDisplayInfo(connectionInfo);
			}
		}

		/// <summary>
		/// Returns (user name, domain, product version); the name and domain stay empty strings
		/// when no current user information is available, while the version is always read from the
		/// service.
		/// </summary>
		public static (string, string, string) GetQueryBandValues(IDataAdapterExecutionContext executionContext)
		{
			var currentUsername = string.Empty;
			var currentDomain = string.Empty;

			var clientInformationService = executionContext.GetService<IClientInformationService>();
			var currentVersion = clientInformationService.ProductVersion;
			UserInformation userInformation;
			if (clientInformationService.TryGetCurrentUserInformation(out userInformation))
			{
				currentUsername = userInformation.Name;
				currentDomain = userInformation.Domain;
			}

			return (currentUsername, currentDomain, currentVersion);
		}

		/// <summary>
		/// Delegates to the connection information, which holds all the settings the connection
		/// string is built from.
		/// </summary>
		internal string GetConnectionString(AdapterCredentialsValue credentials, string currentUsername, string currentDomain, string currentVersion, IReadOnlyDictionary<string, string> queryBands)
		{
			return this.ConnectionInformation.BuildConnectionString(credentials, currentUsername, currentDomain, currentVersion, queryBands);
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			var (currentUsername, currentDomain, currentVersion) = GetQueryBandValues(executionContext);

			// The connection gets this adapter together with the query-band values, the execution
			// context and the credentials.
			return new TeradataAdapterConnection(this, currentUsername, currentDomain, currentVersion, executionContext, credentials);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Base adapter data is written first, then the Teradata settings go into the same
			// element.
			base.WriteToXmlCore(writer);
			this.ConnectionInformation.WriteToXml(writer);
		}

		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
		{
			var (currentUsername, currentDomain, currentVersion) = GetQueryBandValues(executionContext);

			// Credential tests pass an empty query-band dictionary, so only the user, domain and
			// version values are given to the connection string builder.
			var connectionString = this.GetConnectionString(credentials, currentUsername, currentDomain, currentVersion, new Dictionary<string, string>());
			return TestCredentials(connectionString);
		}

		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
		{
			var (currentUsername, currentDomain, currentVersion) = GetQueryBandValues(executionContext);

			// Null credentials are passed for integrated security, leaving authentication to the
			// connection information.
			var connectionString = this.GetConnectionString(null, currentUsername, currentDomain, currentVersion, new Dictionary<string, string>());
			return TestCredentials(connectionString);
		}

		private static DataAdapterMethodError TestCredentials(string connectionString)
		{
			// The test connection is disposed whatever TryOpenConnection returns.
			using (var conn = new TdConnection(connectionString))
			{
				return TeradataAdapterConnection.TryOpenConnection(conn);
			}
		}

		/// <summary>
		/// Resolving the TdConnection type requires the driver assembly, so a missing driver
		/// surfaces here as an exception that IsAvailable catches.
		/// </summary>
		private static void CheckDriverAvailability()
		{
			var driverType = typeof(TdConnection);
			Logger.DebugFormat("Using assembly '{0}' located at '{1}'.", driverType.Assembly.FullName, driverType.Assembly.Location);
		}
	}
}
