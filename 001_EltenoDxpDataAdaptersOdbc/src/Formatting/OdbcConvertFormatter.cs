namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting
{
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Odbc;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Adapters.Internals.Common;

	/// <summary>
	/// Type casting operator formatter for ODBC. Looks up the type code in the type scope.
	/// </summary>
	internal class OdbcConvertFormatter : ICastFormatter
	{
		private readonly SqlTypeScope types;

		/// <summary>
		/// Initializes a new instance of the OdbcConvertFormatter class.
		/// </summary>
		/// <param name="types">The scope of types that will be looked up for the cast parameter.</param>
		public OdbcConvertFormatter(SqlTypeScope types)
		{
			this.types = types;
		}

		/// <summary>
		/// Writes the cast operator to the query. 
		/// </summary>
		/// <param name="castExpression">The cast operator to be formatted.</param>
		/// <param name="formatter">The formatter which will append the cast operator.</param>
		public void Format(SqlCastExpression castExpression, IQueryFormatAppender formatter)
		{
			// Emits the ODBC scalar function escape, so the driver rewrites CONVERT into its own
			// native cast syntax.
			formatter.Append("{fn CONVERT(");
			formatter.Append(castExpression.Expression);
			formatter.Append(", ");
			formatter.Append(this.TypeFromTypeCode(castExpression));
			formatter.Append(")}");
		}

		/// <summary>
		/// Returns an SQL type keyword.
		/// </summary>
		/// <param name="expression">The expression to get type keyword for.</param>
		/// <returns>A string.</returns>
		private string TypeFromTypeCode(SqlCastExpression expression)
		{
			// A null result means the scope has no external type for the requested standard type.
			SqlTypeInfo type = this.types.GetExternalTypeFromStandardType(expression.DataType);
			// Only boolean targets get a fallback: they are cast to the smallest numeric type the
			// scope offers. Any other unmapped type leaves type null and the dereference below
			// throws.
			if (type == null && expression.ExpectedType.TypeName == DataValueType.Bool.TypeName)
			{
				type = this.types.MinimalNumeric();
			}

			// The keyword comes from the ODBC type code, not from the external type name, because
			// CONVERT takes an SQL_ type constant.
			return SqlTypeScope.ConvertTypeKeyword((OdbcTypeCode)type.DataType);
		}
	}
}
