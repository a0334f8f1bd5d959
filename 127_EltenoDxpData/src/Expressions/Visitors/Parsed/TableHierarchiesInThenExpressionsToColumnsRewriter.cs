/*
 * Turns table hierarchy references inside the expressions after THEN of a post-aggregating
 * expression into column references. Axis hierarchies, and hierarchies anywhere else, are left as
 * they are. Visit sets insideThenExpression only while those trailing expressions are visited, and
 * GetNewCreator passes the flag on to nested creators.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	[DoNotUseOutsideAssembly]
	internal sealed class TableHierarchiesInThenExpressionsToColumnsRewriter : ParsedCreator {
		bool insideThenExpression;

		public TableHierarchiesInThenExpressionsToColumnsRewriter() : this(false) {
		}

		TableHierarchiesInThenExpressionsToColumnsRewriter(bool insideThenExpression) {
			this.insideThenExpression = insideThenExpression;
		}

		protected override bool VisitPostAggreagationExpression {
			get { return true; }
		}

		public override ParsedCreator GetNewCreator() {
			return new TableHierarchiesInThenExpressionsToColumnsRewriter(insideThenExpression);
		}

		public override void Visit(ParsedPostAggregatingExpression postAggregatingExpression) {

			// The main expression is visited before the flag is set, so hierarchies in it stay
			// untouched.
			ParsedSelectItem expression = VisitChild(postAggregatingExpression.Expression);

			ImmutableList<ParsedSelectItem> postAggregationExpressions = postAggregatingExpression.PostAggregationExpressions;

			// VisitPostAggreagationExpression always returns true in this class, so this block
			// always runs.
			if (VisitPostAggreagationExpression) {
				insideThenExpression = true;

				ImmutableListBuilder<ParsedSelectItem> postItems = new ImmutableListBuilder<ParsedSelectItem>(new ParsedSelectItem[0]);
				foreach (ParsedSelectItem expr in postAggregatingExpression.PostAggregationExpressions) {
					postItems.Add(VisitChild(expr));
				}
				postAggregationExpressions = postItems.Build();
				insideThenExpression = false;
			}

			ParsedAlias alias = VisitChild(postAggregatingExpression.Alias);

			if (ChildCreated) {
				postAggregatingExpression = new ParsedPostAggregatingExpression(
					expression,
					postAggregatingExpression.ThenTokens,
					postAggregationExpressions,
					alias);
			}

			Result = Replace(postAggregatingExpression);
		}

		protected override ParsedSqlAst Replace(ParsedHierarchyObject old) {
			if (insideThenExpression) {
				if (old.IsAxisHierarchy) {
					return old;
				}

				// For namespace N and hierarchy name H, the result is the single unqualified
				// column name N.H, keeping the hierarchy's alias and layout.
				return new ParsedColumnObject(new QualifiedName(old.Namespace + "." + old.Name.Name), old.Alias, old.LayoutInformation, null, null);
			}

			return old;
		}
	}
}
