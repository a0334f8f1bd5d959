/*
 * Greenplum connection that reuses the PostgreSQL base connection and swaps in the Greenplum type
 * identifier, query transformer and query formatter.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	internal class GreenplumAdapterConnection : PostgreSqlBaseAdapterConnection
	{
		public GreenplumAdapterConnection(GreenplumAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(adapter, executionContext, credentials) {}

		protected override DataAdapterTypeIdentifier TypeIdentifier
		{
			get { return GreenplumAdapterFactory.TypeIdSingleton; }
		}

		protected override PostgreSqlBaseQueryFormatter GetDefaultQueryFormatter()
		{
			// The default formatter is built with no schema and no parameters.
			return new GreenplumQueryFormatter(null, null);
		}

		protected override SqlQuery TransformQuery(SqlQuery query)
		{
			return GreenplumQueryTransformer.Transform(query);
		}

		protected override string FormatQuery(SqlQuery query, AdapterDataSchema schema, out Dictionary<string, SqlConstantValue> parameters)
		{
			// A new formatter is created per query, bound to the schema and to that query's own
			// parameters; the base FormatQuery overload then produces the SQL text and fills the
			// parameters.
			GreenplumQueryFormatter formatter = new GreenplumQueryFormatter(schema.DataSchema, query.Parameters);
			return FormatQuery(query, formatter, out parameters);
		}
	}
}
