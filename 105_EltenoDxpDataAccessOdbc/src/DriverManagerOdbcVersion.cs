namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// The ODBC version an environment declares to the driver manager (SQL_OV_* in sqlext.h).
	/// </summary>
	internal enum DriverManagerOdbcVersion
	{
		Version380 = 380,
	}
}
