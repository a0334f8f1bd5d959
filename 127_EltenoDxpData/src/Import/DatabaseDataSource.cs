using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Represents a data source in a generic SQL database.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(9, 0)]
	public sealed class DatabaseDataSource : DataSource
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseDataSource"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public DatabaseDataSource()
		{
			// The settings start with no provider; the provider, connection string and SQL
			// statement are all filled in later, for instance by prompting or by deserialization.
			settings = new DatabaseDataSourceSettings(null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseDataSource"/> class.
		/// </summary>
		/// <param name="settings"> The database connection parameters. </param>
		[ApiVersion("2.0")]
		public DatabaseDataSource(DatabaseDataSourceSettings settings)
		{
			Robustness.ValidateArgumentNotNull("settings", settings);
			this.settings = settings;
		}

		/// <summary>
		/// Deserialization constructor; the keys read here must match the ones written in
		/// GetObjectData.
		/// </summary>
		private DatabaseDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			settings = (DatabaseDataSourceSettings)info.GetValue("Settings", typeof(DatabaseDataSourceSettings));
			documentTitle = info.GetString("DocumentTitle");
		}

		/// <summary>
		/// Gets or sets the database connection parameters.
		/// </summary>
		/// <value> The settings. </value>
		[ApiVersion("2.0")]
		public DatabaseDataSourceSettings Settings
		{
			[ApiVersion("2.0")]
			get
			{ return settings; }
			[ApiVersion("2.0")]
			set
			{ settings = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the data source can be linked.
		/// </summary>
		/// <value> <see langword="true"/> if this instance is linkable; otherwise, <see langword="false"/>. </value>
		public override bool IsLinkable
		{ get { return true; } }

		/// <summary>
		/// Gets the document title.
		/// </summary>
		/// <value> The document title. </value>
		public override string DocumentTitle
		{ get { return documentTitle; } }

		/// <summary>
		/// OLE DB connections are requested to be used from a single thread; every other provider
		/// is treated as safe to call from several threads.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override bool NeedsSingleThreadedAccess()
		{
			// This throws if no provider has been set, since Equals is called on the provider
			// string.
			return Settings.Provider.Equals("System.Data.OleDb");
		}

		internal override DataOrigin CreateOrigin()
		{
			// The origin carries the connection string with credentials removed, so a user name or
			// password never ends up in origin or history data.
			return DataOrigin.DatabaseDataSource(Settings.GetConnectionStringWithoutCredentials(), Settings.SqlStatement, GetDataSourceName());
		}

		/// <summary>
		/// Populates a given <see cref="SerializationInfo"/> with all the information
		/// that is needed to re-create an instance of the given <see cref="DataSource"/>.
		/// </summary>
		/// <param name="info"> The SerializationInfo to populate. </param>
		/// <param name="context"> Information about the serialized stream. </param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Settings", settings);
			info.AddValue("DocumentTitle", documentTitle);
		}

		/// <summary>
		/// Examines an exception from a failed connection attempt and tries to determine if
		/// the failure was caused by authentication.
		/// </summary>
		/// <remarks>
		/// The given exception is typically from an Open() call on the connection.
		/// </remarks>
		/// <param name="providerName">
		/// Connection provider (for instance "System.Data.SqlClient").
		/// </param>
		/// <param name="ex">
		/// An exception.
		/// </param>
		/// <returns>
		/// True if the exception parameter seems to be caused by an invalid user/password combination.
		/// False if it is likely to have a different cause.
		/// </returns>
		[DoNotUseOutsideAssembly]
		internal static bool AuthenticationFailed(string providerName, DbException ex)
		{
			// ODBC errors are recognised only by SQLState; when the exception is an OdbcException,
			// none of the code checks below are tried.
			OdbcException odbcEx = ex as OdbcException;
			if (odbcEx != null)
			{
				foreach (OdbcError err in odbcEx.Errors)
				{
					// http://msdn.microsoft.com/en-us/library/ms714687(VS.85).aspx
					if ("28000".Equals(err.SQLState, StringComparison.Ordinal))
						return true;
				}
				// No ODBC error record matched, so the failure is not treated as a sign-in problem
				// and the caller rethrows.
				return false;
			}

			// Important: Do not check err.Message, only for those strings from the system resource
			//  file which we know are stable (not changed with .Net versions or Windows versions).
			//
			// ADO.Net additions are aggregated from lower levels, and may contain message strings from
			//  the OLEDB layer such as "SQL Server does not exist or access denied".
			//
			if (ex.ErrorCode == -2147217843 && providerName == "System.Data.OleDb")
				return true;
			// Each error code counts only together with its matching provider name, because the
			// same code can mean something else for another provider.
			if (ex.ErrorCode == -2146232060 && providerName == "System.Data.SqlClient")
				return true;
			if (ex.ErrorCode == -2146232008 && providerName == "System.Data.OracleClient")
				return true;
			// The Oracle OLE DB driver is matched on the error source and the ORA code prefix,
			// never on the full message text.
			OleDbException oleDbEx = ex as OleDbException;
			if (oleDbEx != null)
			{
				foreach (OleDbError err in oleDbEx.Errors)
				{
					// With the Oracle OLEDB driver: detect invalid password or username
					if (err.Source == "OraOLEDB" && err.Message.StartsWith("ORA-01017", StringComparison.OrdinalIgnoreCase))
						return true;
					if (err.Source == "OraOLEDB" && err.Message.StartsWith("ORA-01005", StringComparison.OrdinalIgnoreCase))
						return true;
				}
			}
			// Any other failure is not reported as an authentication failure, so the caller
			// rethrows it instead of prompting.
			return false;
		}

		internal override DataSource Clone()
		{
			// The base clone may share the settings object or copy it; the connection string is
			// copied across explicitly so the clone keeps any credentials entered during
			// prompting.
			DatabaseDataSource res = (DatabaseDataSource)base.Clone();
			res.settings.ConnectionString = settings.ConnectionString;
			return res;
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			string title = DocumentTitle;
			// With no title set, a DSN name is used instead. For "Dsn=Sales;UID=x" this gives
			// "Sales", but only when Dsn is the first key in the string.
			if (string.IsNullOrWhiteSpace(title) && Settings.ConnectionString.ContainsOrdinal("Dsn="))
				title = Settings.ConnectionString.Split(';')[0].ReplaceOrdinal("Dsn=", "");
			return DataSourceNode.TodoGeneralDataSource(title);
		}

		/// <summary>
		/// Connects using the core prompt and call back approach.
		/// </summary>
		/// <param name="serviceProvider"> Configuration provider for the data source. Cannot be null. </param>
		/// <param name="promptMode"> The <see cref="DataSourcePromptMode"/> to use while prompting for input. </param>
		/// <returns> Data source connection. </returns>
		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// The prompt models are produced lazily, so no connection is opened until the caller
			// starts enumerating them.
			IEnumerable<object> promptModels = GetPromptModels(promptMode);

			return DataSourceConnection.CreateLegacyConnection(this, CreateDataReader, CreateDataRowReader, serviceProvider, promptModels);
		}

		/// <summary>
		/// Adds the details of this data source to the given data history builder.
		/// </summary>
		/// <param name="builder"> The data history builder. </param>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			builder.AddDetail(Properties.Resources.DataTableHistory_Source, Properties.Resources.DataTableHistory_DatabaseSourceDescription);
			// When no provider has been set, the provider detail is left out of the history.
			if (settings.Provider != null)
			{
				builder.AddDetail(Properties.Resources.DataTableHistory_DatabaseSelectProvider, Settings.Provider);
			}
			// The history shows the connection string with credentials removed, so user names and
			// passwords are never recorded there.
			builder.AddDetail(Properties.Resources.DataTableHistory_DatabaseConnectionString, settings.GetConnectionStringWithoutCredentials());
			builder.AddDetail(Properties.Resources.DataTableHistory_DatabaseSQLStatement, Settings.SqlStatement);
		}

		private static bool ConnectionStringContainsKey(DbConnectionStringBuilder connectionStringBuilder, string key)
		{
			// Keys are compared ignoring case, so "uid" and "UID" count as the same key.
			foreach (object connectionStringKey in connectionStringBuilder.Keys)
			{
				string connectionStringKeyStr = connectionStringKey as string;
				if (connectionStringKeyStr != null && key.Equals(connectionStringKeyStr, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		private static void CloseConnection(DbConnection connection)
		{
			if (connection == null)
			{
				return;
			}
			// The connection has to be closed before its pool is cleared; the comparable Dispose
			// code in the reader follows the same order.
			connection.Close();  // Close before Pool.Clear.
			DataProviderManager.ClearPool(connection);
			connection.Dispose();
		}

		private static bool IsUndefinedError(string providerName, DbException exception)
		{
			// For Odbc this error code is returned both in the case the DSN is undefined and if the User ID is set (and the DSN is correct).
			if (exception.ErrorCode == -2147467259)
			{
				return true;
			}

			// For Odbc this error code is returned if the DSN is defined but the user id is not correct.
			if (providerName == "System.Data.Odbc" && exception.ErrorCode == -2146232009)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines the prompt models that should be used for the data source. If the password needs to be prompted for
		/// this method returns a DataSourceCredentials object.
		/// </summary>
		/// <param name="promptMode"> PromptMode for the operation. </param>
		/// <returns> The prompt models to use when connecting. </returns>
		private IEnumerable<object> GetPromptModels(DataSourcePromptMode promptMode)
		{
			// Without a connection string, the settings object is yielded first so the user can
			// enter one; the method then goes on to open a connection with whatever was entered.
			if (string.IsNullOrEmpty(settings.ConnectionString))
			{
				yield return settings;
			}

			DbConnection databaseConnection = null;
			try
			{
				DbProviderFactory provider = DbProviderFactories.GetFactory(settings.Provider);
				databaseConnection = provider.CreateConnection();
				databaseConnection.ConnectionString = settings.ConnectionString;
				// Each loop pass tries to open the connection once. The loop ends when Open
				// succeeds, or when an error other than a sign-in error is rethrown.
				bool retry = true;
				// An undefined error leads to a prompt only once; a second undefined error is
				// rethrown, so the prompt cannot repeat forever.
				bool gotUndefinedErrorOnce = false;

				while (retry)
				{
					DataSourceCredentials userInfo = null;
					bool needsCredentials = false;
					DbConnectionStringBuilder connectionStringBuilder = null;
					string userParameter = null;
					string passwordParameter = null;
					try
					{
						ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Data.Properties.Resources.Database_OpeningConnection, () =>
						{
							databaseConnection.Open();
							// Setting retry to false inside the callback stops the loop only when
							// Open has actually succeeded.
							retry = false;
						});
					}
					catch (DbException ex)
					{
						if (log.IsDebugEnabled)
							log.Debug(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Failed to open connection, ErrorCode={0}", ex.ErrorCode), ex);
						if (AuthenticationFailed(settings.Provider, ex) || (!gotUndefinedErrorOnce && IsUndefinedError(settings.Provider, ex)))
						{
							// In NeverPrompt mode a credential failure becomes an error rather
							// than a prompt.
							if (promptMode == DataSourcePromptMode.None)
								throw new InvalidOperationException("User input is need");

							if (IsUndefinedError(settings.Provider, ex))
							{
								// Undefined errors occur if the user or the password is wrong. However for different providers (Odbc, OleDb and IBM DB2) the
								// exception is thrown at different places. Therefore we prompt for connection info twice in the hope that
								// the source of the exception will be wrong info so that we will not end up in an infinite loop
								gotUndefinedErrorOnce = true;
							}
							connectionStringBuilder = provider.CreateConnectionStringBuilder();
							connectionStringBuilder.ConnectionString = settings.ConnectionString;

							// The defaults depend on the provider: UID/PWD for ODBC, User
							// ID/Password for the rest. A key already present in the connection
							// string takes precedence.
							userParameter = settings.GetDefaltUserParameter();   // Fallback if neither User ID nor UID is in the connection string
							passwordParameter = settings.GetDefaltPasswordParameter(); // Fallback if neither Password nor PWD is in the connection string

							if (ConnectionStringContainsKey(connectionStringBuilder, "User ID"))
								userParameter = "User ID";
							else if (ConnectionStringContainsKey(connectionStringBuilder, "UID"))
								userParameter = "UID";
							if (ConnectionStringContainsKey(connectionStringBuilder, "Password"))
								passwordParameter = "Password";
							else if (ConnectionStringContainsKey(connectionStringBuilder, "PWD"))
								passwordParameter = "PWD";

							// Get username if userparameter is in connection string
							string username = string.Empty;
							if (ConnectionStringContainsKey(connectionStringBuilder, userParameter))
							{
								username = (string)connectionStringBuilder[userParameter];
							}
							// Determine which error to display
							string exceptionMessageToDisplay = Properties.Resources.DatabaseDataSourceNoCredentialsGiven;
							// With no user name on record, the prompt says no credentials were
							// given; with one, it says the sign-in failed.
							if (!string.IsNullOrEmpty(username)) // If a user Id was provided
							{
								exceptionMessageToDisplay = Properties.Resources.DatabaseDataSourceFailedToConnect;
							}
							userInfo = new DataSourceCredentials(GetDataSourceName(), true, username, exceptionMessageToDisplay);
							needsCredentials = true;
						}
						else
						{
							throw;
						}
					}

					// Only ask for connection info outside the try/catch block, since we don't want to ask if the call back fails
					if (needsCredentials)
					{
						// The caller fills in userInfo while the iterator is suspended here; the
						// values are read straight after this yield.
						yield return userInfo;

						// Close the faulty connection before trying the connection again.
						databaseConnection.Close();

						connectionStringBuilder[userParameter] = userInfo.UserName;
						connectionStringBuilder[passwordParameter] = userInfo.Password;
						// The entered credentials are written back into the settings, so later
						// readers built from the same settings use them too.
						settings.ConnectionString = connectionStringBuilder.ConnectionString;
						databaseConnection = provider.CreateConnection();  // Create a new connection, we get an error if connection have been closed
						databaseConnection.ConnectionString = settings.ConnectionString;
					}
				}

				// This is reached only after a successful Open, so it guards against a provider
				// that returns from Open without opening the connection.
				if (databaseConnection.State != ConnectionState.Open)
				{
					throw new ImportException("Connection is not opened.");
				}

				// The query prompt is shown when no statement is set, and also whenever the mode
				// asks for every prompt.
				if (string.IsNullOrEmpty(settings.SqlStatement) || promptMode == DataSourcePromptMode.All)
				{
					DatabaseSqlStatement databaseSqlStatement = new DatabaseSqlStatement(DataProviderManager.Create(settings.Provider, databaseConnection));
					databaseSqlStatement.SqlStatement = settings.SqlStatement;
					databaseSqlStatement.DataSourceName = GetDataSourceName();

					// The open connection is handed to the query prompt through the provider
					// manager; it stays open until the finally block runs.
					yield return databaseSqlStatement;

					settings.SqlStatement = databaseSqlStatement.SqlStatement;

					// A null name from the prompt is stored as an empty title so DocumentTitle
					// never returns null.
					documentTitle = databaseSqlStatement.DataSourceName ?? string.Empty;
				}
			}
			finally
			{
				// Runs even when enumeration stops early, so the prompting connection and its pool
				// are always released.
				CloseConnection(databaseConnection);
			}
		}

		/// <summary>
		/// Creates a reader with the layer specific parameters, should close the connection when the reader is disposed.
		/// </summary>
		/// <returns> A new reader. </returns>
		private DataReader CreateDataReader(IServiceProvider serviceProvider)
		{
			// Each reader opens its own connection from the current settings, separate from the
			// one used while prompting.
			return DataReader.CreateReader(new DatabaseExtendedReader(Settings.Provider, Settings.ConnectionString, Settings.SqlStatement));
		}

		private DataRowReader CreateDataRowReader(IServiceProvider serviceProvider)
		{
			return new IDataReaderWrapper(new DatabaseExtendedReader(Settings.Provider, Settings.ConnectionString, Settings.SqlStatement), new PartialDataLoadReport(), CreateOrigin());
		}

		private string GetDataSourceName()
		{
			return documentTitle;
		}

		#region fields

		/// <summary>
		/// The title of the entire document in which the data sources is used. Only used when saving a data source without an
		/// actual data document.
		/// </summary>
		private string documentTitle = string.Empty;
		private DatabaseDataSourceSettings settings;
		private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseDataSource));
		#endregion

	}
}
