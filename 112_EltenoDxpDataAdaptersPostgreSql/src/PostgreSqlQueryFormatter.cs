/*
 * Formats PostgreSQL queries on top of the base formatter, using the LetterE string literal escape
 * style. MICROSECOND and MILLISECOND calls are rewritten as date-time calls with plural part
 * names. Prepared statements are turned off when a WHERE clause references an XML column.
 */
using System.Diagnostics.Contracts;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
	internal class PostgreSqlQueryFormatter : PostgreSqlBaseQueryFormatter
	{
		public PostgreSqlQueryFormatter(DataSchema schema, SqlParameterCollection parameters) :
			base(schema, parameters, SqlQueryFormatter.StringLiteralEscapeCharacterType.LetterE)
		{
			Contract.Requires(schema != null);
			Contract.Requires(parameters != null);
		}

		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			// Names are upper-cased, so "millisecond" also matches the MILLISECONDS mapping.
			switch (sqlFunctionCall.Name.ToUpperInvariant())
			{
			case "MICROSECOND":
				AppendDateTimeCall(sqlFunctionCall, "MICROSECONDS");
				break;
			case "MILLISECOND":
				AppendDateTimeCall(sqlFunctionCall, "MILLISECONDS");
				break;
			default:
				base.Visit(sqlFunctionCall);
				break;
			}
		}

		protected override bool SupportsPreparedStatements(SqlQuery query)
		{
			// A fresh walker is used for each query because it holds per-query state. Supported
			// starts true and can only become false.
			var visitor = new SupportsPreparedStatementsVisitor();
			query.Accept(visitor);
			return visitor.Supported;
		}

		private sealed class SupportsPreparedStatementsVisitor : SqlQueryWalker
		{
			public SupportsPreparedStatementsVisitor()
			{
				Supported = true;
			}

			public bool Supported { get; private set; }

			public override void Visit(SqlWhereClause whereClause)
			{
				// This is a depth counter rather than a flag, so nested WHERE clauses restore the
				// correct depth on exit.
				_inWhereClause += 1;
				base.Visit(whereClause);
				_inWhereClause -= 1;
			}

			public override void Visit(SqlColumnName columnName)
			{
				// Columns outside any WHERE clause, such as projections, never affect support.
				if (_inWhereClause == 0)
				{
					return;
				}

				string dataType;
				if (columnName.Metadata != null &&
				    columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out dataType) &&
				    "XML".Equals(dataType, System.StringComparison.OrdinalIgnoreCase))
				{
					Supported = false;
				}
			}

			private int _inWhereClause;
		}
	}
}
