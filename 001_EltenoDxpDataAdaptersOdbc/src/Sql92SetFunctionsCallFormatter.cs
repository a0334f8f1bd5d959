using System;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	/// <summary>
	/// A formatter that writes set function calls in the SQL 92 style.
	/// </summary>
	internal class Sql92SetFunctionsCallFormatter : ISetFunctionCallFormatter
	{
		/// <summary>
		/// Tries to format the value.
		/// </summary>
		/// <param name="value">The node to format.</param>
		/// <param name="appender">An appender to write the output to.</param>
		public bool TryFormat(SqlSetFunctionCall value, IQueryFormatAppender appender)
		{
			// Invariant upper-casing keeps names stable under cultures such as Turkish, where "i"
			// would otherwise upper-case differently.
			appender.Append(value.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
			appender.Append(" ( ");
			if (value.Distinct)
			{
				appender.Append("DISTINCT ");
			}

			// The name is compared in upper case, so "count" and "Count" also get the star form.
			if (value.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "COUNT")
			{
				if (value.Parameter == null)
				{
					// A null parameter only becomes "*" for COUNT, giving COUNT ( * ), or COUNT (
					// DISTINCT * ) when Distinct is set.
					appender.Append("*");
				}
				else
				{
					appender.Append(value.Parameter);
				}
			}
			else
			{
				// Other set functions pass their parameter through as is, with no null check here.
				appender.Append(value.Parameter);
			}

			appender.Append(")");
			return true;
		}
	}
}
