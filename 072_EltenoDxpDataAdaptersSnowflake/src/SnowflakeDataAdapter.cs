/*
 * Adapts a sanitized ODBC connection to Snowflake by supplying the SQL dialect model, the
 * connection details shown to users and a runtime connection-string parameter. The ODBC base class
 * calls these overrides; the capabilities passed to it come from SnowflakeAdapterCapabilities.
 * Credentials are always treated as required.
 */
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Odbc;
using ConnectionContext = Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
	/// <summary>
	/// Represents an adapter connected to a Snowflake database instance.
	/// </summary>
	internal class SnowflakeDataAdapter : OdbcDatabaseAdapter
	{
		/// <summary>
		/// Initialize an instance of <see cref="SnowflakeDataAdapter"/>.
		/// </summary>
		/// <param name="connectionString">The connection string for this adapter.</param>
		/// <param name="connectionStringCredentials">Additional parameters needed to construct the connection string.</param>
		/// <param name="dbmsInfo">Information about the connected DBMS.</param>
		/// <param name="id">The data adapter type identifier object which can be used to get settings for this adapter.</param>
		internal SnowflakeDataAdapter(SanitizedConnectionString connectionString, ConnectionStringCredentialsArguments connectionStringCredentials, DbmsInfo dbmsInfo, DataAdapterTypeIdentifier id)
			: base(connectionString, connectionStringCredentials, dbmsInfo, id, SnowflakeAdapterCapabilities.Create())
		{
		}

		/// <summary>
		/// Builds the displayed connection details from only the Database and Server keys of the
		/// connection string.
		/// </summary>
		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				var connectionStringBuilder = new OdbcConnectionStringBuilder((string)ConnectionString);
				var dataSourceParameters = new Dictionary<string, string>();
				// A missing key is left out of the dictionary rather than stored as an empty
				// value, so a string with only Server yields one entry.
				if (connectionStringBuilder.ContainsKey("Database"))
				{
					dataSourceParameters["Database"] = (string)connectionStringBuilder["Database"];
				}
				if (connectionStringBuilder.ContainsKey("Server"))
				{
					dataSourceParameters["Server"] = (string)connectionStringBuilder["Server"];
				}
				return new DataSourceInfo(dataSourceParameters);
			}
		}

		/// <summary>
		/// Always true, so every connection goes through the credentials step.
		/// </summary>
		protected override bool UsesCredentialsCore
			=> true;

		protected override IReadOnlyList<OdbcAdapterModel> Models()
		{
			// ToList runs the iterator once, and callers get a fixed list instead of a lazy
			// sequence.
			return EnumerateModels().ToList();
		}

		protected override void AddRuntimeParameters(OdbcConnectionStringBuilder builder, IDataAdapterExecutionContext executionContext)
		{
			// Assigning through the indexer overwrites any existing application value, so this
			// value always wins over one in the stored connection string.
			builder["application"] = "MelbeNo";
		}

		private static IEnumerable<OdbcAdapterModel> EnumerateModels()
		{
			// The only model, and it applies just when the driver version is at least 2.16.8; an
			// older driver, such as 2.16.7, matches no model. It uses LIMIT for row limits, reads
			// column metadata by query, transforms booleans and doubles each backslash in escaped
			// text.
			yield return new OdbcAdapterModel.Builder
			{
				ValidityCondition = ConnectionContext.VersionValue.Driver >= ConnectionContext.VersionValue.Const(2, 16, 8),
				ColumnStrategy = OdbcAdapterModel.ColumnMetadataStrategy.Query,
				TopLimitStyle = TopLimitStyle.Limit,
				BooleanStrategy = OdbcAdapterModel.BooleanValueStrategy.Transform,
				SupportsBoolInAggregateFunctions = true,
				SupportsExplicitCastFromBoolToInt = true,
				EscapeCharHandling = OdbcAdapterModel.EscapeCharStrategy.Custom,
				EscapeCharSequences = new[] { new EscapeSequence(@"\", @"\\") }
			}.Build();
		}
	}
}
