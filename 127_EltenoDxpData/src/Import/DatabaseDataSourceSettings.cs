using System;
using System.Data.Common;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Holds the settings needed to access a database.
	/// </summary>
	[ApiExtendable]
	[ApiVersion("2.0")]
	[Serializable]
	[PersistenceVersion(3, 0)]
	public class DatabaseDataSourceSettings : ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseDataSourceSettings"/> class.
		/// </summary>
		/// <param name="provider">
		/// The <see cref="DataProviderManager.Provider"/> to use when accessing the database.
		/// </param>
		[DoNotUseOutsideAssembly]
		internal DatabaseDataSourceSettings(string provider)
		{
			// Preferences are read here, so the rule against saving credentials is applied as soon
			// as the object exists.
			this.provider = provider;
			ReadPreferences();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseDataSourceSettings"/> class with the specified settings.
		/// </summary>
		/// <param name="provider">
		/// The <see cref="DataProviderManager.Provider"/> to use when accessing the database.
		/// </param>
		/// <param name="connectionString"> Connection string that identifies the database to access. </param>
		/// <param name="sqlStatement"> An SQL statement that specifies the data to import. </param>
		[ApiVersion("2.0")]
		public DatabaseDataSourceSettings(string provider, string connectionString, string sqlStatement) :
			this(provider, connectionString, sqlStatement, false) { }

		/// <summary> Creates an instance of the <see cref="DatabaseDataSourceSettings"/> class with the specified settings. </summary>
		/// <param name="provider">
		/// The <see cref="DataProviderManager.Provider"/> to use when accessing the database.
		/// </param>
		/// <param name="connectionString"> Connection string that identifies the database to access. </param>
		/// <param name="sqlStatement"> An SQL statement that specifies the data to import. </param>
		/// <param name="allowSavingCredentials"> Whether or not to allow saving the credentials. </param>
		[ApiVersion("2.2.0")]
		public DatabaseDataSourceSettings(string provider, string connectionString, string sqlStatement, bool allowSavingCredentials)
		{
			this.provider = provider;
			this.connectionString = connectionString;
			this.sqlStatement = sqlStatement;
			this.allowSavingCredentials = allowSavingCredentials;
			ReadPreferences();
		}

		/// <summary>
		/// Internal use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DatabaseDataSourceSettings(string provider, string connectionString, string sqlStatement, bool allowSavingCredentials, bool enableAllowSavingCredentials)
		{
			// Preferences are not read here; the caller decides whether credentials may be saved.
			this.provider = provider;
			this.connectionString = connectionString;
			this.sqlStatement = sqlStatement;
			this.allowSavingCredentials = allowSavingCredentials;
			this.enableAllowSavingCredentials = enableAllowSavingCredentials;
		}

		/// <summary>
		/// Gets or sets the provider used when opening the database connection.
		/// </summary>
		/// <value> The provider. </value>
		[ApiVersion("2.0")]
		public string Provider
		{
			[ApiVersion("2.0")]
			get { return provider; }
			[ApiVersion("2.0")]
			set { provider = value; }
		}

		/// <summary>
		/// Gets or sets the connection string to the database.
		/// </summary>
		/// <value> The connection string. </value>
		[ApiVersion("2.0")]
		public virtual string ConnectionString
		{
			[ApiVersion("2.0")]
			get { return connectionString; }
			[ApiVersion("2.0")]
			set { connectionString = value; }
		}

		/// <summary>
		/// Sets the connection string through the field directly, so an override of
		/// ConnectionString is bypassed.
		/// </summary>
		[Protected]
		[DoNotUseOutsideAssembly]
		internal void InitConnectionString(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Gets or sets the SQL statement to use when retrieving data.
		/// </summary>
		/// <value> The SQL statement. </value>
		[ApiVersion("2.0")]
		public string SqlStatement
		{
			[ApiVersion("2.0")]
			get { return sqlStatement; }
			[ApiVersion("2.0")]
			set { sqlStatement = value; }
		}

		/// <summary>
		/// Gets or sets if integrated security should be used.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IntegratedSecurity
		{
			[ApiVersion("2.0")]
			get { return integratedSecurity; }
			[ApiVersion("2.0")]
			set { integratedSecurity = value; }
		}

		/// <summary> Gets user. This property is not serialized by default so it will only be available as long as there is a
		/// reference to the <see cref="DatabaseDataSource"/> object. </summary>
		[ApiVersion("2.0")]
		public string User
		{
			[ApiVersion("2.0")]
			get { return user; }
			[ApiVersion("2.0")]
			set { user = value; }
		}

		/// <summary> Gets password. This property is not serialized by default so it will only be available as long as there is a
		/// reference to the <see cref="DatabaseDataSource"/> object. </summary>
		[ApiVersion("2.0")]
		public string Password
		{
			[ApiVersion("2.0")]
			get { return password; }
			[ApiVersion("2.0")]
			set { password = value; }
		}

		/// <summary> Gets whether or not to allow saving credentials. </summary>
		[ApiVersion("2.2.0")]
		public bool AllowSavingCredentials
		{
			[ApiVersion("2.2.0")]
			get { return allowSavingCredentials; }
			[ApiVersion("2.2.0")]
			set { allowSavingCredentials = value; }
		}

		[ApiVersion("2.0")]
		protected DatabaseDataSourceSettings(SerializationInfo info, StreamingContext context)
		{
			provider = info.GetString("Provider");
			integratedSecurity = info.GetBoolean("IntegratedSecurity");
			connectionString = info.GetString("ConnectionString");
			sqlStatement = info.GetString("SqlStatement");
			allowSavingCredentials = info.GetBoolean("AllowSavingCredentials");

			// Persisted data does not carry the preference flag or credentials, so the flag is
			// read again from the current preferences. Other streams carry the flag and
			// credentials with them.
			if (context.IsPersistenceSerialization())
			{
				ReadPreferences();
			}
			else
			{
				enableAllowSavingCredentials = info.GetBoolean("EnableAllowSavingCredentials");
				user = info.GetString("User");
				password = info.GetString("Password");
			}

			// A disabled preference always overrides a stored permission to save credentials.
			if (enableAllowSavingCredentials == false)
			{
				allowSavingCredentials = false;
			}
		}

		/// <summary>
		/// Populates a given <see cref="SerializationInfo"/> with all the information
		/// that is needed to re-create an instance of the given <see cref="DatabaseDataSourceSettings"/> object.
		/// </summary>
		/// <param name="info"> The SerializationInfo to populate. </param>
		/// <param name="context"> Information about the serialized stream. </param>
		[ApiVersion("2.0")]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Provider", provider);
			info.AddValue("AllowSavingCredentials", allowSavingCredentials);

			string cnStr = connectionString;

			if (context.IsPersistenceSerialization())
			{
				// Persisted output keeps credentials only when both the preference and the setting
				// allow it.
				if (enableAllowSavingCredentials == false || allowSavingCredentials == false) // Remove credentials
				{
					cnStr = GetConnectionStringWithoutCredentials();
				}
			}
			else
			{
				// User and password are written only for non-persistence serialization, never into
				// saved files.
				info.AddValue("EnableAllowSavingCredentials", enableAllowSavingCredentials);
				info.AddValue("User", user);
				info.AddValue("Password", password);
			}
			info.AddValue("ConnectionString", cnStr);

			info.AddValue("SqlStatement", sqlStatement);
			info.AddValue("IntegratedSecurity", integratedSecurity);
		}

		internal string GetConnectionStringWithoutCredentials()
		{
			DbConnectionStringBuilder csb;
			DbProviderFactory providerFactory;
			// A provider-specific builder is used when possible so provider key aliases are
			// understood; if the provider cannot be resolved, the generic builder is used.
			if (provider != null && TryGetDbProviderFactory(provider, out providerFactory))
			{
				csb = providerFactory.CreateConnectionStringBuilder();
			}
			else
			{
				csb = new DbConnectionStringBuilder();
			}
			csb.ConnectionString = connectionString;

			return RemoveCredentials(csb);
		}

		private static bool TryGetDbProviderFactory(string providerInvariantName, out DbProviderFactory providerFactory)
		{
			try
			{
				// An unregistered provider name causes ArgumentException, which is turned into a
				// false result.
				providerFactory = DbProviderFactories.GetFactory(providerInvariantName);
			}
			catch (ArgumentException)
			{
				providerFactory = null;
			}
			return (providerFactory != null);
		}

		private static string RemoveCredentials(DbConnectionStringBuilder csb)
		{
			string user = null;
			string password = null;
			try
			{
				// Both keys of each pair are removed, so a string that contains both UID and User ID
				// (or both Password and PWD) keeps neither.
				if (csb.ContainsKey("User ID"))
				{
					user = "User ID";
				}
				else if (csb.ContainsKey("UID"))
				{
					user = "UID";
				}
				if (csb.ContainsKey("Password"))
				{
					password = "Password";
				}
				else if (csb.ContainsKey("PWD"))
				{
					password = "PWD";
				}

				if (user != null)
				{
					csb.Remove(user);
					if (csb.ContainsKey("UID"))
					{
						csb.Remove("UID");
					}
				}

				if (password != null)
				{
					csb.Remove(password);
					if (csb.ContainsKey("PWD"))
					{
						csb.Remove("PWD");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Could not remove credentials. Keys:" + csb.Keys, ex);
				// The warning logs only the key names, then the exception is rethrown so a string
				// is never returned with credentials still in it.
				throw;
			}

			return csb.ConnectionString;
		}

		private void ReadPreferences()
		{
			// Saving is allowed unless a preference manager exists and has the setting turned off.
			enableAllowSavingCredentials = true;
			PreferenceManager preferenceManager = AnalysisServices.GetService<PreferenceManager>();
			if (preferenceManager != null && preferenceManager.GetPreference<DataImportSettingsPreferences>().EnableAllowSavingDatabaseCredentials == false)
			{
				enableAllowSavingCredentials = false;
			}
		}

		[DoNotUseOutsideAssembly]
		internal string GetDefaltUserParameter()
		{
			if ("System.Data.Odbc" == provider)
			{
				return "UID";
			}
			else
			{
				return "User ID";
			}
		}

		internal string GetDefaltPasswordParameter()
		{
			if ("System.Data.Odbc" == provider)
			{
				return "PWD";
			}
			else
			{
				return "Password";
			}
		}

		internal bool EnableAllowSavingCredentials
		{
			get
			{
				return enableAllowSavingCredentials;
			}
		}

		private string provider;
		private string connectionString;
		private string sqlStatement;
		private bool integratedSecurity;
		private string user;
		private string password;
		private bool allowSavingCredentials;
		/// <summary>
		/// Not serialized automatically; it is either written explicitly or read again from
		/// preferences.
		/// </summary>
		[NonSerialized]
		private bool enableAllowSavingCredentials;

		private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseDataSourceSettings));
	}
}
