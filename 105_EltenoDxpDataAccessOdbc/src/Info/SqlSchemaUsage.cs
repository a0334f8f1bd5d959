using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SCHEMA_USAGE: the statements a schema name can be used in (SQL_SU_* in sqlext.h).
	/// TableDml is DmlStatements under another name.
	/// </summary>
	[Flags]
	public enum SqlSchemaUsage
	{
		None = 0,
		DmlStatements = 0x01,
		TableDml = DmlStatements,
	}
}
