using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
	internal class PostgreSqlTransformer : PostgreSqlBaseQueryTransformation
	{
		/// <summary>
		/// This function wraps potentially problematic columns on projections so that they are appropriately
		/// cast before being returned as a part of the projection.
		/// </summary>
		public override void Visit(SqlColumnName columnName)
		{
			Contract.Assume(columnName != null);

			// Columns with no external type, or a type not listed below, pass to the base visitor
			// unchanged.
			if (columnName.Metadata != null && columnName.Metadata.Attributes.ContainsKey("ExternalDataType"))
			{
				// Each case pushes a replacement expression and returns, skipping base.Visit so
				// the column is not pushed a second time.
				switch (columnName.Metadata.Attributes["ExternalDataType"].ToUpperInvariant())
				{
					// BIT is read back as an integer, so a bit column yields 0 or 1 rather than a
					// bit string.
					case "BIT":
						Stack.Push(SqlQueryFactory.CreateCast(columnName, "INTEGER", DataValueType.Int));
						return;
					case "MONEY":
						Stack.Push(SqlQueryFactory.CreateCast(columnName, "DECIMAL", DataValueType.Decimal));
						return;
					// Interval values are returned as text because they have no direct numeric
					// mapping here.
					case "INTERVAL":
					case "INTERVAL YEAR TO MONTH":
						Stack.Push(SqlQueryFactory.CreateCast(columnName, "VARCHAR", DataValueType.String));
						return;
					// These types are cast to TEXT and returned as strings.
					case "XML":
					case "CIDR":
					case "INET":
					case "MACADDR":
						Stack.Push(SqlQueryFactory.CreateCast(columnName, "TEXT", DataValueType.String));
						return;
					case "GEOMETRY": // requires PostGIS extension
						Stack.Push(SqlQueryFactory.CreateFunctionCall(
						                                              "ST_AsBinary",
						                                              new SqlExpression[] { columnName },
						                                              DataValueType.Binary
						                                             ));
						return;
				}
			}
			base.Visit(columnName);
		}

		/// <summary>
		/// PostgreSQL function signatures does not allow the precision argument to be of type integer.
		/// Signature are as follows:
		/// TRUNC(numeric, integer)
		/// TRUNC (double precision, integer)
		///
		/// And
		///
		/// ROUND(numeric, integer)
		/// ROUND(double precision ~ no integer support)
		/// </summary>
		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			// Matching is case-insensitive; the rewrite happens only when the argument count fits,
			// other counts pass through untouched.
			Contract.Assume(sqlFunctionCall != null);
			switch (sqlFunctionCall.Name.ToUpperInvariant())
			{
				case "TRUNC":
				case "ROUND":
					// Only the value argument is cast; the precision stays integer to match the
					// (numeric, integer) signature, e.g. ROUND(x, 2) becomes ROUND(CAST(x AS
					// numeric), 2).
					if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2)
						sqlFunctionCall =
							SqlQueryFactory.CreateFunctionCall(
							                                   sqlFunctionCall.Name,
							                                   new List<SqlExpression>
							                                   {
							                                   	SqlQueryFactory.CreateCast(
							                                   	                           sqlFunctionCall.Parameters[0],
							                                   	                           "numeric", DataValueType.Decimal),
							                                   	sqlFunctionCall.Parameters[1]
							                                   },
							                                   sqlFunctionCall.ExpectedType
							                                  );

					break;

				// ln(x)
				// log(b, x)
				// log(b numeric, x numeric)
				// log(b double precision, x double precision)
				//  no support for double precision with int as arg1 and arg2, so double-cast both args
				case "LOG":
					// Both arguments are cast so that integer inputs resolve to log(numeric,
					// numeric); one-argument LOG is left as is.
					if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2)
						sqlFunctionCall =
							SqlQueryFactory.CreateFunctionCall(
							                                   sqlFunctionCall.Name,
							                                   new List<SqlExpression>
							                                   {
							                                   	SqlQueryFactory.CreateCast(
							                                   	                           sqlFunctionCall.Parameters[0],
							                                   	                           "numeric", DataValueType.Decimal),
							                                   	SqlQueryFactory.CreateCast(
							                                   	                           sqlFunctionCall.Parameters[1],
							                                   	                           "numeric", DataValueType.Decimal)
							                                   },
							                                   sqlFunctionCall.ExpectedType
							                                  );

					break;

				// width_bucket(op numinc, b1 numinc, b2 numinc, count integer)
				// width_bucket(op numinc, thresholds dp[])
				// bucket boundaries are b1 and b2
				// count is number of buckets
				// ignore last variant (variable number of boundaries)
				case "WIDTH_BUCKET":
					// The operand and both bounds become numeric while the bucket count stays
					// integer; the array form has two arguments and is not rewritten.
					if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 4)
						sqlFunctionCall =
							SqlQueryFactory.CreateFunctionCall(
							                                   sqlFunctionCall.Name,
							                                   new List<SqlExpression>
							                                   {
							                                   	SqlQueryFactory.CreateCast(
							                                   	                           sqlFunctionCall.Parameters[0],
							                                   	                           "numeric", DataValueType.Decimal),
							                                   	SqlQueryFactory.CreateCast(
							                                   	                           sqlFunctionCall.Parameters[1],
							                                   	                           "numeric", DataValueType.Decimal),
							                                   	SqlQueryFactory.CreateCast(
							                                   	                           sqlFunctionCall.Parameters[2],
							                                   	                           "numeric", DataValueType.Decimal),
							                                   	sqlFunctionCall.Parameters[3]
							                                   },
							                                   sqlFunctionCall.ExpectedType
							                                  );

					break;
			}
			// The rewritten call, or the original one when no case applied, still goes through the
			// base visitor for its own handling.
			base.Visit(sqlFunctionCall);
		}

		internal static SqlQuery Transform(SqlQuery query)
		{
			Contract.Requires(query != null);
			return Transform(query, new PostgreSqlTransformer());
		}
	}
}
