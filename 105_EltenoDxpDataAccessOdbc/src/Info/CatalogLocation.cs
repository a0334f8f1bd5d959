namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_CATALOG_LOCATION: where the catalog stands in a qualified table name (SQL_CL_* in
	/// sqlext.h).
	/// </summary>
	public enum CatalogLocation
	{
		None = 0,
		Before = 1,
		After = 2,
	}
}
