using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// Contains information about a named hierarchy
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class HierarchyInformation : IEquatable<HierarchyInformation>
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="hierarchyNameInExpression">The name of the hierarchy in its expression</param>
        /// <param name="hierarchyTableName">The table name of the hierarchy</param>
        /// <param name="expression">The parsed hierarchy expression</param>
        public HierarchyInformation(QualifiedName hierarchyNameInExpression, string hierarchyTableName, HierarchyExpressionParsed expression)
        {
            HierarchyNameInExpression = hierarchyNameInExpression;
            HierarchyTableName = hierarchyTableName;
            Expression = expression;
        }

        /// <summary>
        /// The name of the hierarchy in its expression
        /// </summary>
        public QualifiedName HierarchyNameInExpression { get; private set; }

        /// <summary>
        /// The table name of the hierarchy
        /// </summary>
        public string HierarchyTableName { get; private set; }

        /// <summary>
        /// The parsed hierarchy expression
        /// </summary>
        public HierarchyExpressionParsed Expression { get; private set; }

        /// <inheritdoc />
        public bool Equals(HierarchyInformation other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality looks only at the name in the expression and the table name, compared
            // ordinally; two instances with different parsed expressions still count as equal when
            // both match.
            return HierarchyNameInExpression.Equals(other.HierarchyNameInExpression) && HierarchyTableName.EqualsOrdinal(other.HierarchyTableName);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A null argument or one of any other type gives false through the typed overload.
            return Equals(obj as HierarchyInformation);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal instances always share a
            // hash; unchecked keeps large hash values from throwing on overflow.
            return (unchecked(37 * 17) + HierarchyNameInExpression.GetHashCode()) * 17 + HierarchyTableName.GetHashCodeOrdinal();
        }
    }
}
