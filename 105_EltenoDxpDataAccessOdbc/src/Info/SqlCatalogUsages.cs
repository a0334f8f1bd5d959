using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_CATALOG_USAGE: the statements a catalog name can be used in (SQL_CU_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum SqlCatalogUsages
	{
		None = 0,
	}
}
