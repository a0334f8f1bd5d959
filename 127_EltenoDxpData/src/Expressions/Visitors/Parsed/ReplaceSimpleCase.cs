/*
 * Turns each simple CASE into the equivalent searched CASE, comparing the case operand with = to
 * every WHEN value.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces simple case with searched case.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ReplaceSimpleCase : ParsedCreator
    {
        /// <inheritdoc />
        protected override bool VisitPostAggreagationExpression => true;

        /// <inheritdoc />
        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceSimpleCase();
        }

        protected override ParsedSqlAst Replace(ParsedSimpleCase old)
        {
            ImmutableListBuilder<ParsedWhenClause> newWhenClauses = new ImmutableListBuilder<ParsedWhenClause>(Array.Empty<ParsedWhenClause>());
            foreach (ParsedWhenClause clause in old.WhenClauses)
            {
                // CASE x WHEN 1 THEN 'a' becomes CASE WHEN x = 1 THEN 'a'; the same operand node
                // is used in every comparison, and the WHEN clauses keep their original order.
                ParsedWhenClause searchedWhenClause = new ParsedWhenClause(
                    new ParsedSearchComparisonOperator("=", old.Expression, clause.IfExpression),
                    clause.ResultExpression);
                newWhenClauses.Add(searchedWhenClause);
            }
            // The ELSE clause, alias and layout information are kept.
            return new ParsedSearchedCase(newWhenClauses.Build(), old.ElseClause, false, old.Alias, old.LayoutInformation, old.ElseLayout, old.EndLayout);
        }
    }
}
