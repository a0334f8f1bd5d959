using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	/// <summary>
	/// A query transformer that makes SQL queries Aster compatible.
	/// </summary>
	internal class TeradataAsterQueryTransformer : CopyVisitor
	{
		/// <summary>
		/// Transforms the specified SQL query.
		/// </summary>
		/// <param name="query">The SQL query.</param>
		/// <returns>An Aster compatible SQL query.</returns>
		public static SqlQuery Transform(SqlQuery query)
		{
			TeradataAsterQueryTransformer visitor = new TeradataAsterQueryTransformer();
			query.Accept(visitor);
			return visitor.Result as SqlQuery;
		}

		public override void Visit(SqlColumnName columnName)
		{
			// Columns whose external type is one of the types below are cast to VARCHAR, so the
			// query returns strings for types the ODBC layer can't report. Matching ignores case.
			if (columnName.Metadata.Attributes.ContainsKey("ExternalDataType"))
			{
				// Map some external data types to strings in the query.
				// The type returned by unixODBC is INVALID.
				switch (columnName.Metadata.Attributes["ExternalDataType"].ToUpperInvariant())
				{
					case "BIT":
					case "INTERVAL":
					case "IP4":
					case "IP4RANGE":
					case "UUID":
					case "VARBIT":
						SqlSystemSpecificCastExpression exp = SqlQueryFactory.CreateCast(columnName, "VARCHAR", DataValueType.String);
						// The cast replaces the column on the copy stack, and the base copy is
						// skipped.
						this.Stack.Push(exp);
						return;
				}
			}

			base.Visit(columnName);
		}
	}
}
