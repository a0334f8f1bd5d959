/*
 * Collects the numeric codes this ODBC layer passes to the driver manager and reads back from it,
 * as compile-time constants grouped by the ODBC call or info type that reads them; the class holds
 * no state and has no methods. Because every member is const, its value is folded into the calling
 * code when that code compiles, so nothing is looked up at run time. Many members are derived
 * rather than written as literals: statement attributes reuse older option codes, C type codes
 * reuse SQL type codes or add a signed or unsigned offset, and interval types add 100 to an
 * interval code. C# resolves const references anywhere in a class, so a derivation may name a
 * member declared further down, as long as no chain loops back on itself. The same number can
 * appear in different groups, such as 1001 for both SQL_API_SQLALLOCHANDLE and SQL_DESC_COUNT;
 * such values are unrelated and mean something only to the call that receives them.
 */
using System;

namespace Elteno.Dxp.Data.Access.Odbc
{
    /// <summary>
    /// Contains constants used by ODBC.
    /// </summary>
	static internal class Constants
	{
        /// <summary>false</summary>
        internal const int SQL_FALSE = 0;

        /// <summary>true</summary>
        internal const int SQL_TRUE = 1;

        #region SQLGetInfo - aggregate functions

        // SQLGetInfo - aggregate functions

        /// <summary>AVG</summary>
        internal const int SQL_AF_AVG = 0x00000001;

        /// <summary>COUNT</summary>
        internal const int SQL_AF_COUNT = 0x00000002;

        /// <summary>MAX</summary>
        internal const int SQL_AF_MAX = 0x00000004;

        /// <summary>MIN</summary>
        internal const int SQL_AF_MIN = 0x00000008;

        /// <summary>SUM</summary>
        internal const int SQL_AF_SUM = 0x00000010;

        /// <summary>DISTINCT</summary>
        internal const int SQL_AF_DISTINCT = 0x00000020;

        /// <summary>All</summary>
        internal const int SQL_AF_ALL = 0x00000040;

        #endregion

        #region SQLGetInfo - ODBC function conformance

        /// <summary>SQLAllocConnect</summary>
        internal const int SQL_API_SQLALLOCCONNECT = 1;

        /// <summary>SQLAllocEnv</summary>
        internal const int SQL_API_SQLALLOCENV = 2;

        /// <summary>SQLAllocStmt</summary>
        internal const int SQL_API_SQLALLOCSTMT = 3;

        /// <summary>SQLBindCol</summary>
        internal const int SQL_API_SQLBINDCOL = 4;

        /// <summary>SQLCancel</summary>
        internal const int SQL_API_SQLCANCEL = 5;

        /// <summary>SQLColumns</summary>
        internal const int SQL_API_SQLCOLUMNS = 40;

        /// <summary>SQLConnect</summary>
        internal const int SQL_API_SQLCONNECT = 7;

        /// <summary>SQLDataSources</summary>
        internal const int SQL_API_SQLDATASOURCES = 57;

        /// <summary>SQLDescribeCol</summary>
        internal const int SQL_API_SQLDESCRIBECOL = 8;

        /// <summary>SQLDisconnect</summary>
        internal const int SQL_API_SQLDISCONNECT = 9;

        /// <summary>SQLError</summary>
        internal const int SQL_API_SQLERROR = 10;

        /// <summary>SQLExecDirect</summary>
        internal const int SQL_API_SQLEXECDIRECT = 11;

        /// <summary>SQLExecute</summary>
        internal const int SQL_API_SQLEXECUTE = 12;

        /// <summary>SQLFetch</summary>
        internal const int SQL_API_SQLFETCH = 13;

        /// <summary>SQLFreeConnect</summary>
        internal const int SQL_API_SQLFREECONNECT = 14;

        /// <summary>SQLFreeEnv</summary>
        internal const int SQL_API_SQLFREEENV = 15;

        /// <summary>SQLFreeStmt</summary>
        internal const int SQL_API_SQLFREESTMT = 16;

        /// <summary>SQLGetConnectOption</summary>
        internal const int SQL_API_SQLGETCONNECTOPTION = 42;

        /// <summary>SQLGetCursorName</summary>
        internal const int SQL_API_SQLGETCURSORNAME = 17;

        /// <summary>SQLGetData</summary>
        internal const int SQL_API_SQLGETDATA = 43;

        /// <summary>SQLGetFunctions</summary>
        internal const int SQL_API_SQLGETFUNCTIONS = 44;

        /// <summary>SQLGetInfo</summary>
        internal const int SQL_API_SQLGETINFO = 45;

        /// <summary>SQLGetStmtOption</summary>
        internal const int SQL_API_SQLGETSTMTOPTION = 46;

        /// <summary>SQLGetTypeInfo</summary>
        internal const int SQL_API_SQLGETTYPEINFO = 47;

        /// <summary>SQLNumResultCols</summary>
        internal const int SQL_API_SQLNUMRESULTCOLS = 18;

        /// <summary>SQLParamData</summary>
        internal const int SQL_API_SQLPARAMDATA = 48;

        /// <summary>SQLPrepare</summary>
        internal const int SQL_API_SQLPREPARE = 19;

        /// <summary>SQLPutData</summary>
        internal const int SQL_API_SQLPUTDATA = 49;

        /// <summary>SQLRowCount</summary>
        internal const int SQL_API_SQLROWCOUNT = 20;

        /// <summary>SQLSetConnectOption</summary>
        internal const int SQL_API_SQLSETCONNECTOPTION = 50;

        /// <summary>SQLSetCursorName</summary>
        internal const int SQL_API_SQLSETCURSORNAME = 21;

        /// <summary>SQLSetParam</summary>
        internal const int SQL_API_SQLSETPARAM = 22;

        /// <summary>SQLSetStmtOption</summary>
        internal const int SQL_API_SQLSETSTMTOPTION = 51;

        /// <summary>SQLSpecialColumns</summary>
        internal const int SQL_API_SQLSPECIALCOLUMNS = 52;

        /// <summary>SQLStatistics</summary>
        internal const int SQL_API_SQLSTATISTICS = 53;

        /// <summary>SQLTables</summary>
        internal const int SQL_API_SQLTABLES = 54;

        /// <summary>SQLTransact</summary>
        internal const int SQL_API_SQLTRANSACT = 23;

        // 3.0
        /// <summary>SQLAllocHandle</summary>
        internal const int SQL_API_SQLALLOCHANDLE = 1001;

        /// <summary>SQLBindParam</summary>
        internal const int SQL_API_SQLBINDPARAM = 1002;

        /// <summary>SQLCloseCursor</summary>
        internal const int SQL_API_SQLCLOSECURSOR = 1003;

        /// <summary>SQLCopyDesc</summary>
        internal const int SQL_API_SQLCOPYDESC = 1004;

        /// <summary>SQLEndTran</summary>
        internal const int SQL_API_SQLENDTRAN = 1005;

        /// <summary>SQLFetchScroll</summary>
        internal const int SQL_API_SQLFETCHSCROLL = 1021;

        /// <summary>SQLFreeHandle</summary>
        internal const int SQL_API_SQLFREEHANDLE = 1006;

        /// <summary>SQLGetConnectAttr</summary>
        internal const int SQL_API_SQLGETCONNECTATTR = 1007;

        /// <summary>SQLGetDescField</summary>
        internal const int SQL_API_SQLGETDESCFIELD = 1008;

        /// <summary>SQLGetDescRec</summary>
        internal const int SQL_API_SQLGETDESCREC = 1009;

        /// <summary>SQLGetDiagField</summary>
        internal const int SQL_API_SQLGETDIAGFIELD = 1010;

        /// <summary>SQLGetDiagRec</summary>
        internal const int SQL_API_SQLGETDIAGREC = 1011;

        /// <summary>SQLGetEnvAttr</summary>
        internal const int SQL_API_SQLGETENVATTR = 1012;

        /// <summary>SQLGetStmtAttr</summary>
        internal const int SQL_API_SQLGETSTMTATTR = 1014;

        /// <summary>SQLSetConnectAttr</summary>
        internal const int SQL_API_SQLSETCONNECTATTR = 1016;

        /// <summary>SQLSetDescField</summary>
        internal const int SQL_API_SQLSETDESCFIELD = 1017;

        /// <summary>SQLSetDescRec</summary>
        internal const int SQL_API_SQLSETDESCREC = 1018;

        /// <summary>SQLSetEnvAttr</summary>
        internal const int SQL_API_SQLSETENVATTR = 1019;

        /// <summary>SQLSetStmtAttr</summary>
        internal const int SQL_API_SQLSETSTMTATTR = 1020;

        /// <summary>SQLColAttribute</summary>
        internal const int SQL_API_SQLCOLATTRIBUTE = 6;

        // 3.8
        /// <summary>SQLCancelHandle</summary>
        internal const int SQL_API_SQLCANCELHANDLE = 1022;

        /// <summary>SQLAllocHandleStd</summary>
        internal const int SQL_API_SQLALLOCHANDLESTD = 73;

        /// <summary>SQLBulkOperations</summary>
        internal const int SQL_API_SQLBULKOPERATIONS = 24;

        /// <summary>SQLBindParameter</summary>
        internal const int SQL_API_SQLBINDPARAMETER = 72;

        /// <summary>SQLBrowseConnect</summary>
        internal const int SQL_API_SQLBROWSECONNECT = 55;

        /// <summary>SQLColAttributes</summary>
        internal const int SQL_API_SQLCOLATTRIBUTES = 6;

        /// <summary>SQLColumnPrivileges</summary>
        internal const int SQL_API_SQLCOLUMNPRIVILEGES = 56;

        /// <summary>SQLDescribeParam</summary>
        internal const int SQL_API_SQLDESCRIBEPARAM = 58;

        /// <summary>SQLDriverConnect</summary>
        internal const int SQL_API_SQLDRIVERCONNECT = 41;

        /// <summary>SQLDrivers</summary>
        internal const int SQL_API_SQLDRIVERS = 71;

        /// <summary>SQLExtendedFetch</summary>
        internal const int SQL_API_SQLEXTENDEDFETCH = 59;

        /// <summary>SQLForeignKeys</summary>
        internal const int SQL_API_SQLFOREIGNKEYS = 60;

        /// <summary>SQLMoreResults</summary>
        internal const int SQL_API_SQLMORERESULTS = 61;

        /// <summary>SQLNativeSql</summary>
        internal const int SQL_API_SQLNATIVESQL = 62;

        /// <summary>SQLNumParams</summary>
        internal const int SQL_API_SQLNUMPARAMS = 63;

        /// <summary>SQLParamOptions</summary>
        internal const int SQL_API_SQLPARAMOPTIONS = 64;

        /// <summary>SQLPrimaryKeys</summary>
        internal const int SQL_API_SQLPRIMARYKEYS = 65;

        /// <summary>SQLProcedureColumns</summary>
        internal const int SQL_API_SQLPROCEDURECOLUMNS = 66;

        /// <summary>SQLProcedures</summary>
        internal const int SQL_API_SQLPROCEDURES = 67;

        /// <summary>SQLSetPos</summary>
        internal const int SQL_API_SQLSETPOS = 68;

        /// <summary>SQLSetScrollOptions</summary>
        internal const int SQL_API_SQLSETSCROLLOPTIONS = 69;

        /// <summary>SQLTablePrivileges</summary>
        internal const int SQL_API_SQLTABLEPRIVILEGES = 70;

        /// <summary>SQL_ATTR_ODBC_VERSION</summary>
        internal const int SQL_ATTR_ODBC_VERSION = 200;

        #endregion SQLGetInfo - ODBC function conformance

        #region SQLAllocHandle values

        // SQLAllocHandle values

        /// <summary>SQL_HANDLE_ENV</summary>
        internal const int SQL_HANDLE_ENV = 1;

        /// <summary>SQL_HANDLE_DBC</summary>
        internal const int SQL_HANDLE_DBC = 2;

        /// <summary>SQL_HANDLE_STMT</summary>
        internal const int SQL_HANDLE_STMT = 3;

        /// <summary>SQL_HANDLE_DESC</summary>
        internal const int SQL_HANDLE_DESC = 4;

        #endregion SQLAllocHandle values

        #region Statement attributes

        // Statement options and attributes
        private const int SQL_QUERY_TIMEOUT = 0x00000000;
        /// <summary>
        /// The private option codes 0 to 14 are the source values for the SQL_ATTR_* aliases
        /// further down. Private members are readable only inside this class, so other code reaches
        /// these values through the SQL_ATTR_* names. The exceptions are SQL_ROWSET_SIZE and
        /// SQL_GET_BOOKMARK, which are internal.
        /// </summary>
        private const int SQL_MAX_ROWS = 0x00000001;
        /// <summary>
        /// Value 2 feeds SQL_ATTR_NOSCAN, so both names send the same identifier.
        /// </summary>
        private const int SQL_NOSCAN = 0x00000002;
        /// <summary>
        /// Value 3 feeds SQL_ATTR_MAX_LENGTH.
        /// </summary>
        private const int SQL_MAX_LENGTH = 0x00000003;
        /// <summary>
        /// The sequence jumps from 3 to 5 here. Code 4 has no private option name;
        /// SQL_ATTR_ASYNC_ENABLE below uses 4 as a literal instead.
        /// </summary>
        private const int SQL_BIND_TYPE = 0x00000005;
        /// <summary>
        /// Value 6 feeds SQL_ATTR_CURSOR_TYPE.
        /// </summary>
        private const int SQL_CURSOR_TYPE = 0x00000006;
        /// <summary>
        /// Value 7 feeds SQL_ATTR_CONCURRENCY.
        /// </summary>
        private const int SQL_CONCURRENCY = 0x00000007;
        /// <summary>
        /// Value 8 feeds SQL_ATTR_KEYSET_SIZE.
        /// </summary>
        private const int SQL_KEYSET_SIZE = 0x00000008;
        /// <summary>
        /// Value 9 is one of the two option codes that no SQL_ATTR_* member aliases, and it is
        /// internal so callers can use it directly. SQL_ATTR_ROW_ARRAY_SIZE below is a separate
        /// identifier, 27, so the two numbers are not interchangeable.
        /// </summary>
        internal const int SQL_ROWSET_SIZE = 0x00000009;
        /// <summary>
        /// Value 10 feeds SQL_ATTR_SIMULATE_CURSOR.
        /// </summary>
        private const int SQL_SIMULATE_CURSOR = 0x0000000A;
        /// <summary>
        /// Value 11 feeds SQL_ATTR_RETRIEVE_DATA.
        /// </summary>
        private const int SQL_RETRIEVE_DATA = 0x0000000B;
        /// <summary>
        /// Value 12 feeds SQL_ATTR_USE_BOOKMARKS. The values for that attribute are the ulong
        /// SQL_UB_* constants further down.
        /// </summary>
        private const int SQL_USE_BOOKMARKS = 0x0000000C;
        /// <summary>
        /// Value 13 is, like SQL_ROWSET_SIZE, internal and has no SQL_ATTR_* alias. The SQL_ATTR_*
        /// identifiers below cover 0 through 27 and skip exactly 9 and 13.
        /// </summary>
        internal const int SQL_GET_BOOKMARK = 0x0000000D;      //      GetStmtOption Only
        /// <summary>
        /// Value 14 is the highest option code. It feeds SQL_ATTR_ROW_NUMBER, and the attribute
        /// literals below resume at 15.
        /// </summary>
        private const int SQL_ROW_NUMBER = 0x0000000E;      //      GetStmtOption Only

        /// <summary>
        /// The literal 4 fills the gap in the option codes above. The other literals run from 15 to
        /// 27, straight after the highest option code, 14. As a result no two SQL_ATTR_*
        /// identifiers here share a number.
        /// </summary>
        internal const int SQL_ATTR_ASYNC_ENABLE = 4;
        /// <summary>
        /// This resolves to 7. Each SQL_ATTR_* that names an option above carries exactly that
        /// option's number, so the identifier sent to the driver is the same whichever of the two
        /// names a caller uses.
        /// </summary>
        internal const int SQL_ATTR_CONCURRENCY = SQL_CONCURRENCY;
        /// <summary>
        /// This resolves to 6, through the private SQL_CURSOR_TYPE.
        /// </summary>
        internal const int SQL_ATTR_CURSOR_TYPE = SQL_CURSOR_TYPE;
        /// <summary>
        /// The first of the new literal identifiers, 15, one above the highest option code.
        /// </summary>
        internal const int SQL_ATTR_ENABLE_AUTO_IPD = 15;
        /// <summary>
        /// Value 16. It is a _PTR identifier, so what is set through it is an address rather than a
        /// plain number.
        /// </summary>
        internal const int SQL_ATTR_FETCH_BOOKMARK_PTR = 16;
        /// <summary>
        /// This resolves to 8, through SQL_KEYSET_SIZE.
        /// </summary>
        internal const int SQL_ATTR_KEYSET_SIZE = SQL_KEYSET_SIZE;
        /// <summary>
        /// This resolves to 3, through SQL_MAX_LENGTH.
        /// </summary>
        internal const int SQL_ATTR_MAX_LENGTH = SQL_MAX_LENGTH;
        /// <summary>
        /// This resolves to 1, through SQL_MAX_ROWS.
        /// </summary>
        internal const int SQL_ATTR_MAX_ROWS = SQL_MAX_ROWS;
        /// <summary>
        /// This resolves to 2, through SQL_NOSCAN.
        /// </summary>
        internal const int SQL_ATTR_NOSCAN = SQL_NOSCAN;
        /// <summary>
        /// Codes 17 to 22 form a consecutive parameter-array group: bind offset pointer, bind type,
        /// operation pointer, status pointer, processed-count pointer and set size.
        /// </summary>
        internal const int SQL_ATTR_PARAM_BIND_OFFSET_PTR = 17;
        internal const int SQL_ATTR_PARAM_BIND_TYPE = 18;
        internal const int SQL_ATTR_PARAM_OPERATION_PTR = 19;
        /// <summary>
        /// Value 20, the parameter status pointer. It is one of the four pointer-valued members of
        /// the 17 to 22 group.
        /// </summary>
        internal const int SQL_ATTR_PARAM_STATUS_PTR = 20;
        internal const int SQL_ATTR_PARAMS_PROCESSED_PTR = 21;
        /// <summary>
        /// Value 22, the last of the parameter-array group. SQL_DESC_BASE_COLUMN_NAME further down
        /// is also 22, but it belongs to the descriptor field calls, not the statement attribute
        /// calls.
        /// </summary>
        internal const int SQL_ATTR_PARAMSET_SIZE = 22;
        /// <summary>
        /// This resolves to 0. A zero attribute identifier is therefore a real request here, and
        /// code that stores attribute identifiers cannot use 0 as a marker for "none".
        /// </summary>
        internal const int SQL_ATTR_QUERY_TIMEOUT = SQL_QUERY_TIMEOUT;
        /// <summary>
        /// This resolves to 11, through SQL_RETRIEVE_DATA.
        /// </summary>
        internal const int SQL_ATTR_RETRIEVE_DATA = SQL_RETRIEVE_DATA;
        /// <summary>
        /// Value 23 starts the row-side group, 23 to 27, which mirrors the parameter-side offset,
        /// operation and status pointers.
        /// </summary>
        internal const int SQL_ATTR_ROW_BIND_OFFSET_PTR = 23;
        /// <summary>
        /// This resolves to 5, not 18. The row bind type reuses the older option code, while its
        /// parameter counterpart, SQL_ATTR_PARAM_BIND_TYPE, is the new literal 18.
        /// </summary>
        internal const int SQL_ATTR_ROW_BIND_TYPE = SQL_BIND_TYPE;
        /// <summary>
        /// This resolves to 14, through the private SQL_ROW_NUMBER.
        /// </summary>
        internal const int SQL_ATTR_ROW_NUMBER = SQL_ROW_NUMBER; /* GetStmtAttr */
        /// <summary>
        /// Value 24, the row operation pointer, which pairs with SQL_ATTR_PARAM_OPERATION_PTR at
        /// 19.
        /// </summary>
        internal const int SQL_ATTR_ROW_OPERATION_PTR = 24;
        /// <summary>
        /// Value 25, the row status pointer, which pairs with SQL_ATTR_PARAM_STATUS_PTR at 20.
        /// </summary>
        internal const int SQL_ATTR_ROW_STATUS_PTR = 25;
        /// <summary>
        /// Value 26, the rows-fetched pointer, which pairs with SQL_ATTR_PARAMS_PROCESSED_PTR at
        /// 21.
        /// </summary>
        internal const int SQL_ATTR_ROWS_FETCHED_PTR = 26;
        /// <summary>
        /// Value 27, the highest statement attribute identifier here. It is distinct from
        /// SQL_ROWSET_SIZE, 9.
        /// </summary>
        internal const int SQL_ATTR_ROW_ARRAY_SIZE = 27;
        /// <summary>
        /// This resolves to 10, through SQL_SIMULATE_CURSOR.
        /// </summary>
        internal const int SQL_ATTR_SIMULATE_CURSOR = SQL_SIMULATE_CURSOR;
        /// <summary>
        /// This resolves to 12. The values set for it come from the SQL_UB_* group, which is typed
        /// ulong rather than int.
        /// </summary>
        internal const int SQL_ATTR_USE_BOOKMARKS = SQL_USE_BOOKMARKS;

        #endregion Statement attributes

        #region C data type to SQL data type mapping

        // C data type to SQL data type mapping

        internal const int SQL_C_TCHAR            = (SQL_UNICODE == SQL_C_WCHAR) ? SQL_C_WCHAR : SQL_C_CHAR;
        /// <summary>
        /// The C codes for the basic types are the SQL type codes themselves, so SQL_C_CHAR is 1.
        /// In the SQL_C_TCHAR line above, SQL_UNICODE == SQL_C_WCHAR compares -8 with -8, which is
        /// true, so SQL_C_TCHAR resolves to SQL_C_WCHAR, -8, and not to this narrow code.
        /// </summary>
        internal const int SQL_C_CHAR             = SQL_CHAR;        /* CHAR, VARCHAR, DECIMAL, NUMERIC        */
        /// <summary>
        /// This resolves to 4. The signed and unsigned 32-bit C codes below are built from this
        /// value by adding SQL_SIGNED_OFFSET or SQL_UNSIGNED_OFFSET.
        /// </summary>
        internal const int SQL_C_LONG             = SQL_INTEGER;     /* INTEGER                      */
        /// <summary>
        /// This resolves to 5, the base for SQL_C_SSHORT and SQL_C_USHORT.
        /// </summary>
        internal const int SQL_C_SHORT            = SQL_SMALLINT;    /* SMALLINT                     */
        /// <summary>
        /// This resolves to SQL_REAL, 7, not SQL_FLOAT, 6. The single-precision C type is paired
        /// with the REAL SQL type.
        /// </summary>
        internal const int SQL_C_FLOAT            = SQL_REAL;        /* REAL                       */
        /// <summary>
        /// This resolves to 8. SQL_FLOAT, 6, has no C code of its own in this class.
        /// </summary>
        internal const int SQL_C_DOUBLE           = SQL_DOUBLE;      /* FLOAT, DOUBLE                  */
        /// <summary>
        /// This resolves to 2. SQL_DECIMAL, 3, has no separate C code here.
        /// </summary>
        internal const int SQL_C_NUMERIC          = SQL_NUMERIC;
        /// <summary>
        /// Value 99 is a literal and is not tied to any SQL type. SQL_NEED_DATA is also 99, but
        /// that is a function result code and is never compared against C type codes.
        /// </summary>
        internal const int SQL_C_DEFAULT          = 99;
        /// <summary>
        /// This offset is added to a base type code to get its signed C variant. For example,
        /// SQL_C_LONG 4 + (-20) gives SQL_C_SLONG -16.
        /// </summary>
        internal const int SQL_SIGNED_OFFSET      = (-20);
        /// <summary>
        /// This offset gives the unsigned C variant. For example, 4 + (-22) gives SQL_C_ULONG -18.
        /// Because the two offsets differ by 2, the signed and unsigned codes for the same base are
        /// always two apart.
        /// </summary>
        internal const int SQL_UNSIGNED_OFFSET    = (-22);

        // C datetime type to SQL datetime type mapping

        /// <summary>
        /// Maps to ODBC SQL_TYPE_DATE
        /// </summary>
        internal const int SQL_C_TYPE_DATE = SQL_TYPE_DATE;
        /// <summary>
        /// Maps to ODBC SQL_TYPE_TIME
        /// </summary>
        internal const int SQL_C_TYPE_TIME = SQL_TYPE_TIME;
        /// <summary>
        /// Maps to ODBC SQL_TYPE_TIMESTAMP
        /// </summary>
        internal const int SQL_C_TYPE_TIMESTAMP = SQL_TYPE_TIMESTAMP;

        // C interval type to SQL interval type mapping

        internal const int  SQL_C_INTERVAL_YEAR   = SQL_INTERVAL_YEAR;
        /// <summary>
        /// Each C interval code equals its SQL interval code, which is 100 plus the matching
        /// SQL_CODE_* value. For month that is 100 + 2 = 102.
        /// </summary>
        internal const int  SQL_C_INTERVAL_MONTH  = SQL_INTERVAL_MONTH;
        /// <summary>
        /// This resolves to 100 + SQL_CODE_DAY 3 = 103.
        /// </summary>
        internal const int  SQL_C_INTERVAL_DAY    = SQL_INTERVAL_DAY;
        /// <summary>
        /// This resolves to 104.
        /// </summary>
        internal const int  SQL_C_INTERVAL_HOUR   = SQL_INTERVAL_HOUR;
        /// <summary>
        /// This resolves to 105.
        /// </summary>
        internal const int  SQL_C_INTERVAL_MINUTE = SQL_INTERVAL_MINUTE;
        /// <summary>
        /// This resolves to 106, the last of the single-field intervals, which run from 101 to 106.
        /// </summary>
        internal const int  SQL_C_INTERVAL_SECOND = SQL_INTERVAL_SECOND;
        /// <summary>
        /// This resolves to 107. The two-field intervals start here and run to 113.
        /// </summary>
        internal const int  SQL_C_INTERVAL_YEAR_TO_MONTH    = SQL_INTERVAL_YEAR_TO_MONTH;
        internal const int  SQL_C_INTERVAL_DAY_TO_HOUR      = SQL_INTERVAL_DAY_TO_HOUR;
        internal const int  SQL_C_INTERVAL_DAY_TO_MINUTE    = SQL_INTERVAL_DAY_TO_MINUTE;
        /// <summary>
        /// This resolves to 100 + 10 = 110.
        /// </summary>
        internal const int  SQL_C_INTERVAL_DAY_TO_SECOND    = SQL_INTERVAL_DAY_TO_SECOND;
        internal const int  SQL_C_INTERVAL_HOUR_TO_MINUTE   = SQL_INTERVAL_HOUR_TO_MINUTE;
        internal const int  SQL_C_INTERVAL_HOUR_TO_SECOND   = SQL_INTERVAL_HOUR_TO_SECOND;
        /// <summary>
        /// This resolves to 113, the top of the 101 to 113 interval range. None of these values
        /// collides with the datetime codes 91 to 93.
        /// </summary>
        internal const int  SQL_C_INTERVAL_MINUTE_TO_SECOND = SQL_INTERVAL_MINUTE_TO_SECOND;

        // C BIT and BIGINT type mapping
        internal const int SQL_C_BINARY = SQL_BINARY;
        /// <summary>
        /// Both SQL_C_BIT, -7, and SQL_C_BINARY above, -2, are plain aliases with no offset
        /// applied.
        /// </summary>
        internal const int SQL_C_BIT = SQL_BIT;
        
        /// <summary>
        /// SQL_BIGINT -5 + SQL_SIGNED_OFFSET -20 gives -25.
        /// </summary>
        internal const int SQL_C_SBIGINT = (SQL_BIGINT+SQL_SIGNED_OFFSET);  /* SIGNED BIGINT */
        /// <summary>
        /// -5 + -22 gives -27.
        /// </summary>
        internal const int SQL_C_UBIGINT = (SQL_BIGINT+SQL_UNSIGNED_OFFSET);  /* UNSIGNED BIGINT  */

        // C TINYINT type mapping
        internal const int SQL_C_TINYINT = SQL_TINYINT;
        /// <summary>
        /// This is built from SQL_C_LONG rather than SQL_INTEGER; both are 4, so the result is 4 -
        /// 20 = -16.
        /// </summary>
        internal const int SQL_C_SLONG = (SQL_C_LONG+SQL_SIGNED_OFFSET); /* SIGNED INTEGER  */
        /// <summary>
        /// 5 - 20 gives -15.
        /// </summary>
        internal const int SQL_C_SSHORT = (SQL_C_SHORT+SQL_SIGNED_OFFSET);  /* SIGNED SMALLINT */
        /// <summary>
        /// The tinyint base is already negative: -6 - 20 gives -26.
        /// </summary>
        internal const int SQL_C_STINYINT = (SQL_TINYINT+SQL_SIGNED_OFFSET);  /* SIGNED TINYINT  */
        /// <summary>
        /// 4 - 22 gives -18.
        /// </summary>
        internal const int SQL_C_ULONG = (SQL_C_LONG+SQL_UNSIGNED_OFFSET);  /* UNSIGNED INTEGER  */
        /// <summary>
        /// 5 - 22 gives -17.
        /// </summary>
        internal const int SQL_C_USHORT = (SQL_C_SHORT+SQL_UNSIGNED_OFFSET);  /* UNSIGNED SMALLINT */
        /// <summary>
        /// -6 - 22 gives -28. The eight offset codes, -15 to -18 and -25 to -28, are all distinct
        /// and do not collide with any plain type code in this class.
        /// </summary>
        internal const int SQL_C_UTINYINT = (SQL_TINYINT+SQL_UNSIGNED_OFFSET);  /* UNSIGNED TINYINT  */
        /// <summary>
        /// This resolves to -11, a plain alias of SQL_GUID.
        /// </summary>
        internal const int SQL_C_GUID = SQL_GUID;
        #endregion C data type to SQL data type mapping

        #region SQLGetInfo - SQL_CATALOG_LOCATION and SQL_CORRELATION_NAME

        // SQLGetInfo - SQL_CATALOG_LOCATION
        /// <summary>SQL_CL_START</summary>
        internal const int SQL_CL_START = 1;
        /// <summary>SQL_CL_END</summary>
        internal const int SQL_CL_END = 2;

        // SQLGetInfo - SQL_CORRELATION_NAME
        /// <summary>SQL_CN_NONE</summary>
        internal const int SQL_CN_NONE = 0;
        /// <summary>SQL_CN_DIFFERENT</summary>
        internal const int SQL_CN_DIFFERENT = 1;
        /// <summary>SQL_CN_ANY</summary>
        internal const int SQL_CN_ANY = 2;

        #endregion SQLGetInfo - SQL_CATALOG_LOCATION and SQL_CORRELATION_NAME

        #region SQLColAttributes - defines (SQL_COLUMN_*)

        // SQLColAttributes - column identifiers
        /// <summary>SQL_COLUMN_COUNT</summary>
        internal const int SQL_COLUMN_COUNT = 0;
        /// <summary>SQL_COLUMN_NAME</summary>
        internal const int SQL_COLUMN_NAME = 1;
        /// <summary>SQL_COLUMN_TYPE</summary>
        internal const int SQL_COLUMN_TYPE = 2;
        /// <summary>SQL_COLUMN_LENGTH</summary>
        internal const int SQL_COLUMN_LENGTH = 3;
        /// <summary>SQL_COLUMN_PRECISION</summary>
        internal const int SQL_COLUMN_PRECISION = 4;
        /// <summary>SQL_COLUMN_SCALE</summary>
        internal const int SQL_COLUMN_SCALE = 5;
        /// <summary>SQL_COLUMN_DISPLAY_SIZE</summary>
        internal const int SQL_COLUMN_DISPLAY_SIZE = 6;
        /// <summary>SQL_COLUMN_NULLABLE</summary>
        internal const int SQL_COLUMN_NULLABLE = 7;
        /// <summary>SQL_COLUMN_UNSIGNED</summary>
        internal const int SQL_COLUMN_UNSIGNED = 8;
        /// <summary>SQL_COLUMN_MONEY</summary>
        internal const int SQL_COLUMN_MONEY = 9;
        /// <summary>SQL_COLUMN_UPDATABLE</summary>
        internal const int SQL_COLUMN_UPDATABLE = 10;
        /// <summary>SQL_COLUMN_AUTO_INCREMENT</summary>
        internal const int SQL_COLUMN_AUTO_INCREMENT = 11;
        /// <summary>SQL_COLUMN_CASE_SENSITIVE</summary>
        internal const int SQL_COLUMN_CASE_SENSITIVE = 12;
        /// <summary>SQL_COLUMN_SEARCHABLE</summary>
        internal const int SQL_COLUMN_SEARCHABLE = 13;
        /// <summary>SQL_COLUMN_TYPE_NAME</summary>
        internal const int SQL_COLUMN_TYPE_NAME = 14;
        /// <summary>SQL_COLUMN_TABLE_NAME</summary>
        internal const int SQL_COLUMN_TABLE_NAME = 15;
        /// <summary>SQL_COLUMN_OWNER_NAME</summary>
        internal const int SQL_COLUMN_OWNER_NAME = 16;
        /// <summary>SQL_COLUMN_QUALIFIER_NAME</summary>
        internal const int SQL_COLUMN_QUALIFIER_NAME = 17;
        /// <summary>SQL_COLUMN_LABEL</summary>
        internal const int SQL_COLUMN_LABEL = 18;

        #endregion SQLColAttributes - defines (SQL_COLUMN_*)

        #region SQLGetInfo - conversion functions

        // SQLGetInfo - conversion functions
        /// <summary>SQL_CVT_CHAR</summary>
        internal const int SQL_CVT_CHAR = 0x0000001;
        /// <summary>SQL_CVT_NUMERIC</summary>
        internal const int SQL_CVT_NUMERIC = 0x0000002;
        /// <summary>SQL_CVT_DECIMAL</summary>
        internal const int SQL_CVT_DECIMAL = 0x0000004;
        /// <summary>SQL_CVT_INTEGER</summary>
        internal const int SQL_CVT_INTEGER = 0x0000008;
        /// <summary>SQL_CVT_SMALLINT</summary>
        internal const int SQL_CVT_SMALLINT = 0x0000010;
        /// <summary>SQL_CVT_FLOAT</summary>
        internal const int SQL_CVT_FLOAT = 0x0000020;
        /// <summary>SQL_CVT_REAL</summary>
        internal const int SQL_CVT_REAL = 0x0000040;
        /// <summary>SQL_CVT_DOUBLE</summary>
        internal const int SQL_CVT_DOUBLE = 0x0000080;
        /// <summary>SQL_CVT_VARCHAR</summary>
        internal const int SQL_CVT_VARCHAR = 0x0000100;
        /// <summary>SQL_CVT_LONGVARCHAR</summary>
        internal const int SQL_CVT_LONGVARCHAR = 0x0000200;
        /// <summary>SQL_CVT_BINARY</summary>
        internal const int SQL_CVT_BINARY = 0x0000400;
        /// <summary>SQL_CVT_VARBINARY</summary>
        internal const int SQL_CVT_VARBINARY = 0x0000800;
        /// <summary>SQL_CVT_BIT</summary>
        internal const int SQL_CVT_BIT = 0x0001000;
        /// <summary>SQL_CVT_TINYINT</summary>
        internal const int SQL_CVT_TINYINT = 0x0002000;
        /// <summary>SQL_CVT_BIGINT</summary>
        internal const int SQL_CVT_BIGINT = 0x0004000;
        /// <summary>SQL_CVT_DATE</summary>
        internal const int SQL_CVT_DATE = 0x0008000;
        /// <summary>SQL_CVT_TIME</summary>
        internal const int SQL_CVT_TIME = 0x0010000;
        /// <summary>SQL_CVT_TIMESTAMP</summary>
        internal const int SQL_CVT_TIMESTAMP = 0x0020000;
        /// <summary>SQL_CVT_LONGVARBINARY</summary>
        internal const int SQL_CVT_LONGVARBINARY = 0x0040000;
        /// <summary>SQL_CVT_INTERVAL_YEAR_MONTH</summary>
        internal const int SQL_CVT_INTERVAL_YEAR_MONTH = 0x0080000;
        /// <summary>SQL_CVT_INTERVAL_DAY_TIME</summary>
        internal const int SQL_CVT_INTERVAL_DAY_TIME   = 0x0100000;
        /// <summary>SQL_CVT_WCHAR</summary>
        internal const int SQL_CVT_WCHAR       = 0x00200000;
        /// <summary>SQL_CVT_WLONGVARCHAR</summary>
        internal const int SQL_CVT_WLONGVARCHAR= 0x00400000;
        /// <summary>SQL_CVT_WVARCHAR</summary>
        internal const int SQL_CVT_WVARCHAR    = 0x00800000;
        /// <summary>SQL_CVT_GUID</summary>
        internal const int SQL_CVT_GUID        = 0x01000000;

        #endregion SQLGetInfo - conversion functions

        #region SQLGetInfo - SQL_QUALIFIER_USAGE

        /// <summary>
        /// The SQL_QU_* values are single bits, so a mask returned by SQLGetInfo is tested with
        /// &amp;. For example, 9 means DML_STATEMENTS | INDEX_DEFINITION. The same five values
        /// appear under the SQL_OU_*, SQL_SU_* and SQL_CU_* names.
        /// </summary>
        private const int SQL_QU_DML_STATEMENTS       =   1;
        private const int SQL_QU_PROCEDURE_INVOCATION =   2;
        private const int SQL_QU_TABLE_DEFINITION     =   4;
        private const int SQL_QU_INDEX_DEFINITION     =   8;
        /// <summary>
        /// Value 16 is the highest bit, so all five flags together make 31.
        /// </summary>
        private const int SQL_QU_PRIVILEGE_DEFINITION =  16;

        #endregion SQLGetInfo - SQL_QUALIFIER_USAGE

        #region SQLGetDescField

        // SQLGetDescField
        /// <summary>
        /// Maps to ODBC SQL_DESC_COUNT
        /// </summary>
        internal const int SQL_DESC_COUNT = 1001;

        /// <summary>
        /// The record field identifiers continue one by one from SQL_DESC_COUNT at 1001 up to 1013,
        /// then jump to 1099 for SQL_DESC_ALLOC_TYPE.
        /// </summary>
        internal const int SQL_DESC_TYPE = 1002;

        /// <summary>
        /// Value 1003. SQL_COLUMN_LENGTH is 3, so the older column-attribute number and this
        /// descriptor number are different requests.
        /// </summary>
        internal const int SQL_DESC_LENGTH = 1003;

        /// <summary>
        /// Value 1004, an address-valued field. SQL_DESC_OCTET_LENGTH at 1013 is the plain-number
        /// field with the related name.
        /// </summary>
        internal const int SQL_DESC_OCTET_LENGTH_PTR = 1004;

        /// <summary>
        /// Value 1005, which is different from SQL_COLUMN_PRECISION, 4.
        /// </summary>
        internal const int SQL_DESC_PRECISION = 1005;

        /// <summary>
        /// Value 1006, which is different from SQL_COLUMN_SCALE, 5.
        /// </summary>
        internal const int SQL_DESC_SCALE = 1006;

        /// <summary>
        /// For an interval column, the SQL_INTERVAL_* type is 100 plus the SQL_CODE_* value read
        /// here. For example, code 3 matches SQL_INTERVAL_DAY, 103.
        /// </summary>
        internal const int SQL_DESC_DATETIME_INTERVAL_CODE = 1007;

        /// <summary>
        /// Value 1008. The values read through it match the SQL_NULLABILITY group: 0, 1 or 2.
        /// </summary>
        internal const int SQL_DESC_NULLABLE = 1008;

        /// <summary>
        /// Value 1009, an address-valued field. The length and indicator specials such as
        /// SQL_NULL_DATA, -1, are long-typed.
        /// </summary>
        internal const int SQL_DESC_INDICATOR_PTR = 1009;

        /// <summary>
        /// Value 1010, the record's data address.
        /// </summary>
        internal const int SQL_DESC_DATA_PTR = 1010;

        /// <summary>
        /// Value 1011, which is different from SQL_COLUMN_NAME, 1.
        /// </summary>
        internal const int SQL_DESC_NAME = 1011;

        /// <summary>
        /// Value 1012.
        /// </summary>
        internal const int SQL_DESC_UNNAMED = 1012;

        /// <summary>
        /// Value 1013, the last of the consecutive record fields.
        /// </summary>
        internal const int SQL_DESC_OCTET_LENGTH = 1013;

        /// <summary>
        /// Value 1099 stands apart from the 1001 to 1013 run.
        /// </summary>
        internal const int SQL_DESC_ALLOC_TYPE = 1099;

        // Header fields

        internal const int SQL_DESC_ARRAY_SIZE = 20;
        /// <summary>
        /// Header fields 20 and 21 sit just above the SQL_COLUMN_* range, which ends at 18, so they
        /// have no older counterpart.
        /// </summary>
        internal const int SQL_DESC_ARRAY_STATUS_PTR = 21;

        /// <summary>
        /// The lower descriptor identifiers reuse SQL_COLUMN_* numbers. This one, 11, equals
        /// SQL_COLUMN_AUTO_INCREMENT.
        /// </summary>
        internal const int SQL_DESC_AUTO_UNIQUE_VALUE     = 11;
        /// <summary>
        /// Values 22 and 23 are new identifiers with no SQL_COLUMN_* equivalent.
        /// </summary>
        internal const int SQL_DESC_BASE_COLUMN_NAME      = 22;
        internal const int SQL_DESC_BASE_TABLE_NAME       = 23;
        /// <summary>
        /// Values 24 and 25 are header fields for array binding. They sit beside the 20 and 21
        /// array fields above.
        /// </summary>
        internal const int SQL_DESC_BIND_OFFSET_PTR       = 24;
        internal const int SQL_DESC_BIND_TYPE             = 25;
        /// <summary>
        /// Value 12, which equals SQL_COLUMN_CASE_SENSITIVE.
        /// </summary>
        internal const int SQL_DESC_CASE_SENSITIVE        = 12;
        /// <summary>
        /// Value 17, which equals SQL_COLUMN_QUALIFIER_NAME under a different name.
        /// </summary>
        internal const int SQL_DESC_CATALOG_NAME          = 17;
        /// <summary>
        /// Value 2, which equals SQL_COLUMN_TYPE. It is separate from SQL_DESC_TYPE, 1002.
        /// </summary>
        internal const int SQL_DESC_CONCISE_TYPE          = 2;


        /// <summary>
        /// Value 26 is the first of the new identifiers 26 to 35, none of which has an SQL_COLUMN_*
        /// counterpart.
        /// </summary>
        internal const int SQL_DESC_DATETIME_INTERVAL_PRECISION = 26;

        /// <summary>
        /// Value 6, which equals SQL_COLUMN_DISPLAY_SIZE.
        /// </summary>
        internal const int SQL_DESC_DISPLAY_SIZE          = 6;
        /// <summary>
        /// Value 9, which equals SQL_COLUMN_MONEY under a different name.
        /// </summary>
        internal const int SQL_DESC_FIXED_PREC_SCALE      = 9;
        /// <summary>
        /// Value 18, which equals SQL_COLUMN_LABEL, the highest of the SQL_COLUMN_* codes.
        /// </summary>
        internal const int SQL_DESC_LABEL                 = 18;
        /// <summary>
        /// Values 27 and 28 form the literal prefix and suffix pair.
        /// </summary>
        internal const int SQL_DESC_LITERAL_PREFIX        = 27;
        internal const int SQL_DESC_LITERAL_SUFFIX        = 28;
        /// <summary>
        /// Value 29.
        /// </summary>
        internal const int SQL_DESC_LOCAL_TYPE_NAME       = 29;
        /// <summary>
        /// Values 30 and 31 form the maximum and minimum scale pair.
        /// </summary>
        internal const int SQL_DESC_MAXIMUM_SCALE         = 30;
        internal const int SQL_DESC_MINIMUM_SCALE         = 31;
        /// <summary>
        /// Value 32.
        /// </summary>
        internal const int SQL_DESC_NUM_PREC_RADIX        = 32;
        /// <summary>
        /// Value 33. The values read through it are the SQL_PARAM_* direction codes further down.
        /// </summary>
        internal const int SQL_DESC_PARAMETER_TYPE        = 33;
        /// <summary>
        /// Value 34, an address-valued header field.
        /// </summary>
        internal const int SQL_DESC_ROWS_PROCESSED_PTR    = 34;
        /// <summary>
        /// Value 35, the highest descriptor header identifier here.
        /// </summary>
        internal const int SQL_DESC_ROWVER                = 35;
        /// <summary>
        /// Value 16, which equals SQL_COLUMN_OWNER_NAME under a different name.
        /// </summary>
        internal const int SQL_DESC_SCHEMA_NAME           = 16;
        /// <summary>
        /// Value 13, which equals SQL_COLUMN_SEARCHABLE. The values read match the SQL_PREDICATE
        /// group, 0 to 3.
        /// </summary>
        internal const int SQL_DESC_SEARCHABLE            = 13;
        /// <summary>
        /// Values 14 and 15 equal SQL_COLUMN_TYPE_NAME and SQL_COLUMN_TABLE_NAME.
        /// </summary>
        internal const int SQL_DESC_TYPE_NAME             = 14;
        internal const int SQL_DESC_TABLE_NAME            = 15;
        /// <summary>
        /// Value 8, which equals SQL_COLUMN_UNSIGNED.
        /// </summary>
        internal const int SQL_DESC_UNSIGNED              = 8;
        /// <summary>
        /// Value 10, which equals SQL_COLUMN_UPDATABLE. The SQL_COLUMN_* codes 1, 3, 4, 5 and 7
        /// have no same-numbered field here; name, length, precision, scale and nullability use the
        /// 1011, 1003, 1005, 1006 and 1008 record codes instead.
        /// </summary>
        internal const int SQL_DESC_UPDATABLE             = 10;

        #endregion SQLGetDescField

        #region SQLDriverConnect

        // SQLDriverConnect
        /// <summary>
        /// Maps to ODBC SQL_DRIVER_NOPROMPT
        /// </summary>
        internal const int SQL_DRIVER_NOPROMPT = 0;
        /// <summary>
        /// Maps to ODBC SQL_DRIVER_COMPLETE
        /// </summary>
        internal const int SQL_DRIVER_COMPLETE = 1;
        /// <summary>
        /// Maps to ODBC SQL_DRIVER_PROMPT
        /// </summary>
        internal const int SQL_DRIVER_PROMPT = 2;
        /// <summary>
        /// Maps to ODBC SQL_DRIVER_COMPLETE_REQUIRED
        /// </summary>
        internal const int SQL_DRIVER_COMPLETE_REQUIRED = 3;

        #endregion SQLDriverConnect

        #region SQLFetchScroll
        // SQLFetchScroll fFetchType constants

        /// <summary>
        /// Maps to ODBC SQL_FETCH_NEXT
        /// </summary>
        internal const int SQL_FETCH_NEXT = 1;

        /// <summary>
        /// Maps to ODBC SQL_FETCH_FIRST
        /// </summary>
        internal const int SQL_FETCH_FIRST = 2;

        /// <summary>
        /// Maps to ODBC SQL_FETCH_FIRST_USER
        /// </summary>
        internal const int SQL_FETCH_FIRST_USER = 31;

        /// <summary>
        /// Maps to ODBC SQL_FETCH_FIRST_SYSTEM
        /// </summary>
        internal const int SQL_FETCH_FIRST_SYSTEM = 32;

        #endregion SQLFetchScroll

        #region SQLGetInfo - convert function (SQL_CONVERT_FUNCTIONS)

        // SQLGetInfo - convert function (SQL_CONVERT_FUNCTIONS)
        /// <summary>SQL_FN_CVT_CONVERT</summary>
        internal const int SQL_FN_CVT_CONVERT  = 0x00000001;
        /// <summary>SQL_FN_CVT_CAST</summary>
        internal const int SQL_FN_CVT_CAST     = 0x00000002;

        #endregion SQLGetInfo - convert function (SQL_CONVERT_FUNCTIONS)

        #region SQLGetInfo - numeric functions (SQL_NUMERIC_FUNCTIONS)

        // SQLGetInfo - numeric functions (SQL_NUMERIC_FUNCTIONS)
        /// <summary>SQL_FN_NUM_ABS</summary>
        internal const int SQL_FN_NUM_ABS      = 0x00000001;
        /// <summary>SQL_FN_NUM_ACOS</summary>
        internal const int SQL_FN_NUM_ACOS     = 0x00000002;
        /// <summary>SQL_FN_NUM_ASIN</summary>
        internal const int SQL_FN_NUM_ASIN     = 0x00000004;
        /// <summary>SQL_FN_NUM_ATAN</summary>
        internal const int SQL_FN_NUM_ATAN     = 0x00000008;
        /// <summary>SQL_FN_NUM_ATAN2</summary>
        internal const int SQL_FN_NUM_ATAN2    = 0x00000010;
        /// <summary>SQL_FN_NUM_CEILING</summary>
        internal const int SQL_FN_NUM_CEILING  = 0x00000020;
        /// <summary>SQL_FN_NUM_COS</summary>
        internal const int SQL_FN_NUM_COS      = 0x00000040;
        /// <summary>SQL_FN_NUM_COT</summary>
        internal const int SQL_FN_NUM_COT      = 0x00000080;
        /// <summary>SQL_FN_NUM_EXP</summary>
        internal const int SQL_FN_NUM_EXP      = 0x00000100;
        /// <summary>SQL_FN_NUM_FLOOR</summary>
        internal const int SQL_FN_NUM_FLOOR    = 0x00000200;
        /// <summary>SQL_FN_NUM_LOG</summary>
        internal const int SQL_FN_NUM_LOG      = 0x00000400;
        /// <summary>SQL_FN_NUM_MOD</summary>
        internal const int SQL_FN_NUM_MOD      = 0x00000800;
        /// <summary>SQL_FN_NUM_SIGN</summary>
        internal const int SQL_FN_NUM_SIGN     = 0x00001000;
        /// <summary>SQL_FN_NUM_SIN</summary>
        internal const int SQL_FN_NUM_SIN      = 0x00002000;
        /// <summary>SQL_FN_NUM_SQRT</summary>
        internal const int SQL_FN_NUM_SQRT     = 0x00004000;
        /// <summary>SQL_FN_NUM_TAN</summary>
        internal const int SQL_FN_NUM_TAN      = 0x00008000;
        /// <summary>SQL_FN_NUM_PI</summary>
        internal const int SQL_FN_NUM_PI       = 0x00010000;
        /// <summary>SQL_FN_NUM_RAND</summary>
        internal const int SQL_FN_NUM_RAND     = 0x00020000;
        /// <summary>SQL_FN_NUM_DEGREES</summary>
        internal const int SQL_FN_NUM_DEGREES  = 0x00040000;
        /// <summary>SQL_FN_NUM_LOG10</summary>
        internal const int SQL_FN_NUM_LOG10    = 0x00080000;
        /// <summary>SQL_FN_NUM_POWER</summary>
        internal const int SQL_FN_NUM_POWER    = 0x00100000;
        /// <summary>SQL_FN_NUM_RADIANS</summary>
        internal const int SQL_FN_NUM_RADIANS  = 0x00200000;
        /// <summary>SQL_FN_NUM_ROUND</summary>
        internal const int SQL_FN_NUM_ROUND    = 0x00400000;
        /// <summary>SQL_FN_NUM_TRUNCATE</summary>
        internal const int SQL_FN_NUM_TRUNCATE = 0x00800000;

        #endregion SQLGetInfo - numeric functions (SQL_NUMERIC_FUNCTIONS)

        #region SQLGetInfo - string functions (SQL_STRING_FUNCTIONS)

        // SQLGetInfo - string functions (SQL_STRING_FUNCTIONS)
        /// <summary>SQL_FN_STR_CONCAT</summary>
        internal const int SQL_FN_STR_CONCAT      = 0x00000001;
        /// <summary>SQL_FN_STR_INSERT</summary>
        internal const int SQL_FN_STR_INSERT      = 0x00000002;
        /// <summary>SQL_FN_STR_LEFT</summary>
        internal const int SQL_FN_STR_LEFT        = 0x00000004;
        /// <summary>SQL_FN_STR_LTRIM</summary>
        internal const int SQL_FN_STR_LTRIM       = 0x00000008;
        /// <summary>SQL_FN_STR_LENGTH</summary>
        internal const int SQL_FN_STR_LENGTH      = 0x00000010;
        /// <summary>SQL_FN_STR_LOCATE</summary>
        internal const int SQL_FN_STR_LOCATE      = 0x00000020;
        /// <summary>SQL_FN_STR_LCASE</summary>
        internal const int SQL_FN_STR_LCASE       = 0x00000040;
        /// <summary>SQL_FN_STR_REPEAT</summary>
        internal const int SQL_FN_STR_REPEAT      = 0x00000080;
        /// <summary>SQL_FN_STR_REPLACE</summary>
        internal const int SQL_FN_STR_REPLACE     = 0x00000100;
        /// <summary>SQL_FN_STR_RIGHT</summary>
        internal const int SQL_FN_STR_RIGHT       = 0x00000200;
        /// <summary>SQL_FN_STR_RTRIM</summary>
        internal const int SQL_FN_STR_RTRIM       = 0x00000400;
        /// <summary>SQL_FN_STR_SUBSTRING</summary>
        internal const int SQL_FN_STR_SUBSTRING   = 0x00000800;
        /// <summary>SQL_FN_STR_UCASE</summary>
        internal const int SQL_FN_STR_UCASE       = 0x00001000;
        /// <summary>SQL_FN_STR_ASCII</summary>
        internal const int SQL_FN_STR_ASCII       = 0x00002000;
        /// <summary>SQL_FN_STR_CHAR</summary>
        internal const int SQL_FN_STR_CHAR        = 0x00004000;
        /// <summary>SQL_FN_STR_DIFFERENCE</summary>
        internal const int SQL_FN_STR_DIFFERENCE  = 0x00008000;
        /// <summary>SQL_FN_STR_LOCATE_2</summary>
        internal const int SQL_FN_STR_LOCATE_2    = 0x00010000;
        /// <summary>SQL_FN_STR_SOUNDEX</summary>
        internal const int SQL_FN_STR_SOUNDEX     = 0x00020000;
        /// <summary>SQL_FN_STR_SPACE</summary>
        internal const int SQL_FN_STR_SPACE       = 0x00040000;
        /// <summary>SQL_FN_STR_BIT_LENGTH</summary>
        internal const int SQL_FN_STR_BIT_LENGTH  = 0x00080000;
        /// <summary>SQL_FN_STR_CHAR_LENGTH</summary>
        internal const int SQL_FN_STR_CHAR_LENGTH = 0x00100000;
        /// <summary>SQL_FN_STR_CHARACTER_LENGTH</summary>
        internal const int SQL_FN_STR_CHARACTER_LENGTH = 0x00200000;
        /// <summary>SQL_FN_STR_OCTET_LENGTH</summary>
        internal const int SQL_FN_STR_OCTET_LENGTH = 0x00400000;
        /// <summary>SQL_FN_STR_POSITION</summary>
        internal const int SQL_FN_STR_POSITION    = 0x00800000;

        #endregion SQLGetInfo - string functions (SQL_STRING_FUNCTIONS)

        #region SQLGetInfo - timedate functions

        // SQLGetInfo - timedate functions
        /// <summary>NOW</summary>
        internal const int SQL_FN_TD_NOW            = 0x00000001;
        /// <summary>CURDATE</summary>
        internal const int SQL_FN_TD_CURDATE        = 0x00000002;
        /// <summary>DAYOFMONTH</summary>
        internal const int SQL_FN_TD_DAYOFMONTH     = 0x00000004;
        /// <summary>DAYOFWEEK</summary>
        internal const int SQL_FN_TD_DAYOFWEEK      = 0x00000008;
        /// <summary>DAYOFYEAR</summary>
        internal const int SQL_FN_TD_DAYOFYEAR      = 0x00000010;
        /// <summary>MONTH</summary>
        internal const int SQL_FN_TD_MONTH          = 0x00000020;
        /// <summary>QUARTER</summary>
        internal const int SQL_FN_TD_QUARTER        = 0x00000040;
        /// <summary>WEEK</summary>
        internal const int SQL_FN_TD_WEEK           = 0x00000080;
        /// <summary>YEAR</summary>
        internal const int SQL_FN_TD_YEAR           = 0x00000100;
        /// <summary>CURTIME</summary>
        internal const int SQL_FN_TD_CURTIME        = 0x00000200;
        /// <summary>HOUR</summary>
        internal const int SQL_FN_TD_HOUR           = 0x00000400;
        /// <summary>MINUTE</summary>
        internal const int SQL_FN_TD_MINUTE         = 0x00000800;
        /// <summary>SECOND</summary>
        internal const int SQL_FN_TD_SECOND         = 0x00001000;
        /// <summary>TIMESTAMPADD</summary>
        internal const int SQL_FN_TD_TIMESTAMPADD   = 0x00002000;
        /// <summary>TIMESTAMPDIFF</summary>
        internal const int SQL_FN_TD_TIMESTAMPDIFF  = 0x00004000;
        /// <summary>DAYNAME</summary>
        internal const int SQL_FN_TD_DAYNAME        = 0x00008000;
        /// <summary>MONTHNAME</summary>
        internal const int SQL_FN_TD_MONTHNAME      = 0x00010000;
        /// <summary>CURRENT_DATE</summary>
        internal const int SQL_FN_TD_CURRENT_DATE   = 0x00020000;
        /// <summary>CURRENT_TIME</summary>
        internal const int SQL_FN_TD_CURRENT_TIME   = 0x00040000;
        /// <summary>CURRENT_TIMESTAMP</summary>
        internal const int SQL_FN_TD_CURRENT_TIMESTAMP = 0x00080000;
        /// <summary>EXTRACT</summary>
        internal const int SQL_FN_TD_EXTRACT        = 0x00100000;

        #endregion SQLGetInfo - timedate functions

        #region SQLGetInfo - outer joins

        // SQLGetInfo - SQL_OJ_CAPABILITIES bitmasks

        /// <summary>Left Outer Join</summary>
        internal const int SQL_OJ_LEFT               = 0x00000001;
        /// <summary>Right Outer Join</summary>
        internal const int SQL_OJ_RIGHT              = 0x00000002;
        /// <summary>Full Outer Join</summary>
        internal const int SQL_OJ_FULL               = 0x00000004;
        /// <summary>
        /// The join capability values are single bits. For example, LEFT | RIGHT | FULL | NESTED
        /// gives 0x0F.
        /// </summary>
        internal const int SQL_OJ_NESTED             = 0x00000008;
        /// <summary>
        /// Bit 0x10.
        /// </summary>
        internal const int SQL_OJ_NOT_ORDERED        = 0x00000010;
        /// <summary>
        /// Bit 0x20.
        /// </summary>
        internal const int SQL_OJ_INNER              = 0x00000020;
        /// <summary>
        /// Bit 0x40, the highest. All seven flags together give 0x7F.
        /// </summary>
        internal const int SQL_OJ_ALL_COMPARISON_OPS = 0x00000040;

        #endregion SQLGetInfo - outer joins

        #region SQLGetInfo - SQL_OWNER_USAGE

        /// <summary>
        /// These are the same five bits as the SQL_QU_* group, 1 to 16, and they are tested with
        /// &amp; against the returned mask.
        /// </summary>
        private const int SQL_OU_DML_STATEMENTS       =   1;
        private const int SQL_OU_PROCEDURE_INVOCATION =   2;
        private const int SQL_OU_TABLE_DEFINITION     =   4;
        private const int SQL_OU_INDEX_DEFINITION     =   8;
        /// <summary>
        /// Value 16. The full mask is 31.
        /// </summary>
        private const int SQL_OU_PRIVILEGE_DEFINITION =  16;

       #endregion SQLGetInfo - SQL_OWNER_USAGE

        #region SQLGetInfo - defines for SQL_ATTR_ODBC_VERSION

        // SQLGetInfo - defines for SQL_ATTR_ODBC_VERSION

        /// <summary>
        /// Maps to ODBC SQL_OV_ODBC2
        /// </summary>
        internal const long SQL_OV_ODBC2 = 2;
        /// <summary>
        /// Maps to ODBC SQL_OV_ODBC3
        /// </summary>
        internal const long SQL_OV_ODBC3 = 3;
        /// <summary>
        /// Maps to ODBC SQL_OV_ODBC3_80
        /// </summary>
        internal const long SQL_OV_ODBC3_80 = 380;

        #endregion SQLGetInfo - defines for SQL_ATTR_ODBC_VERSION

        #region SQLBindParameter

        // SQLBindParameter
        internal const int SQL_PARAM_TYPE_UNKNOWN = 0x00000000;
        /// <summary>
        /// The direction codes look like bits, but 1 | 2 = 3 is SQL_RESULT_COL and 1 | 4 = 5 is
        /// SQL_RETURN_VALUE. Compare a direction with == and never by masking.
        /// </summary>
        internal const int SQL_PARAM_INPUT  = 0x00000001;
        /// <summary>
        /// Value 2 is a code in its own right, not INPUT combined with OUTPUT; that combination
        /// would give 5.
        /// </summary>
        internal const int SQL_PARAM_INPUT_OUTPUT = 0x00000002;
        /// <summary>
        /// Value 4.
        /// </summary>
        internal const int SQL_PARAM_OUTPUT = 0x00000004;
        /// <summary>
        /// Result column is 3 and return value is 5, around the output code at 4.
        /// </summary>
        internal const int SQL_RETURN_VALUE = 0x00000005;
        /// <summary>
        /// Value 3 equals SQL_PARAM_INPUT | SQL_PARAM_INPUT_OUTPUT. This is why a bitwise test for
        /// input would also match a result column.
        /// </summary>
        internal const int SQL_RESULT_COL   = 0x00000003;

        #endregion SQLBindParameter

        #region SQLGetInfo - SQL_SQL_CONFORMANCE

        // SQLGetInfo - SQL_SQL_CONFORMANCE
        /// <summary>SQL_SC_SQL92_ENTRY</summary>
        internal const int SQL_SC_SQL92_ENTRY            = 0x00000001;
        /// <summary>SQL_SC_FIPS127_2_TRANSITIONAL</summary>
        internal const int SQL_SC_FIPS127_2_TRANSITIONAL = 0x00000002;
        /// <summary>SQL_SC_SQL92_INTERMEDIATE</summary>
        internal const int SQL_SC_SQL92_INTERMEDIATE     = 0x00000004;
        /// <summary>SQL_SC_SQL92_FULL</summary>
        internal const int SQL_SC_SQL92_FULL             = 0x00000008;

        #endregion SQLGetInfo - SQL_SQL_CONFORMANCE

        #region SQLGetInfo - SQL_SCHEMA_USAGE

        // SQLGetInfo - SQL_SCHEMA_USAGE
        /// <summary>SQL_SU_DML_STATEMENTS</summary>
        internal const int SQL_SU_DML_STATEMENTS       =   1;
        /// <summary>SQL_SU_PROCEDURE_INVOCATION</summary>
        internal const int SQL_SU_PROCEDURE_INVOCATION =   2;
        /// <summary>SQL_SU_TABLE_DEFINITION</summary>
        internal const int SQL_SU_TABLE_DEFINITION     =   4;
        /// <summary>SQL_SU_INDEX_DEFINITION</summary>
        internal const int SQL_SU_INDEX_DEFINITION     =   8;
        /// <summary>SQL_SU_PRIVILEGE_DEFINITION</summary>
        internal const int SQL_SU_PRIVILEGE_DEFINITION =  16;

        #endregion SQLGetInfo - SQL_SCHEMA_USAGE

        #region SQL_ATTR_USE_BOOKMARKS values

        // SQL_ATTR_USE_BOOKMARKS values
        internal const ulong SQL_UB_OFF             = 0UL;
        /// <summary>
        /// This group is typed ulong. Passing a value from it to an int-typed parameter needs an
        /// explicit cast, and mixing it with a non-constant int in an expression does not compile
        /// without one.
        /// </summary>
        internal const ulong SQL_UB_ON              = 1UL;
        /// <summary>
        /// Two names, one value: the default is 0, the same as SQL_UB_OFF.
        /// </summary>
        internal const ulong SQL_UB_DEFAULT         = SQL_UB_OFF;
        /// <summary>
        /// This is also 1, the same as SQL_UB_ON, so the two cannot be told apart after assignment.
        /// </summary>
        internal const ulong SQL_UB_FIXED           = SQL_UB_ON;
        /// <summary>
        /// Value 2 is the only bookmark setting without a second name.
        /// </summary>
        internal const ulong SQL_UB_VARIABLE        = 2UL;

        #endregion SQL_ATTR_USE_BOOKMARKS values

        #region SQLGetInfo - SQL_SQL92_VALUE_EXPRESSIONS

        // SQLGetInfo - SQL_SQL92_VALUE_EXPRESSIONS
        /// <summary>
        /// Maps to ODBC SQL_SVE_CASE.
        /// </summary>
        internal const int SQL_SVE_CASE         = 0x00000001;
        /// <summary>
        /// Maps to ODBC SQL_SVE_CAST.
        /// </summary>
        internal const int SQL_SVE_CAST         = 0x00000002;
        /// <summary>
        /// Maps to ODBC SQL_SVE_COALESCE.
        /// </summary>
        internal const int SQL_SVE_COALESCE     = 0x00000004;
        /// <summary>
        /// Maps to ODBC SQL_SVE_NULLIF.
        /// </summary>
        internal const int SQL_SVE_NULLIF       = 0x00000008;

        #endregion SQLGetInfo - SQL_SQL92_VALUE_EXPRESSIONS

        #region SQL Data Length Special Values

        // SQL Data Length Special Values
        
        /// <summary>
        /// Maps to ODBC SQL_NTS
        /// </summary>
        internal const long SQL_NTS = -3;

        /// <summary>
        /// Maps to ODBC SQL_NULL_DATA
        /// </summary>
        internal const long SQL_NULL_DATA = -1;

        /// <summary>
        /// Maps to ODBC SQL_DATA_AT_EXEC
        /// </summary>
        internal const long SQL_DATA_AT_EXEC = -2;

        /// <summary>
        /// Maps to ODBC SQL_COLUMN_IGNORE
        /// </summary>
        internal const long SQL_COLUMN_IGNORE = -6;

        /// <summary>
        /// Maps to ODBC SQL_IGNORE
        /// </summary>
        internal const long SQL_IGNORE = -6;

        #endregion SQL Data Length Special Values

        #region Connection and statement attributes

        // Connection and statement attributes
        internal const int SQL_ATTR_CURRENT_CATALOG = 109;
        /// <summary>
        /// SQL_ATTR_CURRENT_CATALOG is 109 and this one is 10014. Both are attribute identifiers,
        /// not values, and both sit outside the 0 to 27 statement range above.
        /// </summary>
        internal const int SQL_ATTR_METADATA_ID = 10014;

        #endregion Connection and statement attributes

        #region SQL_PREDICATE

        /// <summary>
        /// Maps to ODBC SQL_UNSEARCHABLE
        /// </summary>
        internal const int SQL_UNSEARCHABLE = 0;
        /// <summary>
        /// Maps to ODBC SQL_LIKE_ONLY
        /// </summary>
        internal const int SQL_LIKE_ONLY = 1;
        /// <summary>
        /// Maps to ODBC SQL_ALL_EXCEPT_LIKE
        /// </summary>
        internal const int SQL_ALL_EXCEPT_LIKE = 2;
        /// <summary>
        /// Maps to ODBC SQL_SEARCHABLE
        /// </summary>
        internal const int SQL_SEARCHABLE = 3;

        #endregion SQL_PREDICATE

        #region SQL_NULLABILITY
        
        /// <summary>
        /// Maps to ODBC SQL_NO_NULLS
        /// </summary>
        internal const int SQL_NO_NULLS = 0;
        /// <summary>
        /// Maps to ODBC SQL_NULLABLE
        /// </summary>
        internal const int SQL_NULLABLE = 1;
        /// <summary>
        /// Maps to ODBC SQL_NULLABLE_UNKNOWN
        /// </summary>
        internal const int SQL_NULLABLE_UNKNOWN = 2;

        #endregion SQL_NULLABILITY

        #region ODBC Function Result Codes

        // ODBC Function Result Codes

        /// <summary>SQL_SUCCESS</summary>
        internal const int SQL_SUCCESS           =  0;
        /// <summary>SQL_SUCCESS_WITH_INFO</summary>
        internal const int SQL_SUCCESS_WITH_INFO =  1;
        /// <summary>SQL_ERROR</summary>
        internal const int SQL_ERROR             = -1;
        /// <summary>SQL_INVALID_HANDLE</summary>
        internal const int SQL_INVALID_HANDLE    = -2;
        /// <summary>SQL_NEED_DATA</summary>
        internal const int SQL_NEED_DATA         = 99;
        /// <summary>SQL_NO_DATA</summary>
        internal const int SQL_NO_DATA           = 100;

        #endregion ODBC Function Result Codes

        #region SQLGetTypeInfo - searchable

        // SQLGetTypeInfo - searchable
        /// <summary>SQL_PRED_NONE</summary>
        internal const int SQL_PRED_NONE      = 0;
        /// <summary>SQL_PRED_CHAR</summary>
        internal const int SQL_PRED_CHAR      = 1;
        /// <summary>SQL_PRED_BASIC</summary>
        internal const int SQL_PRED_BASIC     = 2;
        /// <summary>SQL_PRED_SEARCHABLE</summary>
        internal const int SQL_PRED_SEARCHABLE = 3;

        #endregion SQLGetTypeInfo - searchable

        #region Data types

        // basic sql data types

        /// <summary>
        /// Maps to ODBC SQL_UNKNOWN_TYPE.
        /// </summary>
        internal const int SQL_UNKNOWN_TYPE   =    0;
        /// <summary>
        /// Maps to ODBC SQL_CHAR.
        /// </summary>
        internal const int SQL_CHAR           =    1;
        /// <summary>
        /// Maps to ODBC SQL_NUMERIC.
        /// </summary>
        internal const int SQL_NUMERIC        =    2;
        /// <summary>
        /// Maps to ODBC SQL_DECIMAL.
        /// </summary>
        internal const int SQL_DECIMAL        =    3;
        /// <summary>
        /// Maps to ODBC SQL_INTEGER.
        /// </summary>
        internal const int SQL_INTEGER        =    4;
        /// <summary>
        /// Maps to ODBC SQL_SMALLINT.
        /// </summary>
        internal const int SQL_SMALLINT       =    5;
        /// <summary>
        /// Maps to ODBC SQL_FLOAT.
        /// </summary>
        internal const int SQL_FLOAT          =    6;
        /// <summary>
        /// Maps to ODBC SQL_REAL.
        /// </summary>
        internal const int SQL_REAL           =    7;
        /// <summary>
        /// Maps to ODBC SQL_DOUBLE.
        /// </summary>
        internal const int SQL_DOUBLE         =    8;
        /// <summary>
        /// Maps to ODBC SQL_VARCHAR.
        /// </summary>
        internal const int SQL_VARCHAR        =   12;

        // One-parameter shortcuts for date/time data types
        /// <summary>
        /// Maps to ODBC SQL_DATETIME.
        /// </summary>
        internal const int SQL_DATETIME       =    9;

        /// <summary>
        /// Maps to ODBC SQL_DATE.
        /// </summary>
        [Obsolete("Renamed in OBBC 3.0 to SQL_TYPE_DATE", true)]
        private const int SQL_DATE           =    9;
        /// <summary>
        /// Maps to ODBC SQL_INTERVAL.
        /// </summary>
        internal const int SQL_INTERVAL       =   10;

        /// <summary>
        /// Maps to ODBC SQL_TIME.
        /// </summary>
        [Obsolete("Renamed in OBBC 3.0 to SQL_TYPE_TIME", true)]
        private const int SQL_TIME            =   10;
        /// <summary>
        /// Maps to ODBC SQL_TIMESTAMP.
        /// </summary>
        [Obsolete("Renamed in OBBC 3.0 to SQL_TYPE_TIMESTAMP", true)]
        private const int SQL_TIMESTAMP       =   11;

        /// <summary>
        /// Maps to ODBC SQL_LONGVARCHAR.
        /// </summary>
        internal const int SQL_LONGVARCHAR    =   -1;
        /// <summary>
        /// Maps to ODBC SQL_BINARY.
        /// </summary>
        internal const int SQL_BINARY         =   -2;
        /// <summary>
        /// Maps to ODBC SQL_VARBINARY.
        /// </summary>
        internal const int SQL_VARBINARY      =   -3;
        /// <summary>
        /// Maps to ODBC SQL_LONGVARBINARY.
        /// </summary>
        internal const int SQL_LONGVARBINARY  =   -4;
        /// <summary>
        /// Maps to ODBC SQL_BIGINT.
        /// </summary>
        internal const int SQL_BIGINT         =   -5;
        /// <summary>
        /// Maps to ODBC SQL_TINYINT.
        /// </summary>
        internal const int SQL_TINYINT        =   -6;
        /// <summary>
        /// Maps to ODBC SQL_BIT.
        /// </summary>
        internal const int SQL_BIT            =   -7;
        /// <summary>
        /// Maps to ODBC SQL_GUID.
        /// </summary>
        internal const int SQL_GUID = -11;

        /// <summary>
        /// The concise date type is 91, not the obsolete SQL_DATE 9. SQL_DATE is private and marked
        /// Obsolete with error set to true, so any use of it fails to compile. SQL_C_TYPE_DATE
        /// above aliases this value.
        /// </summary>
        internal const int SQL_TYPE_DATE      =   91;
        /// <summary>
        /// Value 92. The obsolete SQL_TIME, 10, shares its number with SQL_INTERVAL.
        /// </summary>
        internal const int SQL_TYPE_TIME      =   92;
        /// <summary>
        /// Value 93. The obsolete SQL_TIMESTAMP, 11, is replaced by this code. 91 to 93 stay clear
        /// of the 101 to 113 interval codes.
        /// </summary>
        internal const int SQL_TYPE_TIMESTAMP =   93;

        /// <summary>
        /// Maps to ODBC SQL_WCHAR.
        /// </summary>
        internal const int SQL_WCHAR          =   -8;
        /// <summary>
        /// Maps to ODBC SQL_WVARCHAR.
        /// </summary>
        internal const int SQL_WVARCHAR       =   -9;
        /// <summary>
        /// Maps to ODBC SQL_WLONGVARCHAR.
        /// </summary>
        internal const int SQL_WLONGVARCHAR   =  -10;

        /// <summary>
        /// Maps to ODBC SQL_C_WCHAR.
        /// </summary>
        internal const int SQL_C_WCHAR		= SQL_WCHAR;

        /// <summary>
        /// Maps to ODBC SQL_UNICODE.
        /// </summary>
        internal const int SQL_UNICODE                = SQL_WCHAR;

        /// <summary>
        /// Maps to ODBC SQL_UNICODE_VARCHAR.
        /// </summary>
        internal const int SQL_UNICODE_VARCHAR        = SQL_WVARCHAR;

        /// <summary>
        /// Maps to ODBC SQL_UNICODE_LONGVARCHAR.
        /// </summary>
        internal const int SQL_UNICODE_LONGVARCHAR    = SQL_WLONGVARCHAR;

        /// <summary>
        /// Maps to ODBC SQL_UNICODE_CHAR.
        /// </summary>
        internal const int SQL_UNICODE_CHAR           = SQL_WCHAR;

        #endregion Data types

        #region SQLGetInfo - INFO_SCHEMA_VIEWS

        // SQLGetInfo - INFO_SCHEMA_VIEWS
        /// <summary>SQL_ISV_ASSERTIONS</summary>
        internal const int SQL_ISV_ASSERTIONS                 =   1;
        /// <summary>SQL_ISV_CHARACTER_SETS</summary>
        internal const int SQL_ISV_CHARACTER_SETS             =   2;
        /// <summary>SQL_ISV_CHECK_CONSTRAINTS</summary>
        internal const int SQL_ISV_CHECK_CONSTRAINTS          =   4;
        /// <summary>SQL_ISV_COLLATIONS</summary>
        internal const int SQL_ISV_COLLATIONS                 =   8;
        /// <summary>SQL_ISV_COLUMN_DOMAIN_USAGE</summary>
        internal const int SQL_ISV_COLUMN_DOMAIN_USAGE        =  16;
        /// <summary>SQL_ISV_COLUMN_PRIVILEGES</summary>
        internal const int SQL_ISV_COLUMN_PRIVILEGES          =  32;
        /// <summary>SQL_ISV_COLUMNS</summary>
        internal const int SQL_ISV_COLUMNS                    =  64;
        /// <summary>SQL_ISV_CONSTRAINT_COLUMN_USAGE</summary>
        internal const int SQL_ISV_CONSTRAINT_COLUMN_USAGE    = 128;
        /// <summary>SQL_ISV_CONSTRAINT_TABLE_USAGE</summary>
        internal const int SQL_ISV_CONSTRAINT_TABLE_USAGE     = 256;
        /// <summary>SQL_ISV_DOMAIN_CONSTRAINTS</summary>
        internal const int SQL_ISV_DOMAIN_CONSTRAINTS         = 512;
        /// <summary>SQL_ISV_DOMAINS</summary>
        internal const int SQL_ISV_DOMAINS                    = 1024;
        /// <summary>SQL_ISV_KEY_COLUMN_USAGE</summary>
        internal const int SQL_ISV_KEY_COLUMN_USAGE           = 2048;
        /// <summary>SQL_ISV_REFERENTIAL_CONSTRAINTS</summary>
        internal const int SQL_ISV_REFERENTIAL_CONSTRAINTS    = 4096;
        /// <summary>SQL_ISV_SCHEMATA</summary>
        internal const int SQL_ISV_SCHEMATA                   = 8192;
        /// <summary>SQL_ISV_SQL_LANGUAGES</summary>
        internal const int SQL_ISV_SQL_LANGUAGES              = 16384;
        /// <summary>SQL_ISV_TABLE_CONSTRAINTS</summary>
        internal const int SQL_ISV_TABLE_CONSTRAINTS          = 32768;
        /// <summary>SQL_ISV_TABLE_PRIVILEGES</summary>
        internal const int SQL_ISV_TABLE_PRIVILEGES           = 65536;
        /// <summary>SQL_ISV_TABLES</summary>
        internal const int SQL_ISV_TABLES                     = 131072;
        /// <summary>SQL_ISV_TRANSLATIONS</summary>
        internal const int SQL_ISV_TRANSLATIONS               = 262144;
        /// <summary>SQL_ISV_USAGE_PRIVILEGES</summary>
        internal const int SQL_ISV_USAGE_PRIVILEGES           = 524288;
        /// <summary>SQL_ISV_VIEW_COLUMN_USAGE</summary>
        internal const int SQL_ISV_VIEW_COLUMN_USAGE          = 1048576;
        /// <summary>SQL_ISV_VIEW_TABLE_USAGE</summary>
        internal const int SQL_ISV_VIEW_TABLE_USAGE           = 2097152;
        /// <summary>SQL_ISV_VIEWS</summary>
        internal const int SQL_ISV_VIEWS                      = 4194304;

        #endregion SQLGetInfo - INFO_SCHEMA_VIEWS

        #region SQLGetInfo - subqueries

        // SQLGetInfo - subqueries

        /// <summary>SQL_SQ_COMPARISON</summary>
        internal const int SQL_SQ_COMPARISON         = 1;

        /// <summary>SQL_SQ_EXISTS</summary>
        internal const int SQL_SQ_EXISTS             = 2;

        /// <summary>SQL_SQ_IN</summary>
        internal const int SQL_SQ_IN                 = 4;

        /// <summary>SQL_SQ_QUANTIFIED</summary>
        internal const int SQL_SQ_QUANTIFIED         = 8;

        /// <summary>SQL_SQ_CORRELATED_SUBQUERIES</summary>
        internal const int SQL_SQ_CORRELATED_SUBQUERIES = 16;

        #endregion SQLGetInfo - subqueries

        #region SQLGetInfo - predicates

        // SQLGetInfo - predicates
        /// <summary>SQL_SP_EXISTS</summary>
        internal const int SQL_SP_EXISTS              = 1;

        /// <summary>SQL_SP_ISNOTNULL</summary>
        internal const int SQL_SP_ISNOTNULL           = 2;

        /// <summary>SQL_SP_ISNULL</summary>
        internal const int SQL_SP_ISNULL              = 4;

        /// <summary>SQL_SP_MATCH_FULL</summary>
        internal const int SQL_SP_MATCH_FULL          = 8;

        /// <summary>SQL_SP_MATCH_PARTIAL</summary>
        internal const int SQL_SP_MATCH_PARTIAL       = 16;

        /// <summary>SQL_SP_MATCH_UNIQUE_FULL</summary>
        internal const int SQL_SP_MATCH_UNIQUE_FULL   = 32;

        /// <summary>SQL_SP_MATCH_UNIQUE_PARTIAL</summary>
        internal const int SQL_SP_MATCH_UNIQUE_PARTIAL = 64;

        /// <summary>SQL_SP_OVERLAPS</summary>
        internal const int SQL_SP_OVERLAPS            = 128;

        /// <summary>SQL_SP_UNIQUE</summary>
        internal const int SQL_SP_UNIQUE              = 256;

        /// <summary>SQL_SP_LIKE</summary>
        internal const int SQL_SP_LIKE                = 512;

        /// <summary>SQL_SP_IN</summary>
        internal const int SQL_SP_IN                  = 1024;

        /// <summary>SQL_SP_BETWEEN</summary>
        internal const int SQL_SP_BETWEEN             = 2048;

        /// <summary>SQL_SP_COMPARISON</summary>
        internal const int SQL_SP_COMPARISON          = 4096;

        /// <summary>SQL_SP_QUANTIFIED_COMPARISON</summary>
        internal const int SQL_SP_QUANTIFIED_COMPARISON = 8192;

        #endregion SQLGetInfo - predicates

        #region SQLGetInfo - SQL_SQL92_STRING_FUNCTIONS

        // SQLGetInfo - SQL92 string functions (SQL_SQL92_STRING_FUNCTIONS)
        /// <summary>SQL_SSF_CONVERT</summary>
        internal const int SQL_SSF_CONVERT          = 0x00000001;
        /// <summary>SQL_SSF_LOWER</summary>
        internal const int SQL_SSF_LOWER            = 0x00000002;
        /// <summary>SQL_SSF_UPPER</summary>
        internal const int SQL_SSF_UPPER            = 0x00000004;
        /// <summary>SQL_SSF_SUBSTRING</summary>
        internal const int SQL_SSF_SUBSTRING        = 0x00000008;
        /// <summary>SQL_SSF_TRANSLATE</summary>
        internal const int SQL_SSF_TRANSLATE        = 0x00000010;
        /// <summary>SQL_SSF_TRIM_BOTH</summary>
        internal const int SQL_SSF_TRIM_BOTH        = 0x00000020;
        /// <summary>SQL_SSF_TRIM_LEADING</summary>
        internal const int SQL_SSF_TRIM_LEADING     = 0x00000040;
        /// <summary>SQL_SSF_TRIM_TRAILING</summary>
        internal const int SQL_SSF_TRIM_TRAILING    = 0x00000080;
        #endregion SQLGetInfo - SQL_SQL92_STRING_FUNCTIONS

        #region SQLGetInfo - SQL_SQL92_JOIN_OPERATORS

        // SQLGetInfo - SQL_SQL92_JOIN_OPERATORS
        /// <summary>SQL_SRJO_CORRESPONDING_CLAUSE</summary>
        internal const int SQL_SRJO_CORRESPONDING_CLAUSE = 0x00000001;
        /// <summary>SQL_SRJO_CROSS_JOIN</summary>
        internal const int SQL_SRJO_CROSS_JOIN           = 0x00000002;
        /// <summary>SQL_SRJO_EXCEPT_JOIN</summary>
        internal const int SQL_SRJO_EXCEPT_JOIN          = 0x00000004;
        /// <summary>SQL_SRJO_FULL_OUTER_JOIN</summary>
        internal const int SQL_SRJO_FULL_OUTER_JOIN      = 0x00000008;
        /// <summary>SQL_SRJO_INNER_JOIN</summary>
        internal const int SQL_SRJO_INNER_JOIN           = 0x00000010;
        /// <summary>SQL_SRJO_INTERSECT_JOIN</summary>
        internal const int SQL_SRJO_INTERSECT_JOIN       = 0x00000020;
        /// <summary>SQL_SRJO_LEFT_OUTER_JOIN</summary>
        internal const int SQL_SRJO_LEFT_OUTER_JOIN      = 0x00000040;
        /// <summary>SQL_SRJO_NATURAL_JOIN</summary>
        internal const int SQL_SRJO_NATURAL_JOIN         = 0x00000080;
        /// <summary>SQL_SRJO_RIGHT_OUTER_JOIN</summary>
        internal const int SQL_SRJO_RIGHT_OUTER_JOIN     = 0x00000100;
        /// <summary>SQL_SRJO_UNION_JOIN</summary>
        internal const int SQL_SRJO_UNION_JOIN           = 0x00000200;

        #endregion SQLGetInfo - SQL_SQL92_JOIN_OPERATORS

        #region SQLGetInfo - SQL_CATALOG_USAGE bitmasks

        // SQLGetInfo - SQL_CATALOG_USAGE bitmasks
        /// <summary>SQL_CU_DML_STATEMENTS</summary>
        internal const int SQL_CU_DML_STATEMENTS       =   1;
        /// <summary>SQL_CU_PROCEDURE_INVOCATION</summary>
        internal const int SQL_CU_PROCEDURE_INVOCATION =   2;
        /// <summary>SQL_CU_TABLE_DEFINITION</summary>
        internal const int SQL_CU_TABLE_DEFINITION     =   4;
        /// <summary>SQL_CU_INDEX_DEFINITION</summary>
        internal const int SQL_CU_INDEX_DEFINITION     =   8;
        /// <summary>SQL_CU_PRIVILEGE_DEFINITION</summary>
        internal const int SQL_CU_PRIVILEGE_DEFINITION =  16;

        #endregion SQLGetInfo - SQL_CATALOG_USAGE bitmasks

        #region SQLGetInfo - SQL_INTERVAL_CODE constants

        // SQLGetInfo - SQL_INTERVAL_CODE constants
        /// <summary>SQL_CODE_YEAR</summary>
        internal const int SQL_CODE_YEAR             =   1;
        /// <summary>SQL_CODE_MONTH</summary>
        internal const int SQL_CODE_MONTH            =   2;
        /// <summary>SQL_CODE_DAY</summary>
        internal const int SQL_CODE_DAY              =   3;
        /// <summary>SQL_CODE_HOUR</summary>
        internal const int SQL_CODE_HOUR             =   4;
        /// <summary>SQL_CODE_MINUTE</summary>
        internal const int SQL_CODE_MINUTE           =   5;
        /// <summary>SQL_CODE_SECOND</summary>
        internal const int SQL_CODE_SECOND           =   6;
        /// <summary>SQL_CODE_YEAR_TO_MONTH</summary>
        internal const int SQL_CODE_YEAR_TO_MONTH    =   7;
        /// <summary>SQL_CODE_DAY_TO_HOUR</summary>
        internal const int SQL_CODE_DAY_TO_HOUR      =   8;
        /// <summary>SQL_CODE_DAY_TO_MINUTE</summary>
        internal const int SQL_CODE_DAY_TO_MINUTE    =   9;
        /// <summary>SQL_CODE_DAY_TO_SECOND</summary>
        internal const int SQL_CODE_DAY_TO_SECOND    =  10;
        /// <summary>SQL_CODE_HOUR_TO_MINUTE</summary>
        internal const int SQL_CODE_HOUR_TO_MINUTE   =  11;
        /// <summary>SQL_CODE_HOUR_TO_SECOND</summary>
        internal const int SQL_CODE_HOUR_TO_SECOND   =  12;
        /// <summary>SQL_CODE_MINUTE_TO_SECOND</summary>
        internal const int SQL_CODE_MINUTE_TO_SECOND =  13;

        /// <summary>SQL_INTERVAL_YEAR</summary>
        internal const int SQL_INTERVAL_YEAR                   = (100 + SQL_CODE_YEAR);
        /// <summary>SQL_INTERVAL_MONTH</summary>
        internal const int SQL_INTERVAL_MONTH                  = (100 + SQL_CODE_MONTH);
        /// <summary>SQL_INTERVAL_DAY</summary>
        internal const int SQL_INTERVAL_DAY                    = (100 + SQL_CODE_DAY);
        /// <summary>SQL_INTERVAL_HOUR</summary>
        internal const int SQL_INTERVAL_HOUR                   = (100 + SQL_CODE_HOUR);
        /// <summary>SQL_INTERVAL_MINUTE</summary>
        internal const int SQL_INTERVAL_MINUTE                 = (100 + SQL_CODE_MINUTE);
        /// <summary>SQL_INTERVAL_SECOND</summary>
        internal const int SQL_INTERVAL_SECOND                 = (100 + SQL_CODE_SECOND);
        /// <summary>SQL_INTERVAL_YEAR_TO_MONTH</summary>
        internal const int SQL_INTERVAL_YEAR_TO_MONTH          = (100 + SQL_CODE_YEAR_TO_MONTH);
        /// <summary>SQL_INTERVAL_DAY_TO_HOUR</summary>
        internal const int SQL_INTERVAL_DAY_TO_HOUR            = (100 + SQL_CODE_DAY_TO_HOUR);
        /// <summary>SQL_INTERVAL_DAY_TO_MINUTE</summary>
        internal const int SQL_INTERVAL_DAY_TO_MINUTE          = (100 + SQL_CODE_DAY_TO_MINUTE);
        /// <summary>SQL_INTERVAL_DAY_TO_SECOND</summary>
        internal const int SQL_INTERVAL_DAY_TO_SECOND          = (100 + SQL_CODE_DAY_TO_SECOND);
        /// <summary>SQL_INTERVAL_HOUR_TO_MINUTE</summary>
        internal const int SQL_INTERVAL_HOUR_TO_MINUTE         = (100 + SQL_CODE_HOUR_TO_MINUTE);
        /// <summary>SQL_INTERVAL_HOUR_TO_SECOND</summary>
        internal const int SQL_INTERVAL_HOUR_TO_SECOND         = (100 + SQL_CODE_HOUR_TO_SECOND);
        /// <summary>SQL_INTERVAL_MINUTE_TO_SECOND</summary>
        internal const int SQL_INTERVAL_MINUTE_TO_SECOND       = (100 + SQL_CODE_MINUTE_TO_SECOND);

        #endregion SQLGetInfo - SQL_INTERVAL_CODE constants
	}
}
