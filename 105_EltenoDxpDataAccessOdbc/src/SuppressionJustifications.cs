/*
 * Holds shared justification strings that SuppressMessage attributes cite when names are copied
 * from the ODBC headers sqlext.h and sql.h.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    internal class SuppressionJustifications
    {
        internal const string NameFromSqlExt = "Name matches Windows API constant from sqlext.h";
        internal const string NameFromSql = "Name matches Windows API constant from sql.h";
        internal const string EnumTypeMatchesPInvokeSignature = "The enum type mathc the P/Invoke signature it is used in";
    }
}
