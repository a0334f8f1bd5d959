using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Represents a group by clause.
    /// May contain a group by select item: column, function or expression or group by elements.
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedGroupByClause : ParsedSqlAst
    {
        private readonly ImmutableList<ParsedSelectItem> groupByItems;

        /// <summary>
        /// Initializes a new instance of the ParsedGroupByClause class.
        /// </summary>
        /// <param name="groupByItems">The list of group by elements.</param>
        public ParsedGroupByClause(IEnumerable<ParsedSelectItem> groupByItems)
        {
            Robustness.ValidateArgumentNotNull("groupByItems", groupByItems);
            // Items are copied into an immutable list so later changes to the caller's sequence do
            // not affect the clause.
            this.groupByItems = new ImmutableList<ParsedSelectItem>(groupByItems);
        }

        /// <summary>
        /// Gets the list of group by columns.
        /// </summary>
        public ImmutableList<ParsedSelectItem> GroupByColumns { get { return groupByItems; } }

        /// <summary>
        /// Returns the height of the syntax tree sub-tree initiated by this statement.
        /// </summary>
        public override int Height { get { return 1 + MaxHeight(groupByItems); } }

        /// <summary>
        /// Determines whether the specified <see cref="ParsedGroupByClause"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ParsedGroupByClause"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="ParsedGroupByClause"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as ParsedGroupByClause;
            if (other == null) return false;
            // Item order is significant for equality, so "group by a,b" differs from "group by
            // b,a".
            if (other.groupByItems.Count != this.groupByItems.Count) return false;
            for (int i = 0; i < this.groupByItems.Count; ++i)
            {
                if (!other.groupByItems[i].Equals(this.groupByItems[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // An empty clause hashes to 23; each item is folded in by position, matching the
            // order-sensitive Equals.
            int hash = 23;
            for (int i = 0; i < groupByItems.Count; ++i)
            {
                hash = (hash * 37) + groupByItems[i].GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Prints this instance to the specified context.
        /// </summary>
        /// <param name="context">The context to print this instance to.</param>
        /// <param name="resultStringBuilder">ResultStringBuilder to append to.</param>
        public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            resultStringBuilder.Append("group by");
            resultStringBuilder.Append(' ');
            bool first = true;
            foreach (ParsedSelectItem argument in groupByItems)
            {
                if (first) { first = false; }
                else
                {
                    // Items are separated by a bare comma with no space; any spacing comes from
                    // the items' own layout.
                    resultStringBuilder.Append(',');
                }
                argument.PrettyPrint(context, resultStringBuilder);
            }
        }

        /// <summary>
        /// Calls the visitor's visit method corresponding to this item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Calls the visitor's visit method corresponding to this item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <typeparam name="T"></typeparam>
        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
