using Elteno.Dxp.Data.Expressions.Search;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// A string showing a valid search expression.
    /// </summary>
    internal sealed class SearchExpression<T>
    {
        private readonly Internal.Search.SearchExpression expr;
        private readonly TryGetProperty<T> tryGetProperty;


        /// <summary>
		/// Initializes a new instance of the <see cref="SearchExpression{T}"/> class.
        /// </summary>
        /// <param name="searchExpression">An expression used to search for columns in a string.</param>
        public SearchExpression(string searchExpression)
            : this(searchExpression, null)
        {
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="SearchExpression{T}"/> class.
        /// </summary>
        /// <param name="searchExpression">An expression used to search for columns in a string.</param>
        /// <param name="tryGetProperty">Callback to get the name-property when using custom T-objects.</param>
        public SearchExpression(string searchExpression, TryGetProperty<T> tryGetProperty)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("searchExpression", searchExpression);

            Internal.Search.SearchExpression expr = null;

            // A parse failure is kept as a null expression instead of an exception, so an invalid
            // search string still constructs and reports IsValid as false.
            try
            {
                expr = ExpressionParser.ParseColumnSearchExpression(searchExpression);
            }
            catch (Exceptions.ExpressionParseException)
            {
                expr = null;
            }

            this.expr = expr;
            this.tryGetProperty = tryGetProperty;
        }

        /// <summary>
        /// Gets whether the search expression is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.expr == null)
                {
                    return false;
                }
                else
                {
                    return this.expr.IsValid;
                }
            }
        }

        /// <summary>
        /// Gets a message describing the error.
        /// </summary>
        public string ErrorMessage
        {
            // Returns null for this and the other error properties when parsing itself failed.
            get { return this.expr == null ? null : this.expr.ErrorMessage; }
        }

        /// <summary>
        /// Gets the part of the search expression where the error occurred.
        /// </summary>
        public string ErrorExpression
        {
            get
            {
                return this.expr == null ? null : this.expr.ErrorExpression;
            }
        }

        /// <summary>
        /// Gets a nicely formatted error message.
        /// </summary>
        public string DisplayErrorMessage
        {
            get
            {
                return this.expr == null ? null : this.expr.DisplayErrorMessage;
            }
        }

        /// <summary>
        /// Gets a SBDL expression from a column expression.
        /// </summary>
        /// <param name="columnName">The name of the column the expression originates from.</param>
        /// <returns>A SBDL expression that can be used in a RowSelectExpression.</returns>
        public string GetExpression(QualifiedName columnName)
        {
            // An invalid search yields the literal expression "False", so a row select built from
            // it matches nothing rather than failing.
            if (!IsValid)
                return "False";
            return this.expr.SyntaxTree.Accept(new GenerateExpressionVisitor(columnName));
        }

        /// <summary>
        /// Checks if the supllied item matches the search expression.
        /// <para><i><b>NOTE:</b></i> It must be a new SearchExpression for each new T you want to search for. If the T in this class contructor is not a Columninfo, then the user has to supply a TryGetProperty for the lookups.</para>
        /// </summary>
        /// <param name="item">An item of type T</param>
        /// <returns>True if the item is a match with the search expression.<p/>False otherwise.</returns>
        public bool Match(T item)
        {
            // Null and invalid expressions never match, so Match is safe to call without checking
            // IsValid.
            if (this.expr == null || !this.expr.IsValid)
                return false;
            // With the one-argument constructor there is no callback, and the item itself is
            // matched as the name.
            return this.expr.Match<T>(item, this.tryGetProperty == null ? null : new InternalTryGetProperty<T>(TryGetPropertyValue));
        }


        private bool TryGetPropertyValue(T t, string propertyName, out object value)
        {
            // Property lookup is delegated to the callback given at construction.
            return tryGetProperty(t, propertyName, out value);
        }
    }
}
