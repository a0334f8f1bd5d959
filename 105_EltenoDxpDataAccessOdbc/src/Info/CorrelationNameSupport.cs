namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_CORRELATION_NAME: whether table correlation names are supported (SQL_CN_NONE,
	/// SQL_CN_DIFFERENT, SQL_CN_ANY in sqlext.h); NoTables means they must differ from the
	/// names of tables.
	/// </summary>
	public enum CorrelationNameSupport
	{
		Unsupported = 0,
		NoTables = 1,
		Supported = 2,
	}
}
