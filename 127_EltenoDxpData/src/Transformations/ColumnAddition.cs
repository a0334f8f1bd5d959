using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// Describes add columns operation for an <see cref="ExpressionTransformation">Expression Transformation</see>
    /// <para>This object is immutable</para>
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class ColumnAddition : ISerializable
    {
        private readonly string columnNameExpression;
        private readonly string expression;
        private readonly IDataFormatter formatter;

        /// <summary>
        /// Creates an instance of <see cref="ColumnAddition" />
        /// </summary>
        /// <param name="expression">The expression used to add the column</param>
        [DoNotUseOutsideAssembly]
        internal ColumnAddition(string expression)
            : this(null, expression, null)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="ColumnAddition" />
        /// </summary>
        /// <param name="expression">The expression used to add the column</param>
        /// <param name="formatter">The formatter to use to format the data</param>
        [DoNotUseOutsideAssembly]
        internal ColumnAddition(string expression, IDataFormatter formatter)
            : this(null, expression, formatter)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="ColumnAddition" />
        /// </summary>
        /// <param name="columnNameExpression">The expression to use to determine the column name for the addition</param>
        /// <param name="expression">The expression used to add the column</param>
        [DoNotUseOutsideAssembly]
        internal ColumnAddition(string columnNameExpression, string expression)
            : this(columnNameExpression, expression, null)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="ColumnAddition" />
        /// </summary>
        /// <param name="columnNameExpression">The expression to use to determine the column name for the addition</param>
        /// <param name="expression">The expression used to add the column</param>
        /// <param name="formatter">The formatter to use to interpret the new column</param>
        [DoNotUseOutsideAssembly]
        internal ColumnAddition(string columnNameExpression, string expression, IDataFormatter formatter)
        {
            // An empty or null expression throws here, but an unparsable one is still accepted and
            // kept as given.
            Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
            var parsedExpression = ColumnExpressionParsed.Create(expression.Trim());

            // When no name is given, the alias from a valid expression is used. For example, an
            // expression ending in "as [Total]" gives a column named Total.
            if (String.IsNullOrEmpty(columnNameExpression) && parsedExpression.IsValid)
            {
                columnNameExpression = parsedExpression.Alias;
            }

            this.formatter = formatter;
            // A null name stays null and is not turned into an empty string.
            this.columnNameExpression = columnNameExpression == null ? null : columnNameExpression.Trim();
            // A valid expression is stored without its alias and pretty-printed with its comments
            // kept, so the name exists only in columnNameExpression. An invalid expression is
            // stored untrimmed.
            this.expression = parsedExpression.IsValid ? parsedExpression.WithoutAlias(true).PrettyPrint(PrettyPrintContext.DefaultWithComments) : expression;
        }

        /// <summary>
        /// Gets the name for the added column
        /// </summary>
        public string ColumnNameExpression
        {
            [ApiVersion("2.1.0")]
            get { return this.columnNameExpression; }
        }

        /// <summary>
        /// Gets the expression that will be used to add the column
        /// </summary>
        public string Expression
        {
            [ApiVersion("2.1.0")]
            get { return this.expression; }
        }

        /// <summary>
        /// Gets the formatter that will be used to interpret the new column
        /// </summary>
        public IDataFormatter Formatter
        {
            [ApiVersion("2.1.0")]
            get { return this.formatter; }
        }

        #region Serialization
        /// <summary>
        /// Restores the stored fields directly without reparsing, so a deserialized instance keeps
        /// exactly the text that was saved.
        /// </summary>
        private ColumnAddition(SerializationInfo info, StreamingContext context)
        {
            this.expression = info.GetString("Expression");
            this.columnNameExpression = info.GetString("ColumnNameExpression");
            this.formatter = (IDataFormatter)info.GetValue("Formatter", typeof(IDataFormatter));
        }

        [ApiVersion("2.1.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Expression", this.expression);
            info.AddValue("ColumnNameExpression", this.columnNameExpression);
            info.AddValue("Formatter", this.formatter, typeof(IDataFormatter));
        }
        #endregion

    }
}
