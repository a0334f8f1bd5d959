/*
 * Defers creating the SQL-92 formatter until the first FormatQuery call. Func is covariant, so a
 * factory returning Sql92EntryQueryFormatter serves as the Lazy<IQueryFormatter> factory.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class LazyQueryFormatter : Lazy<IQueryFormatter>, IQueryFormatter
	{
		public LazyQueryFormatter(Func<Sql92EntryQueryFormatter> func) : base(func)
		{
		}

		public string FormatQuery(SqlQuery query, AdapterDataSchema schema)
		{
			return Value.FormatQuery(query, schema);
		}
	}
}
