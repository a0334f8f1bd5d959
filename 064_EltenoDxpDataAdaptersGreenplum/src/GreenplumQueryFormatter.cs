/*
 * Writes SQL function calls as Greenplum SQL text. It rewrites three functions into Date_part and
 * Date_trunc arithmetic and passes every other call to the PostgreSQL-base formatter. The helpers
 * build the inner calls from the call's first parameter, and Accept then formats them through this
 * same visitor.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	internal class GreenplumQueryFormatter : PostgreSqlBaseQueryFormatter
	{
		public GreenplumQueryFormatter(DataSchema schema, SqlParameterCollection parameters)
			: base(schema, parameters, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote)
		{
		}

		/// <summary>
		/// Visits the specified SQL function call.
		/// </summary>
		/// <param name="sqlFunctionCall">The SQL function call.</param>
		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			// Names are upper-cased with the invariant culture, so matching ignores case.
			switch (sqlFunctionCall.Name.ToUpperInvariant())
			{

				// Emits Ceiling((Date_part('dow', Date_trunc('MONTH', x)) + Date_part('day', x)) /
				// 7). For a month whose first day has dow 3, day 10 gives 13 / 7, about 1.86, so
				// week 2.
				case "WEEKOFMONTH":
					Append("Ceiling");
					AppendLeftParenthesis();
					AppendLeftParenthesis();
					Append("Date_part");
					AppendLeftParenthesis();
					Append("'dow'");
					Append(",");
					CreateDateTruncCall(sqlFunctionCall, @"MONTH").Accept(this);
					AppendRightParenthesis();
					Append(" + ");
					CreateDatePartCall(sqlFunctionCall, @"day").Accept(this);
					AppendRightParenthesis();
					Append(" / 7");
					AppendRightParenthesis();
					break;
				// For 12.345678 seconds, Date_part 'milliseconds' gives 12345.678. Floor and the
				// cast turn this into 12345, and % 1000 leaves 345.
				case "MILLISECOND":
					AppendLeftParenthesis();
					SqlQueryFactory.CreateCast(SqlQueryFactory.CreateFunctionCall("Floor", new List<SqlExpression> { CreateDatePartCall(sqlFunctionCall, "milliseconds") }, sqlFunctionCall.ExpectedType), "integer").Accept(this);
					Append(" % 1000");
					AppendRightParenthesis();
					break;
				// The same time gives 12345678 microseconds, and % 1000 leaves 678, the part below
				// one millisecond.
				case "MICROSECOND":
					AppendLeftParenthesis();
					SqlQueryFactory.CreateCast(CreateDatePartCall(sqlFunctionCall, "microseconds"), "integer").Accept(this);
					Append(" % 1000");
					AppendRightParenthesis();
					break;
				default:
					base.Visit(sqlFunctionCall);
					break;
			}
		}

		/// <summary>
		/// Reads Parameters[0], so the call must carry at least one argument. The format string is
		/// placed before it as a String literal.
		/// </summary>
		private static SqlFunctionCall CreateDatePartCall(SqlFunctionCall sqlFunctionCall, string format)
		{
			var parameters = new List<SqlExpression>
			{
				SqlQueryFactory.CreateValue(format, DataValueType.String),
				sqlFunctionCall.Parameters[0]
			};

			return SqlQueryFactory.CreateFunctionCall("Date_part", parameters, sqlFunctionCall.ExpectedType);
		}
		
		private static SqlFunctionCall CreateDateTruncCall(SqlFunctionCall sqlFunctionCall, string format)
		{
			var parameters = new List<SqlExpression>
			{
				SqlQueryFactory.CreateValue(format, DataValueType.String),
				sqlFunctionCall.Parameters[0]
			};

			return SqlQueryFactory.CreateFunctionCall("Date_trunc", parameters, sqlFunctionCall.ExpectedType);
		}
	}
}
