/*
 * Appends extra items to a SELECT clause, skipping any item whose implicit alias is already taken.
 * Existing items keep their place and the extra ones follow in list order. The clause's Cached,
 * NotAggregated, Distinct and Top settings are kept.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    [DoNotUseOutsideAssembly]
    internal sealed class AddSelectItemsVisitor : ParsedCreator
    {
        private readonly IList<ParsedSelectItem> columns;

        public AddSelectItemsVisitor(IList<ParsedSelectItem> columns)
        {
            this.columns = columns;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new AddSelectItemsVisitor(columns);
        }

        protected override ParsedSqlAst Replace(ParsedSelectClause old)
        {
            var builder = new ImmutableListBuilder<ParsedSelectItem>();
            var existingColumns = new HashSet<string>();
            foreach (ParsedSelectItem selectItem in old.Columns)
            {
                builder.Add(selectItem);
                existingColumns.Add(selectItem.ImplicitAlias);
            }

            foreach (ParsedSelectItem selectItem in columns)
            {
                // Add returns false for an alias already seen, which also drops repeats within the
                // extra list. Example: existing [A, B] plus [B, C, C] gives [A, B, C].
                if (existingColumns.Add(selectItem.ImplicitAlias))
                {
                    builder.Add(selectItem);
                }
            }
            return new ParsedSelectClause(builder.Build(), old.Cached, old.NotAggregated, old.Distinct, old.TopClause);
        }
    }
}
