using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Represents a parsed in comparison. 
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [NotPersisted]
    internal sealed class ParsedInComparison : ParsedSelectItem
    {
        private readonly bool checkForNotIn;
        private readonly ASTLayoutInformation notLayout;
        private readonly ParsedSelectItem lhs;
        private readonly ImmutableList<ParsedSelectItem> rhs;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedInComparison"/> class.
        /// </summary>
        /// <param name="lhs">The left hand side.</param>
        /// <param name="rhs">The right hand side.</param>
        /// <param name="notIn">If set <c>true</c> the comparison is checking for non-inclusion.</param>
        /// <param name="alias">Optional alias.</param>
        /// <param name="layout">Layout information.</param>
        /// <param name="notLayout">The not layout.</param>
        public ParsedInComparison(ParsedSelectItem lhs, ImmutableList<ParsedSelectItem> rhs, bool notIn = false,
            ParsedAlias alias = null, ASTLayoutInformation layout = null, ASTLayoutInformation notLayout = null)
            : base(alias, layout, CalcHeight(lhs, rhs))
        {
            // Nothing is validated here; a null lhs already failed in CalcHeight, and a null rhs
            // fails there too.
            checkForNotIn = notIn;
            this.notLayout = notLayout;
            this.lhs = lhs;
            this.rhs = rhs;
        }

        /// <summary>
        /// Gets the LeftHandSide ParsedSelectItem.
        /// </summary>
        public ParsedSelectItem LeftHandSide { get { return lhs; } }

        /// <summary>
        /// Gets the RightHandSide ParsedSelectItem.
        /// </summary>
        public ImmutableList<ParsedSelectItem> RightHandSide { get { return rhs; } }

        /// <summary>
        /// Gets a value indicating whether to check for not-in. If true the comparison is checking for non-inclusion.
        /// </summary>
        public bool CheckForNotIn { get { return checkForNotIn; } }

        /// <summary>
        /// Gets the not layout information.
        /// </summary>
        public ASTLayoutInformation NotLayout { get { return notLayout; } }

        /// <summary>
        /// Gets a value indicating whether this SELECT item is composite 
        /// and should be surrounded by parenthesis if used as an argument.
        /// </summary>
        /// <value>Always true.</value>
        public override bool Composite { get { return true; } }

        /// <summary>
        /// Determines whether the specified <see cref="ParsedInComparison"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ParsedInComparison"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="ParsedInComparison"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var other = obj as ParsedInComparison;
            if (other == null) { return false; }

            // Alias and layout, including where "not" sat, are ignored, so only the operand, the
            // negation and the value list decide equality.
            if (!LeftHandSide.Equals(other.LeftHandSide)) { return false; }
            if (!(CheckForNotIn == other.CheckForNotIn)) { return false; }
            if (!(RightHandSide.Count == other.RightHandSide.Count)) { return false; }
            for (int i = 0; i < RightHandSide.Count; i++)
            {
                // Values compare in order, so "in (1, 2)" and "in (2, 1)" are unequal even though
                // they test the same set.
                if (!RightHandSide[i].Equals(other.RightHandSide[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Calls the visitor's Visit method corresponding to this item specific type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="visitor"></param>
        /// <returns></returns>
        public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            int hash = 23;
            // Hashes the same fields as Equals in a fixed order so equal comparisons share a hash.
            hash = hash * 37 + CheckForNotIn.GetHashCode();
            hash = hash * 37 + LeftHandSide.GetHashCode();
            foreach (var rightHandSide in RightHandSide)
            {
                hash *= 37;
                hash += rightHandSide.GetHashCode();
            }
            return hash;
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

        /// <summary>
        /// Prints this instance to the specified context.
        /// </summary>
        /// <param name="context">The context to print this instance to.</param>
        /// <param name="resultStringBuilder">ResultStringBuilder to append to.</param>
        protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
        {
            // A composite left side such as another comparison is parenthesised so the printed
            // text keeps its grouping.
            if (LeftHandSide.Composite)
            {
                resultStringBuilder.Append('(');
                LeftHandSide.PrettyPrint(context, resultStringBuilder);
                resultStringBuilder.Append(')');
            }
            else
            {
                LeftHandSide.PrettyPrint(context, resultStringBuilder);
            }
            if (CheckForNotIn)
            {
                resultStringBuilder.Append(' ');
                resultStringBuilder.Append(GetKeyword(NotLayout, "not"));
            }
            resultStringBuilder.Append(' ');
            // The "in" keyword is taken from the node's own layout, so its original casing is kept
            // when printing.
            resultStringBuilder.Append(GetKeyword(LayoutInformation, "in"));
            resultStringBuilder.Append(" (");
            string delimiter = string.Empty;
            foreach (ParsedSelectItem selectItem in RightHandSide)
            {
                resultStringBuilder.Append(delimiter);
                delimiter = ", ";
                selectItem.PrettyPrint(context, resultStringBuilder);
            }
            resultStringBuilder.Append(')');
        }

        /// <summary>
        /// The height is one more than the deeper of the operand and the value list; an operand of
        /// height 3 with values of height 1 gives 4.
        /// </summary>
        private static int CalcHeight(ParsedSelectItem lhs, IEnumerable<ParsedSelectItem> rhs)
        {
            // 1 Self + Bigger of either LHS or RHS
            return 1 + Math.Max(lhs.Height, MaxHeight(rhs));
        }
    }
}
