/*
 * Replaces each searched CASE with a call to If. The If arguments alternate condition and result
 * for every WHEN, end with the ELSE value, and keep the CASE's alias.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	// rewrites searched case expressions to if expressions as the produced semantics are the same
	[DoNotUseOutsideAssembly]
	internal sealed class RewriteSearchedCase : ParsedCreator {

		protected override bool VisitPostAggreagationExpression {
			get { return true; }
		}

		public override ParsedCreator GetNewCreator() {
			return new RewriteSearchedCase();
		}

		protected override ParsedSqlAst Replace(ParsedSearchedCase old) {
			ImmutableListBuilder<ParsedSelectItem> newArguments = new ImmutableListBuilder<ParsedSelectItem>(new ParsedSelectItem[0]);

			foreach (ParsedWhenClause whenClause in old.WhenClauses) {
				newArguments.Add(whenClause.IfExpression);
				newArguments.Add(whenClause.ResultExpression);
			}

			// Without an ELSE, a null constant fills the last argument, so CASE WHEN a THEN b END
			// becomes If(a, b, null).
			newArguments.Add(old.ElseClause ?? new ParsedNullConstant(null, null));

			return ParsedSelectItem.FunctionCall("If", newArguments.Build(), old.Alias, null);
		}
	}
}
