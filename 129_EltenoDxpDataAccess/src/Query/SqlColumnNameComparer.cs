using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Compares column names structurally.
	/// </summary>
	[DataAccessApi]
	public class SqlColumnNameComparer : IComparer<SqlColumnName>
	{
		/// <summary>
		/// Compares two column names.
		/// </summary>
		/// <param name="x">The first column name.</param>
		/// <param name="y">The second column name.</param>
		/// <returns>The result of the structural comparison.</returns>
		public int Compare(SqlColumnName x, SqlColumnName y)
		{
			// Ordering is delegated entirely to StructuralCompareTo on the first argument, so x
			// must not be null; a null y is passed through unchanged.
			return x.StructuralCompareTo(y);
		}
	}
}
