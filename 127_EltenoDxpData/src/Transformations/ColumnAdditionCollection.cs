using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// The add columns operations of an <see cref="ExpressionTransformation">Expression Transformation</see>, in order.
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    public sealed class ColumnAdditionCollection : Collection<ColumnAddition>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        internal ColumnAdditionCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the operations of another one.
        /// </summary>
        internal ColumnAdditionCollection(IEnumerable<ColumnAddition> other)
            : base(new List<ColumnAddition>(other))
        {
        }

        /// <summary>
        /// Adds a column computed by the expression; its name is the expression's alias.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string expression) => this.Add(new ColumnAddition(expression));

        /// <summary>
        /// Adds a column computed by the expression, named by the name expression.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string columnNameExpression, string expression) => this.Add(new ColumnAddition(columnNameExpression, expression));

        /// <summary>
        /// Adds a column computed by the expression, named by the name expression, formatted by the formatter.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(string columnNameExpression, string expression, IDataFormatter formatter) => this.Add(new ColumnAddition(columnNameExpression, expression, formatter));
    }
}
