using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// Describes a replace columns operation for an <see cref="ExpressionTransformation">Expression Transformation</see>:
    /// each selected column is replaced by the result of the expression, in which
    /// <see cref="ExpressionTransformation.ColumnNameSymbol"/> stands for the replaced column.
    /// <para>This object is immutable</para>
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class ColumnReplacement : ISerializable
    {
        private readonly string columnNameExpression;
        private readonly string expression;
        private readonly ColumnSelection columnSelection;
        private readonly IDataFormatter formatter;

        /// <summary>
        /// Creates an instance of <see cref="ColumnReplacement" />
        /// </summary>
        /// <param name="columnNameExpression">The expression giving the names of the new columns, or null to keep the names.</param>
        /// <param name="expression">The expression computing the new columns.</param>
        /// <param name="columnSelection">The columns to replace.</param>
        /// <param name="formatter">The formatter of the new columns, or null.</param>
        [DoNotUseOutsideAssembly]
        internal ColumnReplacement(string columnNameExpression, string expression, ColumnSelection columnSelection, IDataFormatter formatter)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
            Robustness.ValidateArgumentNotNull("columnSelection", columnSelection);
            this.columnNameExpression = columnNameExpression == null ? null : columnNameExpression.Trim();
            this.expression = expression.Trim();
            this.columnSelection = columnSelection;
            this.formatter = formatter;
        }

        /// <summary>
        /// Gets the expression giving the names of the new columns; null when the names are kept.
        /// </summary>
        public string ColumnNameExpression
        {
            [ApiVersion("2.1.0")]
            get { return this.columnNameExpression; }
        }

        /// <summary>
        /// Gets the expression computing the new columns.
        /// </summary>
        public string Expression
        {
            [ApiVersion("2.1.0")]
            get { return this.expression; }
        }

        /// <summary>
        /// Gets the columns to replace.
        /// </summary>
        public ColumnSelection ColumnSelection
        {
            [ApiVersion("2.1.0")]
            get { return this.columnSelection; }
        }

        /// <summary>
        /// Gets the formatter of the new columns, or null.
        /// </summary>
        public IDataFormatter Formatter
        {
            [ApiVersion("2.1.0")]
            get { return this.formatter; }
        }

        #region Serialization
        private ColumnReplacement(SerializationInfo info, StreamingContext context)
        {
            this.expression = info.GetString("Expression");
            this.columnNameExpression = info.GetString("ColumnNameExpression");
            this.columnSelection = (ColumnSelection)info.GetValue("ColumnSelection", typeof(ColumnSelection));
            this.formatter = (IDataFormatter)info.GetValue("Formatter", typeof(IDataFormatter));
        }

        [ApiVersion("2.1.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Expression", this.expression);
            info.AddValue("ColumnNameExpression", this.columnNameExpression);
            info.AddValue("ColumnSelection", this.columnSelection, typeof(ColumnSelection));
            info.AddValue("Formatter", this.formatter, typeof(IDataFormatter));
        }
        #endregion
    }
}
