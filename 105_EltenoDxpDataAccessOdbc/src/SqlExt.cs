namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Constants of sqlext.h that the enums of this assembly are defined from.
	/// </summary>
	internal static class SqlExt
	{
		internal const int SQL_ATTR_CURRENT_CATALOG = 109;
		internal const int SQL_ATTR_METADATA_ID = 10014;
		internal const int SQL_TYPE_DATE = 91;
		internal const int SQL_TYPE_TIME = 92;
		internal const int SQL_TYPE_TIMESTAMP = 93;
	}
}
