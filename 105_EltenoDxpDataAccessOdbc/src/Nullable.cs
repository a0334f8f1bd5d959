namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Whether a column accepts NULL, as SQLDescribeCol and SQLGetTypeInfo report it
	/// (SQL_NO_NULLS 0, SQL_NULLABLE 1, SQL_NULLABLE_UNKNOWN 2 in sql.h).
	/// </summary>
	public enum Nullable : short
	{
	}
}
