/*
 * Collects the distinct qualified names of every column object reached in a parsed tree. Scalar
 * subqueries are searched by default; passing false to the constructor skips them, so columns that
 * appear only inside a subquery are left out. Results accumulate across Accept calls on the same
 * instance, since the set is never cleared.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    internal class AllColumnsFinder : ParsedSqlAstVisitor
    {
        private readonly bool visitScalarSubQueries;
        private readonly Set<QualifiedName> qualifiedColumnNames = new Set<QualifiedName>();
        public AllColumnsFinder() : this(true)
        {
        }

        public AllColumnsFinder(bool visitScalarSubQueries)
        {
            this.visitScalarSubQueries = visitScalarSubQueries;
        }

        public Set<QualifiedName> QualifiedColumnNames
        {
            get
            {
                return qualifiedColumnNames;
            }
        }

        public override void Visit(ParsedScalarSubQuery scalarSubQuery)
        {
            // Skipping the base call is what keeps the traversal out of the subquery.
            if (visitScalarSubQueries)
            {
                base.Visit(scalarSubQuery);
            }
        }

        public override void Visit(ParsedColumnObject columnObject)
        {
            QualifiedName qualifiedColumnName = columnObject.QualifiedColumnName;
            if (!qualifiedColumnNames.Contains(qualifiedColumnName))
            {
                QualifiedColumnNames.Add(qualifiedColumnName);
            }
        }
    }
}
