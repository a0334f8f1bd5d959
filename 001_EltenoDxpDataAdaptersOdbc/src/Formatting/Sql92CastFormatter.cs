namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
	using Elteno.Dxp.Data.Access.Query;

	/// <summary>
	/// The value is cast with a CAST(value AS type) expression.
	/// </summary>
	internal class Sql92CastFormatter : ICastFormatter
	{
		/// <summary>
		/// Writes the cast operator to the query. 
		/// </summary>
		/// <param name="castExpression">The cast operator to be formatted.</param>
		/// <param name="formatter">The formatter which will append the cast operator.</param>
		public void Format(SqlCastExpression castExpression, IQueryFormatAppender formatter)
		{
			// The leading space keeps CAST from running into a preceding token.
			formatter.Append(" CAST(");
			formatter.Append(castExpression.Expression);
			formatter.Append(" AS ");
			// Always uses the fixed SQL-92 type names, not the connection's type scope. Varchar
			// and time span targets throw NotSupportedException.
			formatter.Append(TypeFormatter.Sql92.Format(castExpression.DataType));
			formatter.Append(")");
		}
	}
}
