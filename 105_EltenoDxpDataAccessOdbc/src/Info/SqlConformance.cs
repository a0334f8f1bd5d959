namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SQL_CONFORMANCE: the SQL-92 level the driver conforms to (SQL_SC_* in sqlext.h: entry 1,
	/// FIPS 127-2 transitional 2, intermediate 4, full 8).
	/// </summary>
	public enum SqlConformance
	{
	}
}
