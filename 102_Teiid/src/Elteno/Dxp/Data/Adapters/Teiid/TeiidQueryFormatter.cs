using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Teiid
{
	internal class TeiidQueryFormatter : PostgreSqlBaseQueryFormatter
	{
		/// <summary>
		/// String literals are written with no escape character.
		/// </summary>
		public TeiidQueryFormatter(DataSchema schema, SqlParameterCollection parameters) :
			base(schema, parameters, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote)
		{
		}

		// Teiid does not have a proper Boolean type (it needs to be cast from string to
		// numeric, which does not work), so it does not support case expressions
		// with Boolean output types, or predicates (comparisons) between Booleans.
		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			// Parameters inside a case expression are written inline rather than as
			// prepared-statement parameters. The previous mode is restored afterwards so the
			// expressions that follow go back to the outer mode.
			SqlQueryFormatter.PreparedStatementMode previousMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
			base.Visit(sqlSearchedCaseExpression);
			SetPreparedStatementMode(previousMode);
		}

		// Subject to the same limitations as above, since it's converted into a searched
		// case expression.
		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			SqlQueryFormatter.PreparedStatementMode previousMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
			base.Visit(sqlSimpleCaseExpression);
			SetPreparedStatementMode(previousMode);
		}

		public override void Visit(SqlDoubleType type)
		{
			// Double values are cast using the name DOUBLE.
			this.Append("DOUBLE");
		}
	}
}
