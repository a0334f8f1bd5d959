/*
 * Pairs a SQL query with an optional between-expression used as its WHEN clause.
 */
using System.Text;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Wrapper around a SQL query and its associated recurring whenClause.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LdmSqlQuery
	{
		public LdmSqlQuery(SqlQuery query, SqlBetweenExpression whenClause)
		{
			Query = query;
			WhenClause = whenClause;
		}

		public SqlQuery Query { get; private set; }

		public SqlBetweenExpression WhenClause { get; private set; }

		public override string ToString()
		{
			var sb = new StringBuilder();
			var formatter = new SqlQueryFormatter();

			sb.AppendLine(formatter.DoFormat(Query));
			sb.AppendLine().AppendLine("WHEN clause:");
			// ToString prints the formatted query, a WHEN clause header, then the clause, or
			// (none) when it is null.
			if (this.WhenClause != null)
			{
				sb.Append("WHEN ").AppendLine(formatter.DoFormat(WhenClause));
			}
			else
			{
				sb.AppendLine("(none)");
			}

			return sb.ToString();
		}
	}
}
