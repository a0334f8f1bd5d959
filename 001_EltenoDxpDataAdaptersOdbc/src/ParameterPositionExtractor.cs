/*
 * Collects the named parameters of the custom-query tables that a query refers to, by walking the
 * query and appending each such table's parameters in the order its references are visited.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class ParameterPositionExtractor
	{
		public static IReadOnlyList<DataTableNamedParameter> ExtractParameters(SqlQuery query, DataSchema schema)
		{
			Walker walker = new Walker(schema);
			query.Accept(walker);
			return walker.Result();
		}

		private class Walker : SqlQueryWalker
		{
			private readonly DataSchema schema;
			private readonly List<DataTableNamedParameter> parameters = new List<DataTableNamedParameter>();

			public Walker(DataSchema schema)
			{
				this.schema = schema;
			}

			public IReadOnlyList<DataTableNamedParameter> Result()
			{
				return parameters;
			}

			/// <summary>
			/// A table referenced twice contributes its parameters twice; tables that are not
			/// custom queries add nothing.
			/// </summary>
			public override void Visit(SqlTableNameReference tableNameReference)
			{
				var tableSchema = schema.Tables[tableNameReference.TableName.Name];
				if (tableSchema.IsCustomQuery)
				{
					parameters.AddRange(tableSchema.NamedParameters);
				}
			}
		}
	}
}
