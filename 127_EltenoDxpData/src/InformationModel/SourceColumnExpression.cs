using System.Collections.Generic;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Represents an expression based on references to one or more source columns.
    /// </summary>
    internal sealed class SourceColumnExpression
    {
        private readonly string expression;
        private readonly ImmutableList<DataSourceColumn> sourceColumns;

        /// <summary>
        /// Creates a new "simple" instance, with a single column and with the trivial expression "%1".
        /// </summary>
        /// <param name="column">The column to base this SourceColumnExpression on.</param>
        public SourceColumnExpression(DataSourceColumn column) : this("%1", new [] { column })
        {
        }

        /// <summary>
        /// Creates a new instance, containing the columns in <paramref name="sourceColumns"/> and computing the expression <paramref name="expression"/> using them.
        /// </summary>
        /// <param name="expression">An expression computed from the values of the columns in <paramref name="sourceColumns"/>. The expression may refer to the values of the columns, using the notation
        /// '%i', where i is a non-negative integer. '%1' refers to the value of the first column in <paramref name="sourceColumns"/>, '%2' to the second, etc. The same column may be referenced multiple
        /// times in the expression.</param>
        /// <param name="sourceColumns">A collection of one or more columns.</param>
        public SourceColumnExpression(string expression, IEnumerable<DataSourceColumn> sourceColumns)
        {
            // Both arguments must be non-null. Nothing checks that the %i references in the text
            // match the number of columns given.
            Robustness.ValidateArgumentNotNull("expression", expression);
            Robustness.ValidateArgumentNotNull("sourceColumns", sourceColumns);

            this.expression = expression;
            ImmutableListBuilder<DataSourceColumn> builder = new ImmutableListBuilder<DataSourceColumn>(new DataSourceColumn[0]);
            builder.AddRange(sourceColumns);
            // The builder's contents are copied into a new immutable list, so later changes to the
            // source sequence do not show through.
            this.sourceColumns = new ImmutableList<DataSourceColumn>(builder);
        }

        /// <summary>
        /// Converts a value from one or more columns to an expression.
        /// </summary>
        /// <remarks>See the constructor, <see cref="SourceColumnExpression.SourceColumnExpression(string,IEnumerable{DataSourceColumn})"/> for more details.</remarks>
        public string Expression { get { return expression; } }
        /// <summary>
        /// The columns referenced in the <see cref="Expression"/> property.
        /// </summary>
        public IEnumerable<DataSourceColumn> SourceColumns { get { return sourceColumns; } }

        #region Internals

        [DoNotUseOutsideAssembly]
        internal void FindNamedParameters(HashSet<string> parameters)
        {
            // The constructor rejects a null expression, so this check and the one in
            // IsUserDependent matter only for instances made in other ways.
            if (expression != null)
            {
                Parameter.FindNamedParameters(expression, parameters);
            }
        }

        [DoNotUseOutsideAssembly]
        internal bool IsUserDependent()
        {
            if (expression == null)
            {
                return false;
            }
            return Parameter.IsUserDependent(expression);
        }

        #endregion
    }
}
