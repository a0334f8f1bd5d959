using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Odbc;
using ConnectionContext = Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	internal class DrillDataAdapter : OdbcDatabaseAdapter
	{
		internal DrillDataAdapter(SanitizedConnectionString connectionString, ConnectionStringCredentialsArguments connectionStringCredentials, DbmsInfo dbmsInfo, DataAdapterTypeIdentifier id) 
			: base(connectionString, connectionStringCredentials, dbmsInfo, id, DrillAdapterCapabilities.Create(dbmsInfo))
		{
		}

		/// <summary>
		/// The first model whose ValidityCondition holds for the connection applies, one for the
		/// Drill driver and one for the Dremio driver.
		/// </summary>
		private static IEnumerable<OdbcAdapterModel> EnumerateModels()
		{
			yield return (new OdbcAdapterModel.Builder
			{
				// The Server does not report any proper build version when connected via the MapR driver so will not differentiate older/newer versions
				// The connected product does not seem to match any product repo
				ValidityCondition = ConnectionContext.StringValue.Driver == "MapR Drill ODBC Driver" & ConnectionContext.VersionValue.Driver >= ConnectionContext.VersionValue.Const(1, 3, 16,1049),

				// The meta data device is not able to expose the information it has
				ColumnStrategy = OdbcAdapterModel.ColumnMetadataStrategy.Query,
				
				// The product does not support the limit clause, even though the metadata source report K_LIMIT is support in it's capabilities.
				TopLimitStyle = TopLimitStyle.None,

				// Queries must return bools as tinyint 0|1
				BooleanStrategy = OdbcAdapterModel.BooleanValueStrategy.Transform,

				CastFormattingStrategy = OdbcAdapterModel.CastExpressionFormattingStrategy.Sql92,
				FunctionCallFormatters = new FunctionCallFormatters
				{
					TimeDateFunctionCallFormatter = new FunctionCallFormatter.Sql92FunctionCallFormatter(),
				},
				
				// The dbms does not support sum(bool), avg(bool) 
				SupportsBoolInAggregateFunctions = false,
				
				// Does not permit cast from bool to int (i.e cast(value bool as int32))
				SupportsExplicitCastFromBoolToInt = false
			}).Build();

			// The Dremio ODBC driver does not maintain the top limit style so still use backwards compatibility
			var builder = new OdbcAdapterModel.Builder
			{
				ValidityCondition = ConnectionContext.StringValue.Driver == "Dremio Connector" & ConnectionContext.VersionValue.Driver >= ConnectionContext.VersionValue.Const(1, 3),
				TopLimitStyle = TopLimitStyle.None,
				CastFormattingStrategy = OdbcAdapterModel.CastExpressionFormattingStrategy.Sql92,
				FunctionCallFormatters = new FunctionCallFormatters
				{
					TimeDateFunctionCallFormatter = new FunctionCallFormatter.Sql92FunctionCallFormatter(),
				},
				SupportsBoolInAggregateFunctions = false,
				SupportsExplicitCastFromBoolToInt = false,
				EscapeCharHandling = OdbcAdapterModel.EscapeCharStrategy.Custom,
				EscapeCharSequences = new[]{new EscapeSequence("\\", "\\\\")}
			};
       
			// Backslash is escaped by doubling it, and the query declares it through an ESCAPE
			// clause.
			yield return builder.Build();
		}

		protected override IReadOnlyList<OdbcAdapterModel> Models()
		{
			return EnumerateModels().ToList();
		}

		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				var sourceSettings = new System.Data.Odbc.OdbcConnectionStringBuilder((string) this.ConnectionString);

				// With ZooKeeper connections the server is the quorum list, otherwise it is the
				// host.
				var serverKey = string.Equals("ZooKeeper", (string) sourceSettings["ConnectionType"], StringComparison.OrdinalIgnoreCase)
					? "ZkQuorum"
					: "Host";

				return new DataSourceInfo(new Dictionary<string, string>
				{
					["Database"] = (string) sourceSettings["Catalog"],
					["Server"] = (string) sourceSettings[serverKey],
				});
			}
		}
		
		/// <summary>
		/// Credentials count as used unless the string says NO AUTHENTICATION and no credential
		/// arguments are set.
		/// </summary>
		protected override bool UsesCredentialsCore
		{
			get
			{
				var connectionStringBuilder = new System.Data.Odbc.OdbcConnectionStringBuilder((string)ConnectionString);

				// No authentication adapters does not use any credentials
				return !"NO AUTHENTICATION".Equals(connectionStringBuilder["AuthenticationType"] as string, StringComparison.OrdinalIgnoreCase) ||
				       ConnectionStringCredentials != 0;
			}
		}
	}
}
