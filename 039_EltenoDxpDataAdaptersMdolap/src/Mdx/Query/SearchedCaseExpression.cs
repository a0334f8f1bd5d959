/*
 * Searched CASE node holding WHEN clauses and an optional ELSE; structural comparison orders by
 * type, then by the clause lists, then by the ELSE.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class SearchedCaseExpression : Expression
    {
        public SearchedCaseExpression(IList<WhenClause> whenClauses, Expression elseClause)
        {
            WhenClauses = whenClauses;
            ElseClause = elseClause;
        }

        public IList<WhenClause> WhenClauses
        {
            get;
            private set;
        }

        public Expression ElseClause
        {
            get;
            private set;
        }

        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
        {
            int lexicalCompare = LexicalCompareTypeWith(right);
            if (lexicalCompare != 0)
            {
                return lexicalCompare;
            }

            return StructuralCompareTo((SearchedCaseExpression)right);
        }

        private int StructuralCompareTo(SearchedCaseExpression right)
        {
            // The clause lists decide first; the ELSE is looked at only when they compare equal.
            int result = MdxCommons.StructuralCompareTo(WhenClauses, right.WhenClauses);
            if (result != 0)
            {
                return result;
            }

            // A missing ELSE sorts before a present one: null against non-null gives -1, non-null
            // against null gives 1, and both null gives 0.
            if (ElseClause == null)
            {
                if (right.ElseClause != null)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }

            if (right.ElseClause != null)
            {
                return ElseClause.StructuralCompareTo(right.ElseClause);
            }

            return 1;
        }
    }
}
