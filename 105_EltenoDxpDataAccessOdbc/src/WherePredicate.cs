namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// The SEARCHABLE value of a data type: which WHERE predicates the type can be used in
	/// (SQL_PRED_NONE, SQL_PRED_CHAR, SQL_PRED_BASIC, SQL_SEARCHABLE in sqlext.h).
	/// </summary>
	public enum WherePredicate : short
	{
		None = 0,
		EqualityOrIncluded = 1,
		EqualityOrExcluded = 2,
		All = 3,
	}
}
