/*
 * Holds one set of Teradata connection settings, created either from explicit values or from a
 * saved XML adapter element. When reading XML, missing elements fall back to the public defaults
 * and older formats are mapped onto the current fields. BuildConnectionString combines these
 * settings with per-call credentials, user, domain, version and extra query bands into a provider
 * connection string. WriteToXml emits elements under the same local names that the XML constructor
 * reads.
 */
namespace Elteno.Dxp.Data.Adapters.Teradata
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Xml;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Xml;
	using log4net;
	using ConnectionStringBuilder = global::Teradata.Client.Provider.TdConnectionStringBuilder;
	using QueryBand = global::Teradata.Client.Provider.TdQueryBand;

	/// <summary>
    /// This class is immutable.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class TeradataConnectionInformation
	{
		/// <summary>
		/// Fallback used by the XML constructor when the ConnectionTimeout element is absent, and
		/// the builder's initial value; BuildConnectionString passes a timeout on only when it is
		/// above zero.
		/// </summary>
		public const int DefaultConnectionTimeout = 120;

		public const int DefaultCommandTimeout = 1800;

		public const string DefaultSessionCharacterSet = "UTF16";

		public const string DefaultSessionMode = "Default";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataConnectionInformation));

		/// <summary>
		/// These local names are shared by the XML constructor and WriteToXml; renaming one stops
		/// previously saved documents from being read into that field.
		/// </summary>
		private const string DataSourceXmlLocalName = "DataSource";

		private const string DatabaseXmlLocalName = "Database";

		private const string AuthenticationTypeLocalName = "AuthenticationType";

		// Obsolete: For compatibility with older saved documents
		private const string IsLdapAuthLocalName = "IsLdapAuth";

		private const string UseDataEncryptionXmlLocalName = "UseDataEncryption";

		private const string UseXViewsXmlLocalName = "UseXViews";

		private const string SessionCharacterSetXmlLocalName = "SessionCharacterSet";

		private const string SessionModeXmlLocalName = "SessionMode";

		private const string ConnectionTimeoutXmlLocalName = "ConnectionTimeout";

		private const string CommandTimeoutXmlLocalName = "CommandTimeout";

		private const string ProxyUserXmlLocalName = "ProxyUser";

		private const string ProxyRoleXmlLocalName = "ProxyRole";

		private const string UseProxySettingsXmlLocalName = "UseProxySettings";

		private const string UseCurrentUserAsProxyUserXmlLocalName = "UseCurrentUserAsProxyUser";

		/// <summary>
		/// Proxy fields are assigned only when useProxySettings is true; otherwise ProxyUser and
		/// ProxyRole stay null and UseCurrentUserAsProxyUser stays false, whatever was passed.
		/// </summary>
		public TeradataConnectionInformation(string dataSource, DataAdapterAuthenticationMethod authenticationMethod, string databaseName, bool useDataEncryption, bool useXViews,
			string sessionCharacterSet, string sessionMode, int connectionTimeout, int commandTimeout, string proxyUser, string proxyRole, bool useProxySettings,
			bool useCurrentUserAsProxyUser)
		{
			this.DataSource = dataSource;
			this.AuthenticationMethod = authenticationMethod;
			this.DatabaseName = databaseName;
			this.UseDataEncryption = useDataEncryption;
			this.UseXViews = useXViews;
			this.SessionCharacterSet = sessionCharacterSet;
			this.SessionMode = sessionMode;
			this.ConnectionTimeout = connectionTimeout;
			this.CommandTimeout = commandTimeout;
			this.UseProxySettings = useProxySettings;
			if (useProxySettings)
			{
				// Proxying needs a target: either the current-user flag or a non-blank explicit
				// proxy user, so useCurrentUserAsProxyUser false with proxyUser "  " does not
				// satisfy this condition.
				Robustness.Validate(useCurrentUserAsProxyUser || !string.IsNullOrWhiteSpace(proxyUser), "Either {0} or {1} must be set.", "useCurrentUserAsProxyUser", "proxyUser");
				// With the current-user flag the stored name is emptied, because the actual name
				// arrives later as currentUsername in BuildConnectionString.
				this.ProxyUser = useCurrentUserAsProxyUser ? string.Empty : proxyUser;
				this.ProxyRole = proxyRole;
				this.UseCurrentUserAsProxyUser = useCurrentUserAsProxyUser;
			}
		}

		// Used when deserializing.
		public TeradataConnectionInformation(XmlElement adapterElement, bool compatibilityUsesDatabaseCredentials)
		{
			this.DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
			this.DatabaseName = adapterElement.ReadElementString(DatabaseXmlLocalName, string.Empty);
			// Authentication is chosen in this order: an explicit AuthenticationType element, then
			// a true legacy IsLdapAuth flag, then the caller's compatibility flag selecting
			// Teradata credentials, and Windows authentication otherwise.
			string authenticationMethod = adapterElement.ReadElementString(AuthenticationTypeLocalName, null);
			if (!string.IsNullOrEmpty(authenticationMethod))
			{
				this.AuthenticationMethod = new TeradataAuthenticationMethods().Require(authenticationMethod);
			}
			else if (bool.Parse(adapterElement.ReadElementString(IsLdapAuthLocalName, bool.FalseString)))
			{
				this.AuthenticationMethod = TeradataAuthenticationMethods.LdapAuthentication;
			}
			else if (compatibilityUsesDatabaseCredentials)
			{
				this.AuthenticationMethod = TeradataAuthenticationMethods.TeradataAuthentication;
			}
			else
			{
				this.AuthenticationMethod = TeradataAuthenticationMethods.WindowsAuthentication;
			}
			// bool.Parse accepts only True or False, ignoring case and surrounding whitespace, and
			// throws on any other text. UseXViews falls back to true, matching the builder's
			// default.
			this.UseDataEncryption = bool.Parse(adapterElement.ReadElementString(UseDataEncryptionXmlLocalName, bool.FalseString));
			this.UseXViews = bool.Parse(adapterElement.ReadElementString(UseXViewsXmlLocalName, bool.TrueString));
			this.SessionCharacterSet = adapterElement.ReadElementString(SessionCharacterSetXmlLocalName, DefaultSessionCharacterSet);
			this.SessionMode = adapterElement.ReadElementString(SessionModeXmlLocalName, DefaultSessionMode);
			// Defaults are formatted and parsed with the invariant culture so the text matches
			// what WriteToXml writes; a non-numeric element makes int.Parse throw.
			this.ConnectionTimeout = int.Parse(adapterElement.ReadElementString(ConnectionTimeoutXmlLocalName, DefaultConnectionTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			this.CommandTimeout = int.Parse(adapterElement.ReadElementString(CommandTimeoutXmlLocalName, DefaultCommandTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			this.ProxyUser = adapterElement.ReadElementString(ProxyUserXmlLocalName, string.Empty);
			this.ProxyRole = adapterElement.ReadElementString(ProxyRoleXmlLocalName, string.Empty);
			this.UseProxySettings = bool.Parse(adapterElement.ReadElementString(UseProxySettingsXmlLocalName, bool.FalseString));
			this.UseCurrentUserAsProxyUser = bool.Parse(adapterElement.ReadElementString(UseCurrentUserAsProxyUserXmlLocalName, bool.FalseString));
			// A proxy user stored as CURRENT_USER, in any letter case, becomes the current-user
			// flag and also forces proxy settings on. For example, "current_user" yields an empty
			// ProxyUser with both flags true.
			if (this.ProxyUser.ToUpperInvariant() == "CURRENT_USER")
			{
				this.ProxyUser = string.Empty;
				this.UseProxySettings = true;
				this.UseCurrentUserAsProxyUser = true;
			}
		}

		public string DataSource { get; }

		public DataAdapterAuthenticationMethod AuthenticationMethod { get; }

		public string DatabaseName { get; }

		public bool UseDataEncryption { get; }

		public bool UseXViews { get; }

		public string SessionCharacterSet { get; }

		public string SessionMode { get; }

		public int ConnectionTimeout { get; }

		public int CommandTimeout { get; }

		public bool UseProxySettings { get; }

		public bool UseCurrentUserAsProxyUser { get; }

		public string ProxyUser { get; }

		public string ProxyRole { get; }

		/// <summary>
		/// Rewrites single quotes in query band text. If no double quote is present, each single
		/// quote is doubled, e.g. it's becomes it''s. If the text contains a double quote, each
		/// single quote becomes an acute accent instead, e.g. a"b'c becomes a"b´c.
		/// </summary>
		private static string EscapeQueryBand(string queryBand)
		{
			var substitute = queryBand.ContainsOrdinal('"') ? "´" : "''";
			return queryBand.ReplaceOrdinal("'", substitute);
		}

		/// <summary>
		/// Credentials, current user, domain and extra query bands come from the caller rather than
		/// from stored state, so each call can produce a different string. The fixed settings are a
		/// 65535 response buffer and a minimum pool size of 5.
		/// </summary>
		public string BuildConnectionString(AdapterCredentialsValue credentials, string currentUsername, string currentDomain, string currentVersion,
			IReadOnlyDictionary<string, string> queryBands)
		{
			var connectionStringBuilder = new ConnectionStringBuilder
			{
				QueryBand = new QueryBand
				{
					ApplicationName = "EltenoDXP",
					Version = currentVersion,
					ClientUser = EscapeQueryBand(currentUsername)
				},
				ResponseBufferSize = 65535,
				// Connections can leak if we do not disable EnhancedSchemaTable.
				// http://forums.teradata.com/forum/connectivity/fillschematable-hangs
				UseEnhancedSchemaTable = false,
				MinPoolSize = 5,
				DataEncryption = this.UseDataEncryption,
				UseXViews = this.UseXViews,
				Database = this.DatabaseName
			};
			// Splits at the first colon into host and port, e.g. "dbhost:1025" gives DataSource
			// dbhost and PortNumber 1025. If the tail is not an integer, or only one part survives
			// after empty entries are removed (as with "dbhost:" or ":1025"), the whole text
			// becomes DataSource and no port is set.
			var parts = this.DataSource.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 2 && int.TryParse(parts[1], out int port))
			{
				connectionStringBuilder.DataSource = parts[0];
				connectionStringBuilder.PortNumber = port;
			}
			else
			{
				connectionStringBuilder.DataSource = this.DataSource;
			}
			// A null credentials value means integrated security. Otherwise the username and
			// password are sent, and LDAP is set as the mechanism only for the LDAP method; other
			// methods set no mechanism.
			if (credentials == null)
			{
				connectionStringBuilder.IntegratedSecurity = true;
			}
			else
			{
				connectionStringBuilder.IntegratedSecurity = false;
				connectionStringBuilder.UserId = credentials.Username;
				connectionStringBuilder.Password = credentials.Password;
				if (this.AuthenticationMethod == TeradataAuthenticationMethods.LdapAuthentication)
				{
					connectionStringBuilder.AuthenticationMechanism = "LDAP";
				}
			}
			// Empty session values and a timeout of zero or less are left unset on the builder.
			if (!string.IsNullOrEmpty(this.SessionCharacterSet))
			{
				connectionStringBuilder.SessionCharacterSet = this.SessionCharacterSet;
			}
			if (!string.IsNullOrEmpty(this.SessionMode))
			{
				connectionStringBuilder.SessionMode = this.SessionMode;
			}
			if (this.ConnectionTimeout > 0)
			{
				connectionStringBuilder.ConnectionTimeout = this.ConnectionTimeout;
			}
			// Proxy problems are only logged, never thrown, so a connection string is still
			// returned without the proxy entries. The current username takes precedence over a
			// stored ProxyUser, and ProxyRole is added only after a proxy user has been placed in
			// the query band.
			if (this.UseProxySettings)
			{
				if (this.UseCurrentUserAsProxyUser)
				{
					if (string.IsNullOrEmpty(currentUsername))
					{
						Logger.Warn("Attempting to use the Current User as Proxy User but the current username is empty.");
					}
					else
					{
						connectionStringBuilder.QueryBand.ProxyUser = EscapeQueryBand(currentUsername);
					}
				}
				else if (!string.IsNullOrEmpty(this.ProxyUser))
				{
					connectionStringBuilder.QueryBand.ProxyUser = EscapeQueryBand(this.ProxyUser);
				}
				else
				{
					Logger.Error("Use Proxy Settings is active but no proxy user has been entered.");
				}

				if (!string.IsNullOrEmpty(this.ProxyRole))
				{
					if (string.IsNullOrEmpty(connectionStringBuilder.QueryBand.ProxyUser))
					{
						Logger.Error("Proxy Role can only be set if there is a Proxy User.");
					}
					else
					{
						connectionStringBuilder.QueryBand.ProxyRole = EscapeQueryBand(this.ProxyRole);
					}
				}
			}
			if (!string.IsNullOrEmpty(currentDomain))
			{
				connectionStringBuilder.QueryBand["Elteno.Domain"] = EscapeQueryBand(currentDomain);
			}
			// Allow custom user QueryBands. Note that there may be reserved or overwritten QueryBands.
			foreach (var queryBand in queryBands)
			{
				// Keys and values are escaped like the fixed entries; queryBands must not be null,
				// because enumerating null throws NullReferenceException.
				connectionStringBuilder.QueryBand[EscapeQueryBand(queryBand.Key)] = EscapeQueryBand(queryBand.Value);
			}
			return connectionStringBuilder.ToString();
		}

		/// <summary>
		/// Booleans are written as True or False and numbers use the invariant culture, which are
		/// the forms the XML constructor parses back.
		/// </summary>
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteElementString(DataSourceXmlLocalName, this.DataSource);
			writer.WriteElementString(AuthenticationTypeLocalName, this.AuthenticationMethod.ToString());
			writer.WriteElementString(UseDataEncryptionXmlLocalName, this.UseDataEncryption.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(UseXViewsXmlLocalName, this.UseXViews.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(SessionCharacterSetXmlLocalName, this.SessionCharacterSet);
			writer.WriteElementString(SessionModeXmlLocalName, this.SessionMode);
			writer.WriteElementString(ConnectionTimeoutXmlLocalName, this.ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(CommandTimeoutXmlLocalName, this.CommandTimeout.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(UseProxySettingsXmlLocalName, this.UseProxySettings.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(ProxyUserXmlLocalName, this.ProxyUser);
			writer.WriteElementString(ProxyRoleXmlLocalName, this.ProxyRole);
			writer.WriteElementString(UseCurrentUserAsProxyUserXmlLocalName, this.UseCurrentUserAsProxyUser.ToString(CultureInfo.InvariantCulture));
		}
	}
}
