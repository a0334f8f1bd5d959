/*
 * Serves as the base for table sources in the parsed tree, holding their alias and a height that
 * each subclass computes and passes in. It offers helpers that combine this source with another
 * into join or UNION ALL nodes. Printing is fixed as subclass-specific text followed by the alias
 * when one is set.
 */
using System;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    abstract class ParsedTableDefinition : ParsedSqlAst
    {
        private readonly ParsedAlias alias;
        private readonly int height;

        /// <summary>
        /// Returns a table definition carrying the new alias. ParsedSubQuery implements it by
        /// building a new node.
        /// </summary>
        public abstract ParsedTableDefinition As(String alias);

        protected ParsedTableDefinition(ParsedAlias alias, int height)
        {
            this.alias = alias;
            this.height = height;
        }

        public override int Height
        {
            get
            {
                return height;
            }
        }

        public ParsedAlias Alias
        {
            get
            {
                return alias;
            }
        }

        public ParsedJoinDefinition LeftSingleMatchJoin(string otherTableName, ParsedSelectItem condition)
        {
            // Wraps a plain table name in a ParsedViewObject and joins to it with the left
            // single-match join type.
            return this.LeftSingleMatchJoin(new ParsedViewObject(otherTableName), condition);
        }

        public ParsedJoinDefinition LeftSingleMatchJoin(ParsedTableDefinition otherTable, ParsedSelectItem condition)
        {
            return this.Join(otherTable, InternalJoinType.LeftSingleMatchJoin, condition);
        }

        public ParsedUnionDefinition UnionAll(ParsedTableDefinition otherTable, ImmutableList<ParsedSelectItem> leftMatches, ImmutableList<ParsedSelectItem> rightMatches, ImmutableList<ParsedAlias> aliases)
        {
            return new ParsedUnionDefinition(this, otherTable, InternalUnionType.UnionAll, leftMatches, rightMatches, aliases);
        }

        public ParsedJoinDefinition Join(ParsedTableDefinition tableDefinition, InternalJoinType joinType, ParsedSelectItem condition)
        {
            return new ParsedJoinDefinition(this, tableDefinition, joinType, condition);
        }

        protected abstract void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder);

        /// <summary>
        /// Sealed, so every table definition prints its alias the same way: after PrettyPrintCore,
        /// and only when Alias is non-null.
        /// </summary>
        public sealed override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            PrettyPrintCore(context, resultStringBuilder);
            if (this.Alias != null)
            {
                this.Alias.PrettyPrint(context, resultStringBuilder);
            }
        }
    }
}
