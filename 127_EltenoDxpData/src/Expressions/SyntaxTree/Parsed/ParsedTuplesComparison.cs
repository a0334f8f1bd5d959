/*
 * Represents a row-value membership test such as {a, b} in ({1, 2}, {3, 4}), optionally negated.
 * The left side is one tuple of expressions and the right side is a list of tuples. Equality and
 * hashing cover negation, the left tuple and every right tuple but not the alias, and the node
 * prints itself back in the same brace syntax. Its height is one more than the tallest item on
 * either side.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Elteno.Dxp.Data.Expressions.Parser;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    sealed class ParsedTuplesComparison : ParsedSelectItem
    {
        private readonly ImmutableList<ParsedSelectItem> lhs;
        /// <summary>
        /// Each inner list is one candidate tuple, aligned position by position with lhs.
        /// </summary>
        private readonly ImmutableList<ImmutableList<ParsedSelectItem>> rhs;
        private readonly bool isNot;

        public ParsedTuplesComparison(
            ImmutableList<ParsedSelectItem> lhs,
            ImmutableList<ImmutableList<ParsedSelectItem>> rhs,
            bool isNot,
            ParsedAlias alias,
            ASTLayoutInformation layout)
            : base(alias, layout, CalcHeight(lhs, rhs))
        {
            this.lhs = lhs;
            this.rhs = rhs;
            this.isNot = isNot;
        }

        public bool IsNot
        {
            get
            {
                return isNot;
            }
        }

        public ImmutableList<ImmutableList<ParsedSelectItem>> Rhs
        {
            get 
            {
                return this.rhs;
            }
        }

        public ImmutableList<ParsedSelectItem> Lhs
        {
            get 
            { 
                return this.lhs; 
            } 
        }

        /// <summary>
        /// Reported as non-composite, so an enclosing ParsedUnaryOperator prints it without adding
        /// parentheses.
        /// </summary>
        public override bool Composite
        {
            get
            {
                return false;
            }
        }

        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Two comparisons are equal when negation, tuple width, tuple count and every item match
        /// position by position. Alias and layout are not compared.
        /// </summary>
        public override bool Equals(Object obj)
        {
            ParsedTuplesComparison b = obj as ParsedTuplesComparison;
            if (b == null)
            {
                return false;
            }
            if (IsNot != b.IsNot)
            {
                return false;
            }
            if (lhs.Count != b.lhs.Count)
            {
                return false;
            }
            if (rhs.Count != b.rhs.Count)
            {
                return false;
            }
            int elementCount = lhs.Count;
            for (int i = 0; i < elementCount; i++)
            {
                if (!lhs[i].Equals(b.lhs[i]))
                {
                    return false;
                }
            }
            // The inner loop uses lhs.Count as the width of each right tuple. This holds because
            // ParsedTuplesComparisonBuilder rejects tuples of any other length.
            for (int i = 0; i < rhs.Count; i++)
            {
                for (int j = 0; j < elementCount; j++)
                {
                    if (!rhs[i][j].Equals(b.rhs[i][j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mixes in negation, then the left items, then the right items row by row, each step
        /// multiplying by 37. Before any items, a negated comparison gives 23 * 37 + 1 = 852 and a
        /// plain one gives 851. Alias is left out to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 23;
            hashCode = (hashCode * 37) + isNot.GetHashCode();
            foreach (var item in lhs)
            {
                hashCode = (hashCode * 37) + item.GetHashCode();
            }
            foreach (var rhsList in rhs)
            {
                foreach (var item in rhsList)
                {
                    hashCode = (hashCode * 37) + item.GetHashCode();
                }
            }
            return hashCode;
        }

        protected override void AcceptCore(IParsedSqlAstVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Example: lhs a, b with rows 1, 2 and 3, 4, negated, prints {a, b} not in ({1, 2}, {3,
        /// 4}). Each item is printed by its own PrettyPrint.
        /// </summary>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            resultStringBuilder.Append('{');
            string innerSep = string.Empty; 
            foreach (ParsedSelectItem item in lhs) 
            {
                resultStringBuilder.Append(innerSep);
                innerSep = ", ";
                item.PrettyPrint(context, resultStringBuilder);
            }
            resultStringBuilder.Append('}');
            if (IsNot) 
            {
                resultStringBuilder.Append(' ');
                resultStringBuilder.Append("not");
            }
            resultStringBuilder.Append(' ');
            resultStringBuilder.Append("in");
            resultStringBuilder.Append(" (");
            string outerSep = string.Empty; 
            foreach (var rhsList in rhs)
            {
                resultStringBuilder.Append(outerSep);
                outerSep = ", ";
                resultStringBuilder.Append('{');
                string middleSep = string.Empty; 
                foreach (var item in rhsList)
                {
                    resultStringBuilder.Append(middleSep);
                    middleSep = ", ";
                    item.PrettyPrint(context, resultStringBuilder);
                }
                resultStringBuilder.Append('}');
            }
            resultStringBuilder.Append(')');
        }

        /// <summary>
        /// Flattens all right tuples into one sequence and takes the taller side plus one. If
        /// MaxHeight yields 1 for both sides, the height is 2.
        /// </summary>
        private static int CalcHeight(IEnumerable<ParsedSelectItem> lhs, IEnumerable<ImmutableList<ParsedSelectItem>> rhs)
        {
            return 1 + Math.Max(MaxHeight(lhs), MaxHeight(rhs.SelectMany(x => x)));
        }
    }
}
