using System.Data.OracleClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import
{
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	/// <summary>
	/// Provides metadata for a database connection.
	/// </summary>
	internal class DataProviderManager : IDataProviderManager
	{
		/// <summary>
		/// Base manager that reads metadata through DbConnection.GetSchema; Create picks a
		/// provider-specific subclass where one exists.
		/// </summary>
		protected static readonly ILog Log = LogManager.GetLogger(typeof(DataProviderManager));

		public const string OleDbProvider = "System.Data.OleDb";
		public const string OdbcProvider = "System.Data.Odbc";
		public const string SqlClientProvider = "System.Data.SqlClient";
		public const string OracleClientProvider = "System.Data.OracleClient";
		public const string TeradataClientProvider = "Teradata.Client.Provider";

		private static readonly DbType[] UnsupportedDbTypes = new[] { DbType.Object };

		protected const string TablesMetadataCollection = "Tables";
		protected const string ViewsMetadataCollection = "Views";
		protected const string ColumnsMetadataCollection = "Columns";

		private readonly string providerName;
		private readonly DbConnection connection;
		private readonly DbProviderFactory provider;

		private List<string> metaDataCollections;
		private List<int> numberOfRestrictions;
		private List<int> numberOfIdentifierParts;


		/// <summary>
		/// Creates an instance of the <see cref="DataProviderManager"/>.
		/// </summary>
		/// <param name="providerName">The name of the provider.</param>
		/// <param name="connection">The connection to the database.</param>
		protected DataProviderManager(string providerName, DbConnection connection)
		{
			this.providerName = providerName;
			this.connection = connection;

			// GetFactory will throw an exception if no provider with that name is registered.
			this.provider = DbProviderFactories.GetFactory(this.providerName);
			// Must run in the constructor: GetTables, GetViews and GetColumns index into the lists
			// it fills and would throw on null.
			this.GetProviderMetadata();
		}


		/// <summary>
		/// Gets whether the provider is an OLE db provider.
		/// </summary>
		public virtual bool IsOleDbProvider
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the name of the provider.
		/// </summary>
		public string Provider
		{
			get { return this.providerName; }
		}

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		public string ConnectionString
		{
			get { return this.connection.ConnectionString; }
		}

		/// <summary>
		/// Gets the schema separator.
		/// </summary>
		public virtual string SchemaSeparator
		{
			get { return this.ProviderFactory.CreateCommandBuilder().SchemaSeparator; }
		}

		protected DbConnection Connection
		{
			get { return this.connection; }
		}

		protected DbProviderFactory ProviderFactory
		{
			get { return this.provider; }
		}

		protected List<string> MetaDataCollections
		{
			get { return this.metaDataCollections; }
		}

		protected List<int> NumberOfRestrictions
		{
			get { return this.numberOfRestrictions; }
		}

		/// <summary>
		/// Creates a data provider manager for the specified provider type.
		/// </summary>
		/// <param name="providerName">The name of the provider.</param>
		/// <param name="connection">The database connection.</param>
		/// <returns>An instance of <see cref="DataProviderManager"/>.</returns>
		public static DataProviderManager Create(string providerName, DbConnection connection)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("providerName", providerName);
			Robustness.ValidateArgumentNotNull("connection", connection);

			// The connection type is checked before the provider name, so a provider named
			// Teradata that returns an OleDb, Odbc or Sql connection gets that connection's
			// manager.
			if (connection is OleDbConnection)
			{
				return new OleDbDataProviderManager(providerName, connection);
			}
			else if (connection is OdbcConnection)
			{
				return new OdbcDataProviderManager(providerName, connection);
			}
			else if (connection is SqlConnection)
			{
				return new SqlDataProviderManager(providerName, connection);
			}
			else if (providerName.Equals(TeradataClientProvider, StringComparison.OrdinalIgnoreCase))
			{
				return new TeradataDataProviderManager(providerName, connection);
			}

			return new DataProviderManager(providerName, connection);
		}

		public static void ClearPool(DbConnection connection)
		{
			if (connection is SqlConnection)
			{
				SqlConnection.ClearPool((SqlConnection)connection);
			}
			else if (connection is OracleConnection)
			{
				OracleConnection.ClearPool((OracleConnection)connection);
			}
			else if (connection is OleDbConnection)
			{
				// OLE DB has no per-connection pool clear, so this releases the process-wide
				// object pool and affects every OLE DB connection.
				OleDbConnection.ReleaseObjectPool();
			}
		}

		/// <summary>
		/// Gets all schemas in the database.
		/// </summary>
		/// <returns>A <see cref="T:System.Data.DataTable" /> instance, or null.<br />
		/// Null indicates that the data reader does not support the action.
		/// </returns>
		public virtual DataTable GetSchemas()
		{
			return null;
		}

		/// <summary>
		/// Gets the tables in the database.
		/// </summary>
		/// <returns>A <see cref="T:System.Data.DataTable" /> instance, or null.<br />
		/// Null indicates that the data reader does not support the action.
		/// </returns>
		public virtual DataTable GetTables()
		{
			if (!this.metaDataCollections.Contains(TablesMetadataCollection))
			{
				return null;
			}

			return this.GetSchema(TablesMetadataCollection);
		}

		/// <summary>
		/// Gets the linked tables in the database.
		/// </summary>
		/// <returns>A <see cref="T:System.Data.DataTable" /> instance, or null.<br />
		/// Null indicates that the data reader does not support the action.
		/// </returns>
		public virtual DataTable GetLinkedTables()
		{
			return null;
		}

		/// <summary>
		/// Gets the views in the database.
		/// </summary>
		/// <returns>A <see cref="T:System.Data.DataTable" /> instance, or null.<br />
		/// Null indicates that the data reader does not support the action.
		/// </returns>
		public virtual DataTable GetViews()
		{
			if (!this.metaDataCollections.Contains(ViewsMetadataCollection))
			{
				return null;
			}

			return this.GetSchema(ViewsMetadataCollection);
		}

		/// <summary>
		/// Gets the columns of a table or a view in the database.
		/// </summary>
		/// <param name="tableCatalog">The name of the catalog of the table or view.</param>
		/// <param name="tableSchema">The name of the schema of the table or view.</param>
		/// <param name="tableOrViewName">The name of the table or view.</param>
		/// <returns>A DataTable instance, or null.<br />
		/// Null indicates that the data reader does not support the action.
		/// </returns>
		public virtual DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName)
		{
			try
			{
				int index = this.metaDataCollections.IndexOf(ColumnsMetadataCollection);
				// Uses the restriction count of the Columns collection, whose last slot is the
				// column name; table, schema and catalog go into the slots before it. If Columns is
				// missing, IndexOf gives -1 and the list indexer throws ArgumentOutOfRangeException,
				// which is an ArgumentException and ends in null. Example: with 4 restrictions the
				// array is { tableCatalog, tableSchema, tableOrViewName, null }.
				string[] restrictions = new string[this.numberOfRestrictions[index]];
				if (restrictions.Length >= 4) restrictions[restrictions.Length - 4] = tableCatalog;
				if (restrictions.Length >= 3) restrictions[restrictions.Length - 3] = tableSchema;
				restrictions[restrictions.Length - 2] = tableOrViewName;

				return this.Connection.GetSchema(ColumnsMetadataCollection, restrictions);
			}
			catch (ArgumentException e)
			{
				if (Log.IsDebugEnabled) Log.Debug(Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), e);
			}
			catch (InvalidOperationException e)
			{
				if (Log.IsDebugEnabled) Log.Debug(Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), e);
			}
			catch (FormatException e)
			{
				if (Log.IsDebugEnabled) Log.Debug(Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), e);
			}

			return null;
		}

		/// <summary>
		/// Gets the names of the primary key columns of a table.
		/// </summary>
		/// <param name="tableName">The name of a table.</param>
		/// <returns>An array of column names defining the primary key, or null.<br />
		/// Null indicates that the current data provider does not support the action.
		/// </returns>
		public virtual string[] GetPrimaryKeys(string tableName)
		{
			return null;
		}

		/// <summary>
		/// Quotes an identifier.
		/// </summary>
		/// <param name="identifier">The identifier to quote.</param>
		/// <returns>The quoted identifier.</returns>
		public virtual string QuoteIdentifier(string identifier)
		{
			DbCommandBuilder commandBuilder = this.provider.CreateCommandBuilder();
			if (commandBuilder == null)
			{
				return identifier;
			}

			return commandBuilder.QuoteIdentifier(identifier);
		}

		/// <summary>
		/// Checks if the specified DB type is supported by the Elteno Data types.
		/// </summary>
		/// <param name="dataType">The DB type.</param>
		/// <returns><code>true</code> if the type is supported.</returns>
		public virtual bool IsSupportedType(object dataType)
		{
			Robustness.ValidateArgumentNotNull("dataType", dataType);

			DbType providerType = (DbType)dataType;
			// Unboxing throws InvalidCastException when dataType is not a boxed DbType; only
			// DbType.Object is rejected.
			return UnsupportedDbTypes.All(unsupported => providerType != unsupported);
		}

		private DataTable GetSchema(string collectionName)
		{
			DataTable schema = null;

			try
			{
				int index = this.metaDataCollections.IndexOf(collectionName);
				// An all-null array of the collection's restriction count asks for the unfiltered
				// list.
				string[] restrictions = new string[this.numberOfRestrictions[index]];

				schema = this.Connection.GetSchema(collectionName, restrictions);
			}
			catch (ArgumentException e)
			{
				if (Log.IsDebugEnabled) Log.Debug(Localization.FormatInvariant("Failed to read schema from collection {0}.", collectionName), e);
			}
			catch (DbException e)
			{
				if (Log.IsDebugEnabled) Log.Debug(Localization.FormatInvariant("Failed to read schema from collection {0}.", collectionName), e);
			}
			catch (DataException e)
			{
				if (Log.IsDebugEnabled) Log.Debug(Localization.FormatInvariant("Failed to read schema from collection {0}.", collectionName), e);
			}

			return schema;
		}

		/// <summary>
		/// Gets the metadata for this provider.
		/// </summary>
		private void GetProviderMetadata()
		{
			DataTable dataSourceSchema = this.GetMetaDataCollections();

			this.metaDataCollections = new List<string>();
			this.numberOfRestrictions = new List<int>();
			this.numberOfIdentifierParts = new List<int>();

			// When GetSchema fails, the lists stay empty, so GetTables and GetViews return null.
			if (dataSourceSchema == null)
			{
				return;
			}

			foreach (DataRow dr in dataSourceSchema.Rows)
			{
				string collectionName = dr["CollectionName"].ToString();

				int noOfRestrictions;
				// A missing or non-numeric count is stored as 0, giving an empty restriction array
				// later.
				if (!int.TryParse(dr["NumberOfRestrictions"].ToString(), out noOfRestrictions))
				{
					noOfRestrictions = 0;
				}

				int noOfIdentifierParts;
				if (!int.TryParse(dr["NumberOfIdentifierParts"].ToString(), out noOfIdentifierParts))
				{
					noOfIdentifierParts = 0;
				}

				// The three lists are kept in step; one index refers to the same collection in
				// each.
				this.metaDataCollections.Add(collectionName);
				this.numberOfRestrictions.Add(noOfRestrictions);
				this.numberOfIdentifierParts.Add(noOfIdentifierParts);
			}
		}

		private DataTable GetMetaDataCollections()
		{
			DataTable dataSourceSchema = null;

			try
			{
				dataSourceSchema = this.Connection.GetSchema();
			}
			catch (ArgumentException e)
			{
				// Only ArgumentException is caught here; any other failure comes out of the
				// constructor.
				Log.Warn("Failed to get metadata collections", e);
			}

			return dataSourceSchema;
		}
	}
}
