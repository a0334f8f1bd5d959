using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// The replace columns operations of an <see cref="ExpressionTransformation">Expression Transformation</see>, in order.
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    public sealed class ColumnReplacementCollection : Collection<ColumnReplacement>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        internal ColumnReplacementCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the operations of another one.
        /// </summary>
        internal ColumnReplacementCollection(IEnumerable<ColumnReplacement> other)
            : base(new List<ColumnReplacement>(other))
        {
        }

        /// <summary>
        /// Replaces the selected columns by the expression, keeping their names.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string expression, ColumnSelection columnSelection) => this.Add(new ColumnReplacement(null, expression, columnSelection, null));

        /// <summary>
        /// Replaces the selected columns by the expression, keeping their names, formatted by the formatter.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string expression, ColumnSelection columnSelection, IDataFormatter formatter) => this.Add(new ColumnReplacement(null, expression, columnSelection, formatter));

        /// <summary>
        /// Replaces the selected columns by the expression, named by the name expression.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string columnNameExpression, string expression, ColumnSelection columnSelection) => this.Add(new ColumnReplacement(columnNameExpression, expression, columnSelection, null));

        /// <summary>
        /// Replaces the selected columns by the expression, named by the name expression, formatted by the formatter.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string columnNameExpression, string expression, ColumnSelection columnSelection, IDataFormatter formatter) => this.Add(new ColumnReplacement(columnNameExpression, expression, columnSelection, formatter));
    }
}
