/*
 * Checks the SQL the BigQuery adapter builds from a parsed query, by running
 * BigQueryTransformer.Transform and then BigQueryFormatter.FormatQuery against the same schema.
 * Schema builds a one-table schema. On request it adds four table attributes: the partition
 * column, its type, and the two parameter names that bound it. One test covers identifier quoting,
 * string literals and the row limit. The other shows that the bounds are applied only when the
 * schema carries those attributes.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.BigQuery.Tests
{
	public class BigQueryQueryTests
	{
		/// <summary>
		/// The partition attributes name the parameters, so their values must match the dictionary
		/// keys used in the second test.
		/// </summary>
		private static DataSchema Schema(bool partitioned = false)
		{
			var schema = new MutableDataSchema();
			var table = schema.AddTable("orders", "orders");
			table.AddColumn("city", DataValueType.String);
			table.AddColumn("amount", DataValueType.Long);
			table.AddColumn("created", DataValueType.Date);
			if (partitioned)
			{
				table.Attributes.Add(BigQueryAdapterConnection.PartitionParameterFrom, "created (from)");
				table.Attributes.Add(BigQueryAdapterConnection.PartitionParameterTo, "created (to)");
				table.Attributes.Add(BigQueryAdapterConnection.PartitionColumn, "created");
				table.Attributes.Add(BigQueryAdapterConnection.PartitionColumnType, "DATE");
			}
			return schema.AsImmutable();
		}

		/// <summary>The SQL the adapter sends for a query job, as its SQL executor builds it.</summary>
		private static string Sql(SqlQuery query, DataSchema schema)
		{
			return BigQueryFormatter.FormatQuery(BigQueryTransformer.Transform(query, schema), schema);
		}

		[Fact]
		public void QueryBecomesBigQuerySqlWithBackticksInlineValuesAndLimit()
		{
			var schema = Schema();
			// The doubled quote in 'it''s' is the parser's escape for one apostrophe. TOP is the
			// parser's row limit, which the formatter has to turn into LIMIT.
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) o.city, o.amount FROM orders AS o WHERE o.city = 'it''s'", new BigQueryCapabilities(), schema);

			string sql = Sql(query, schema);

			Assert.Contains("`o`.`city`", sql);
			Assert.Contains("FROM `orders`", sql);
			// Replacing '' with \' first lets this one assertion accept either escape form in the
			// output.
			Assert.Contains("= 'it\\'s'", sql.Replace("''", "\\'"));
			Assert.DoesNotContain("TOP", sql);
			// TrimEnd lets trailing whitespace or a newline follow the limit.
			Assert.EndsWith("LIMIT 5", sql.TrimEnd());
		}

		[Fact]
		public void PartitionBoundsGivenAsParametersFilterThePartitionColumn()
		{
			SqlQuery parsed = SqlQueryParserProxy.ParseQuery("SELECT o.city FROM orders AS o", new BigQueryCapabilities(), Schema());
			// The keys match the partition attributes' parameter names exactly, spaces and
			// parentheses included.
			var parameters = SqlQueryFactory.CreateParameterCollection(new Dictionary<string, SqlParameterValue>
			{
				["created (from)"] = SqlQueryFactory.CreateParameterValue(DataValueType.DateTime, new DateTime(2020, 1, 1)),
				["created (to)"] = SqlQueryFactory.CreateParameterValue(DataValueType.DateTime, new DateTime(2020, 1, 31)),
			});
			SqlQuery query = SqlQueryFactory.CreateQuery(parsed, parameters);

			// The same query is formatted against two schemas, so the partition attributes are the
			// only difference.
			string partitioned = Sql(query, Schema(partitioned: true));
			string plain = Sql(query, Schema());

			// The DateTime parameter values come out as date-only literals, matching the DATE
			// column type.
			Assert.Contains("`o`.`created` >= '2020-01-01'", partitioned);
			Assert.Contains("`o`.`created` <= '2020-01-31'", partitioned);
			// Without the attributes the parameters have no effect and no WHERE clause is added.
			Assert.DoesNotContain("WHERE", plain);
		}
	}
}
