using System;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	/// <summary>
	/// Adds the partition filter of a time-partitioned table to a query: the values given for the
	/// table's "(from)" and "(to)" named parameters bound its partition column, so BigQuery scans
	/// only those partitions.
	/// </summary>
	internal static class PartitionTransformer
	{
		/// <summary>
		/// When the query reads a table that <see cref="BigQueryAdapterConnection"/> marked as
		/// partitioned, its WHERE clause gains "partition column &gt;= from" and "partition column
		/// &lt;= to" for each bound that has a value. Other queries are returned as they are.
		/// </summary>
		public static SqlQuery Transform(SqlQuery query, DataSchema schema)
		{
			if (!(query.FromClause?.TableReference is SqlTableNameReference tableReference)
				|| schema == null
				|| !schema.Tables.TryGet(tableReference.TableName.Name, out var table)
				|| !table.Attributes.TryGetValue(BigQueryAdapterConnection.PartitionColumn, out var partitionColumn))
			{
				return query;
			}

			table.Attributes.TryGetValue(BigQueryAdapterConnection.PartitionColumnType, out var partitionColumnType);
			var qualifier = string.IsNullOrEmpty(tableReference.Alias) ? tableReference.TableName.Name : tableReference.Alias;

			var condition = query.WhereClause?.Expression;
			if (TryCreateBound(query, table, BigQueryAdapterConnection.PartitionParameterFrom, partitionColumnType, out var from))
			{
				condition = And(condition, SqlQueryFactory.CreateGreaterThanOrEqualExpression(PartitionColumnName(qualifier, partitionColumn), from, DataValueType.Bool));
			}

			if (TryCreateBound(query, table, BigQueryAdapterConnection.PartitionParameterTo, partitionColumnType, out var to))
			{
				condition = And(condition, SqlQueryFactory.CreateLessThanOrEqualExpression(PartitionColumnName(qualifier, partitionColumn), to, DataValueType.Bool));
			}

			if (condition == query.WhereClause?.Expression)
			{
				return query;
			}

			return SqlQueryFactory.CreateQuery(query.SelectClause, query.FromClause, SqlQueryFactory.CreateWhereClause(condition), query.GroupByClause, query.HavingClause, query.OrderByClause, query.Parameters);
		}

		private static SqlExpression And(SqlExpression left, SqlExpression right)
		{
			return left == null ? right : SqlQueryFactory.CreateAndExpression(left, right, DataValueType.Bool);
		}

		/// <summary>
		/// The column as the formatter writes it: `table`.`column`, which also names the
		/// _PARTITIONTIME pseudo column that is in no schema.
		/// </summary>
		private static SqlExpression PartitionColumnName(string qualifier, string column)
		{
			return SqlQueryFactory.CreateFunctionCall(BigQueryAdapterConnection.PartitionColumnName, new SqlExpression[] { SqlQueryFactory.CreateValue(qualifier), SqlQueryFactory.CreateValue(column) });
		}

		/// <summary>
		/// The bound given for the named parameter whose name the table keeps under
		/// <paramref name="parameterAttribute"/>, as a DATE value for a DATE column and a date
		/// and time value otherwise; false when the query has no value for it.
		/// </summary>
		private static bool TryCreateBound(SqlQuery query, DataTableSchema table, string parameterAttribute, string partitionColumnType, out SqlExpression bound)
		{
			bound = null;
			if (!table.Attributes.TryGetValue(parameterAttribute, out var parameterName)
				|| query.Parameters == null
				|| !query.Parameters.TryGetValue(parameterName, out var parameterValue))
			{
				return false;
			}

			var value = parameterValue.Values?.FirstOrDefault(v => v != null);
			if (!(value is DateTime dateTime))
			{
				return false;
			}

			bound = string.Equals(partitionColumnType, "DATE", StringComparison.OrdinalIgnoreCase)
				? SqlQueryFactory.CreateDateValue(dateTime.Date)
				: (SqlExpression)SqlQueryFactory.CreateDateTimeValue(dateTime);
			return true;
		}
	}
}
