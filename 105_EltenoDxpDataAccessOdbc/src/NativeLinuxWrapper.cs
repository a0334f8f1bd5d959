using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
    /// <summary>
    /// ODBC Driver Manager Wrapper class used for Unix-based platforms.
    /// </summary>
    internal class NativeLinuxWrapper : IOdbcDriverManager
    {
        /// <summary>
        /// The odbc dll name
        /// </summary>
        public const string OdbcDllName = "libodbc.so.2";

        /// <inheritdoc />
        public ReturnCode SqlFreeHandle(HandleType handleType, Handle handle)
        {
            // The handle type passed here must match the kind of handle being freed.
            return NativeMethods.SqlFreeHandle(handleType, handle);
        }

        /// <inheritdoc />
        public ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle)
        {
            // On success the new handle is written into outputHandle, and it is allocated under
            // inputHandle.
            return NativeMethods.SqlAllocHandle(handleType, inputHandle, ref outputHandle);
        }

        /// <inheritdoc />
        public ReturnCode SqlAllocEnv(ref Handle envHandle)
        {
            return NativeMethods.SqlAllocEnv(ref envHandle);
        }

        /// <inheritdoc />
        public ReturnCode SqlDisconnect(Handle connectionHandle)
        {
            return NativeMethods.SqlDisconnect(connectionHandle);
        }

        /// <inheritdoc />
        public ReturnCode SqlDrivers(
            Handle environment, Direction direction, StringBuilder driverDescription,
            ref short driverDescriptionBufferLenOut, ref char[] driverAttributes, ref short driverAttributesLenOut)
        {
            // Both buffer sizes are narrowed to short, so the description capacity and the
            // attribute array length must stay at or below 32767. A larger value would wrap to a
            // negative size.
            return NativeMethods.SqlDrivers(
                environment, direction, driverDescription, (short)driverDescription.Capacity,
                ref driverDescriptionBufferLenOut, driverAttributes, (short)driverAttributes.Length,
                ref driverAttributesLenOut);
        }

        /// <inheritdoc />
        public ReturnCode SqlDataSources(Handle environment, Direction direction, StringBuilder serverName, StringBuilder description)
        {
            // lenOut: length of the returned string
            short serverNameBufferLenOut = 0;
            // These locals only receive the output lengths from the native call, and they are
            // never read afterwards.
            short descriptionLenOut = 0;

            // The returned lengths are discarded. Callers read the names from the builders, and
            // each builder's capacity is narrowed to short as its buffer size.
            return NativeMethods.SqlDataSources(
                environment, direction, serverName, (short)serverName.Capacity, ref serverNameBufferLenOut,
                description, (short)description.Capacity, ref descriptionLenOut);
        }

        /// <inheritdoc />
        public ReturnCode NativeSql(Handle connectionHandle, string inStatement, StringBuilder outStatement)
        {
            // output buffer, textLength must be large enough for the native query,
            // if larger than buffersize it will be truncated.
            // If it's too small nothing is returned.
            int outStatementLength = 0;

            // Both lengths are in characters, since the call is the wide form. The input statement
            // must not be null, because its Length is read first.
            return NativeMethods.NativeSql(connectionHandle, inStatement, inStatement.Length, outStatement, outStatement.Capacity, ref outStatementLength);
        }

        /// <inheritdoc />
        public ReturnCode GetFunctions(Handle connectionHandle, FunctionId functionId, ref short supported)
        {
            // The supported flag is written by the driver for the requested function id.
            return NativeMethods.SqlGetFunctions(connectionHandle, functionId, ref supported);
        }

        /// <inheritdoc />
        public ReturnCode GetDiagnosticRecord(
            HandleType handleType, Handle handle, int recNumber, StringBuilder sqlState, ref IntPtr nativeErrorPtr,
            StringBuilder messageText, ref IntPtr textLengthPtr)
        {
            // The native call writes the state code into a fixed SqlState structure passed by ref
            // rather than into the caller's StringBuilder. It is converted to text only after the
            // call returns.
            var nativeSqlState = SqlState.AllocNew();

            // The message buffer length is the builder's capacity in characters, which is how the
            // wide diagnostic call counts it.
            var returnValue = NativeMethods.SqlGetDiagnosticRecord(handleType, handle, recNumber, ref nativeSqlState, ref nativeErrorPtr, messageText, messageText.Capacity, ref textLengthPtr);
            // The caller's builder is cleared first, so text left from an earlier diagnostic
            // record is never kept in front of the new state.
            sqlState.Clear();
            sqlState.Append((string)nativeSqlState);
            return returnValue;
        }

        /// <inheritdoc />
        public ReturnCode SqlSetEnvAttrLong(Handle envHandle, EnvironmentAttribute attribute, long valuePointer, ref long valueLength)
        {
            // The value is passed by value in the pointer slot, and the length is passed by
            // reference.
            return NativeMethods.SqlSetEnvAttrLong(envHandle, attribute, valuePointer, ref valueLength);
        }

        /// <inheritdoc />
        public ReturnCode Fetch(Handle statementHandle)
        {
            // The return code tells whether a row was fetched, and it signals the end of the
            // result set.
            return NativeMethods.SqlFetch(statementHandle);
        }

        /// <inheritdoc />
        public ReturnCode DescribeCol(
            Handle statementHandle, short columnHandle, StringBuilder columnName, short bufferLength, 
            ref short nameLength, ref OdbcTypeCode dataType, ref IntPtr columnSize, ref short decimalDigits, 
            ref Nullable nullable)
        {
            // The name buffer size comes from the builder's capacity, narrowed to short, rather
            // than from the bufferLength argument.
            return NativeMethods.SqlDescribeCol(
                statementHandle, columnHandle, columnName, (short)columnName.Capacity,
                ref nameLength, ref dataType, ref columnSize, ref decimalDigits, ref nullable);
        }

        /// <inheritdoc />
        public ReturnCode SqlGetInfoString(
            Handle connectionHandle, InfoType infoType, StringBuilder infoValue, IntPtr stringLength1,
            ref IntPtr stringLength)
        {
            // The caller's buffer length and the output length are passed through without being
            // checked against the builder.
            return NativeMethods.SqlGetInfoString(connectionHandle, infoType, infoValue, stringLength1, ref stringLength);
        }

        /// <inheritdoc />
        public ReturnCode GetStringData(
            Handle statementHandle, int colOrParam, short targetType, StringBuilder targetValue, int bufferLength,
            ref int strLenOrIndPtr)
        {
            // Column data is always requested as wide characters, so the driver writes UTF-16 text
            // that matches the LPWStr marshalling of the buffer. SQLGetData takes the buffer size
            // in bytes rather than characters, so the capacity is doubled. For example, a capacity
            // of 256 characters is passed as 512 bytes.
            nint indicator = strLenOrIndPtr;
            var retVal = NativeMethods.GetStringData(statementHandle, colOrParam, SqlCType.WChar, targetValue, targetValue.Capacity * sizeof(char), ref indicator);
            strLenOrIndPtr = (int)indicator;
            return retVal;
        }

        /// <inheritdoc />
        public ReturnCode NumResultCols(Handle statementHandle, ref int columnCount)
        {
            // The column count is written by the driver. It is zero when the statement produced no
            // result set.
            return NativeMethods.SqlNumResultCols(statementHandle, ref columnCount);
        }

        /// <inheritdoc />
        public ReturnCode TypeInfo(Handle statementHandle, OdbcTypeCode type)
        {
            return NativeMethods.SqlTypeInfo(statementHandle, type);
        }

        /// <inheritdoc />
        public ReturnCode SqlGetInfoInt(
            Handle connectionHandle, InfoType infoType, ref int infoValue, IntPtr stringLength1,
            ref IntPtr stringLength)
        {
            // The integer form shares the SQLGetInfoW entry point with the string form, and the
            // driver writes the value into the int.
            return NativeMethods.SqlGetInfoInt(connectionHandle, infoType, ref infoValue, stringLength1, ref stringLength);
        }

        /// <inheritdoc />
        public ReturnCode SqlBrowseConnect(
            Handle connectionHandle, StringBuilder inConnectionString, int stringLength1, StringBuilder outConnectionString,
            int outConnectionStringLenIn, IntPtr outConnectionStringLenOut)
        {
            // All lengths and the output-length pointer are passed through exactly as the caller
            // supplies them.
            return NativeMethods.SqlBrowseConnect(connectionHandle, inConnectionString, stringLength1, outConnectionString, outConnectionStringLenIn, outConnectionStringLenOut);
        }

        /// <inheritdoc />
        public ReturnCode ProcedureColumns(Handle statementHandle, string catalogName, string schemaName, string procName, string columnName)
        {
            // A null name is passed as a null pointer with a length of 0. A non-null name is
            // passed with its length in characters.
            return NativeMethods.SqlProcedureColumns(statementHandle, catalogName, catalogName?.Length ?? 0, schemaName, schemaName?.Length ?? 0, procName, procName?.Length ?? 0, columnName, columnName?.Length ?? 0);
        }

        /// <inheritdoc />
        public ReturnCode DriverConnect(Handle connectionHandle, IntPtr windowHandle, string connectionString, StringBuilder outConnectionString, ref int resultLength, DriverCompletion driverCompletion)
        {
            // The connection string must not be null. The output buffer size is the builder's
            // capacity in characters, and the driver reports the full output length through
            // resultLength.
            return NativeMethods.SqlDriverConnect(connectionHandle, windowHandle, connectionString, connectionString.Length, outConnectionString, outConnectionString.Capacity, ref resultLength, driverCompletion);
        }

        /// <inheritdoc />
        public ReturnCode Tables(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType)
        {
            // A null argument goes to the driver as a null pointer with length 0. Every other
            // argument is sent with its character count.
            return NativeMethods.SqlTables(statementHandle, catalogName, catalogName?.Length ?? 0, schemaName, schemaName?.Length ?? 0, tableName, tableName?.Length ?? 0, tableType, tableType?.Length ?? 0);
        }

        /// <inheritdoc />
        public ReturnCode Procedures(Handle statementHandle, string catalogName, string schemaName, string procName)
        {
            // A null name is sent as a null pointer with length 0. A non-null name is sent with
            // its character count.
            return NativeMethods.SqlProcedures(statementHandle, catalogName, catalogName?.Length ?? 0, schemaName, schemaName?.Length ?? 0, procName, procName?.Length ?? 0);
        }

        /// <inheritdoc />
        public ReturnCode SqlColumns(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType)
        {
            // The last string is passed in the column-name position of SQLColumnsW, whatever the
            // parameter is called. Null values are sent with length 0.
            return NativeMethods.SqlColumnsW(statementHandle, catalogName, catalogName?.Length ?? 0, schemaName, schemaName?.Length ?? 0, tableName, tableName?.Length ?? 0, tableType, tableType?.Length ?? 0);
        }

        /// <inheritdoc />
        public ReturnCode SqlForeignKeys(
            Handle statementHandle,
            string primaryKeyCatalogName,
            string primaryKeySchemaName,
            string primaryKeyTableName,
            string foreignKeyCatalogName,
            string foreignKeySchemaName,
            string foreignKeyTableName
            )
        {
            // Each of the six names is paired with its own length. A null name is passed as a null
            // pointer with length 0.
            return NativeMethods.SqlForeignKeys(
                statementHandle,
                primaryKeyCatalogName, primaryKeyCatalogName?.Length ?? 0, 
                primaryKeySchemaName, primaryKeySchemaName?.Length ?? 0, 
                primaryKeyTableName, primaryKeyTableName?.Length ?? 0, 
                foreignKeyCatalogName, foreignKeyCatalogName?.Length ?? 0, 
                foreignKeySchemaName, foreignKeySchemaName?.Length ?? 0, 
                foreignKeyTableName, foreignKeyTableName?.Length ?? 0
            );
        }

        /// <inheritdoc />
        public ReturnCode SqlPrimaryKeys(Handle statementHandle, string catalogName, string schemaName, string tableName)
        {
            // A null catalog, schema or table name becomes a null pointer with length 0.
            return NativeMethods.SqlPrimaryKeys(statementHandle, catalogName, catalogName?.Length ?? 0, schemaName, schemaName?.Length ?? 0, tableName, tableName?.Length ?? 0);
        }

        /// <inheritdoc />
        public ReturnCode ExecDirect(Handle statementHandle, string statement)
        {
            // The statement must not be null, because its Length is read before the call. The
            // length is counted in characters.
            return NativeMethods.ExecDirect(statementHandle, statement, statement.Length);
        }
        
        /// <inheritdoc />
        public ReturnCode GetStmtIntegerAttr(Handle statementHandle, StatementAttribute attribute, out int value)
        {
            // The out value is set before the call, so it holds zero if the driver writes nothing.
            value = 0;
            var valueLength = 0;
            
            // bufferLength should be fixed for integer (4: 32 bit int).
            var bufferLength = 4;

            return NativeMethods.GetStmtIntegerAttr(statementHandle, attribute, ref value, bufferLength, ref valueLength);
        }

        /// <inheritdoc />
        public ReturnCode GetStmtULenAttr(Handle statementHandle, StatementAttribute attribute, out long value)
        {
            // The buffer starts at zero so that any bytes the driver leaves unwritten read as
            // zero.
            var interopValue = new IntPtr();
            int interopLength = 0;
            // The value buffer is sized to the pointer width, so a length-typed attribute fills
            // the whole IntPtr. That is 8 bytes in a 64-bit process and 4 in a 32-bit one.
            ReturnCode returnCode = NativeMethods.GetStmtULenAttr(statementHandle, attribute, ref interopValue, IntPtr.Size, ref interopLength);
            // Widening through ToInt64 gives the same long on both pointer widths.
            value = interopValue.ToInt64();
            return returnCode;
        }

        /// <inheritdoc />
        public ReturnCode BindCol(Handle statementHandle, short columnNumber, SqlCType typeCode, IntPtr targetValue, IntPtr bufferLength, IntPtr strLenOrInd)
        {
            // The target and length-indicator pointers are kept by the driver after this call.
            // They must stay valid for as long as the binding is used by fetches.
            return NativeMethods.BindCol(statementHandle, columnNumber, typeCode, targetValue, bufferLength, strLenOrInd);
        }

        /// <inheritdoc />
        public ReturnCode SqlColAttribute(Handle statementHandle, short columnNumber, short fieldIdentifier, StringBuilder charAttribute, short bufferLength, ref short stringLength, ref IntPtr numericAttribute)
        {
            // The caller's buffer length is passed on unchanged, so it has to agree with the
            // builder's capacity.
            return NativeMethods.SqlColAttribute(statementHandle, columnNumber, fieldIdentifier, charAttribute, bufferLength, ref stringLength, ref numericAttribute);
        }

        /// <inheritdoc />
        public ReturnCode GetConnectAttributeInt(
            Handle connectionHandle, ConnectionAttribute attribute, out long valuePtr)
        {
            // Both the value and its length start at zero, so a call that writes nothing returns
            // zero.
            valuePtr = 0;
            long valueLength = 0;

            // The value is read into a 64-bit long, so the buffer length is 8 bytes, the size of
            // long.
            return NativeMethods.GetConnectAttributeInt(
                connectionHandle, attribute, ref valuePtr, sizeof(long), ref valueLength);
        }

        /// <inheritdoc />
        public ReturnCode GetConnectAttributeString(
            Handle connectionHandle, ConnectionAttribute attribute, StringBuilder valuePtr)
        {
            // The reported value length is not returned to the caller.
            long valueLength = 0;

            // The variable named length holds the return code of the native call, not a string
            // length. The buffer size is the builder's capacity in bytes.
            var length = NativeMethods.GetConnectAttributeString(
                connectionHandle, attribute, valuePtr, valuePtr.Capacity * sizeof(char), ref valueLength);

            return length;
        }

        /// <inheritdoc />
        public ReturnCode SetConnectAttributeInt(
            Handle connectionHandle, ConnectionAttribute attribute, long valuePtr)
        {
            // The integer value itself goes in the value-pointer slot by value. The buffer length
            // of 0 is passed as is and carries no size.
            return NativeMethods.SetConnectAttributeInt(
                connectionHandle, attribute, valuePtr, 0);
        }

        /// <summary>
        /// Contains methods used for native calls.
        /// </summary>
        private static class NativeMethods
        {
            #region statement

            /// <summary>
            /// Returns the number of columns in a result set.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="columnCount">Columns returned</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLNumResultCols")]
            internal static extern ReturnCode SqlNumResultCols(Handle statementHandle, ref int columnCount);

            /// <summary>
            /// Fetches the next row of the result set.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLFetch")]
            internal static extern ReturnCode SqlFetch(Handle statementHandle);

            #endregion

            #region connection

            /// <summary>
            /// Close an active connection.
            /// </summary>
            /// <param name="connectionHandle">Connection handle</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLDisconnect")]
            internal static extern ReturnCode SqlDisconnect(Handle connectionHandle);
            #endregion

            #region environment

            /// <summary>
            /// Obtains an environment handle. One environment handle is used for one environment.
            /// </summary>
            /// <param name="envHandle">Environment handle</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLAllocEnv")]
            internal static extern ReturnCode SqlAllocEnv(ref Handle envHandle);

            /// <summary>
            /// Allocate a handle
            /// </summary>
            /// <param name="handleType">Handle type</param>
            /// <param name="inputHandle">Handle2 type may be SQL_HANDLE_ENV or SQL_HANDLE_DBC</param>
            /// <param name="envHandle">Handle of the allocated environment or connection</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLAllocHandle")]
            internal static extern ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref
                Handle envHandle);

            /// <summary>
            /// Free a handle resource
            /// </summary>
            /// <param name="handleType">Handle type</param>
            /// <param name="handle">Handle to free</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLFreeHandle")]
            internal static extern ReturnCode SqlFreeHandle(
                HandleType handleType, Handle handle);

            /// <summary>
            /// Get driver description and attributes for a driver
            /// </summary>
            /// <param name="environment">Handle of environment</param>
            /// <param name="direction">Direction</param>
            /// <param name="driverDescription">Driver description</param>
            /// <param name="driverDescriptionBufferLenIn">Driver description buffer length in</param>
            /// <param name="driverDescriptionBufferLenOut">Driver description buffer length out</param>
            /// <param name="driverAttributes">Driver attributes</param>
            /// <param name="driverAttributesLenIn">Driver attributes length in</param>
            /// <param name="driverAttributesLenOut">Driver attributes length out</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false, EntryPoint = "SQLDriversW")]
            internal static extern ReturnCode SqlDrivers(
                Handle environment, Direction direction, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder driverDescription,
                short driverDescriptionBufferLenIn, ref short driverDescriptionBufferLenOut, char[] driverAttributes,
                short driverAttributesLenIn, ref short driverAttributesLenOut);

            /// <summary>
            /// Retrieve data source name and description.
            /// </summary>
            /// <param name="environment">Handle of environment</param>
            /// <param name="direction">Direction</param>
            /// <param name="serverName">Server name</param>
            /// <param name="serverNameBufferLenIn">Buffer length of server name</param>
            /// <param name="serverNameBufferLenOut">Actual length of returned value for server name</param>
            /// <param name="description">Description of the server</param>
            /// <param name="descriptionLenIn">Buffer length of description</param>
            /// <param name="descriptionLenOut">Actual length of returned value for description</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLDataSourcesW" )]
            internal static extern ReturnCode SqlDataSources(
                Handle environment, Direction direction, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder serverName,
                short serverNameBufferLenIn, ref short serverNameBufferLenOut,
                [MarshalAs(UnmanagedType.LPWStr)] StringBuilder description, short descriptionLenIn,
                ref short descriptionLenOut);

            /// <summary>
            ///  Return diagnostic information.
            /// </summary>
            /// <param name="handleType">Handle type</param>
            /// <param name="handle">Handle param</param>
            /// <param name="recNumber">Record number</param>
            /// <param name="sqlState">SQL state</param>
            /// <param name="nativeErrorPtr">Native error</param>
            /// <param name="messageText">Message text</param>
            /// <param name="bufferLength">Buffer length</param>
            /// <param name="textLengthPtr">Text lenght</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, EntryPoint = "SQLGetDiagRecW")]
            internal static extern ReturnCode SqlGetDiagnosticRecord(
                HandleType handleType, Handle handle, int recNumber, ref SqlState sqlState, 
                ref IntPtr nativeErrorPtr, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder messageText, 
                int bufferLength, ref IntPtr textLengthPtr);

            /// <summary>
            ///  Sets attributes that can be specified at the environment level.
            /// </summary>
            /// <param name="envHandle">environment handle</param>
            /// <param name="attribute">attribute type</param>
            /// <param name="valuePointer">should be set to null</param>
            /// <param name="valueLength">Length of value when SQL_ATTR_CONNECTION_POOLING used</param>
            /// <returns>Return value</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLSetEnvAttr")]
            internal static extern ReturnCode SqlSetEnvAttrLong(
                Handle envHandle, EnvironmentAttribute attribute, long valuePointer, ref long valueLength);

            #endregion

            #region info

            /// <summary>
            /// Returns information supported by a driver and the driver.
            /// </summary>
            /// <param name="connectionHandle">Connection handle</param>
            /// <param name="functionId">Function ID</param>
            /// <param name="supported">Function supported</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLGetFunctions")]
            internal static extern ReturnCode SqlGetFunctions(
                Handle connectionHandle, FunctionId functionId, ref short supported);

            /// <summary>
            /// Returns the result descriptor of one column in the result set.
            /// </summary>
            /// <param name="statementHandle">Handle of the statement handler</param>
            /// <param name="columnHandle">Column handle</param>
            /// <param name="columnName">Column names</param>
            /// <param name="bufferLength">Buffer length of column name</param>
            /// <param name="nameLength">The length of column name</param>
            /// <param name="dataType">The SQL data type of the column</param>
            /// <param name="columnSize">The column size</param>
            /// <param name="decimalDigits">The number of decimal digits supported</param>
            /// <param name="nullable">Indicates if the column supports NULL values</param>
            /// <returns>Driver return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLDescribeColW")]
            internal static extern ReturnCode SqlDescribeCol(
                Handle statementHandle, short columnHandle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder columnName, short bufferLength,
                ref short nameLength, ref OdbcTypeCode dataType, ref IntPtr columnSize, ref short decimalDigits,
                ref Nullable nullable);

            /// <summary>
            /// Returns general information about the driver and data source associated with a connection.
            /// </summary>
            /// <param name="connectionHandle">Handle of the connection</param>
            /// <param name="infoType">Information type</param>
            /// <param name="infoValue">Value of the returned information</param>
            /// <param name="stringLength1">Buffered length</param>
            /// <param name="stringLength">Length of the returned value</param>
            /// <returns>Driver return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, EntryPoint = "SQLGetInfoW", ThrowOnUnmappableChar = true)]
            internal static extern ReturnCode SqlGetInfoString(
                Handle connectionHandle, InfoType infoType, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder infoValue, IntPtr stringLength1,
                ref IntPtr stringLength);

            /// <summary>
            /// Extract Data fromm Column of Result Set
            /// </summary>
            /// <param name="statementHandle">Handle of statement</param>
            /// <param name="colOrParam">Which column in results set</param>
            /// <param name="targetType">SQl Type of value in binding</param>
            /// <param name="targetValue">Descripction</param>
            /// <param name="bufferLength">Buffer length for input data</param>
            /// <param name="strLenOrIndPtr">Length or indicator for the value of the target value</param>
            /// <returns>Value from driver</returns>
            /// <remarks>ref keyword is only needed for specifying parameter type.</remarks>
            [DllImport(OdbcDllName, EntryPoint = "SQLGetData", CharSet = CharSet.Unicode)]
            internal static extern ReturnCode GetStringData(
                Handle statementHandle, int colOrParam, SqlCType targetType, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder targetValue,
                int bufferLength, ref nint strLenOrIndPtr);

            /// <summary>
            /// Data type info
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="type">Input parameter type type</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLGetTypeInfo")]
            internal static extern ReturnCode SqlTypeInfo(Handle statementHandle, OdbcTypeCode type);

            /// <summary>
            /// Returns general information about the driver and data source associated with a connection.
            /// </summary>
            /// <param name="connectionHandle">Connection handle</param>
            /// <param name="infoType">Info type</param>
            /// <param name="infoValue">Value of the returned information</param>
            /// <param name="stringLength1">Buffered length</param>
            /// <param name="stringLength">The Length of the returned value</param>
            /// <returns>Driver return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true,
                EntryPoint = "SQLGetInfoW")]
            internal static extern ReturnCode SqlGetInfoInt(
                Handle connectionHandle, InfoType infoType, ref int infoValue, IntPtr stringLength1,
                ref IntPtr stringLength);

            /// <summary>
            /// Return properties of a connection that are supported by the driver.
            /// </summary>
            /// <param name="connectionHandle">Connection handle</param>
            /// <param name="inConnectionString">Input connection string</param>
            /// <param name="stringLength1">Input buffer length</param>
            /// <param name="outConnectionString">Output connection string</param>
            /// <param name="outConnectionStringLenIn">Max string length in bytes</param>
            /// <param name="outConnectionStringLenOut">Length of outConnectionString</param>
            /// <returns>Driver return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLBrowseConnectW")]
            internal static extern ReturnCode SqlBrowseConnect(
                Handle connectionHandle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder inConnectionString, int stringLength1,
                [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outConnectionString, int outConnectionStringLenIn,
                IntPtr outConnectionStringLenOut);

            /// <summary>
            /// Returns the list of input and output parameters, as well as the columns that make up the result set for the specified procedures.
            /// </summary>
            /// <param name="statementHandle">Handle of the statement handler</param>
            /// <param name="catalogName">Name of the catalog</param>
            /// <param name="nameLength">The length of device name</param>
            /// <param name="schemaName">Name of the schema</param>
            /// <param name="nameLength2">The length of schema definition</param>
            /// <param name="procName">Name of table</param>
            /// <param name="nameLength3">The length of table definition</param>
            /// <param name="columnName">Which column to return info about</param>
            /// <param name="nameLength4">Length of types definition</param>
            /// <returns>OpenODBC return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLProcedureColumnsW")]
            internal static extern ReturnCode SqlProcedureColumns(
                Handle statementHandle, [MarshalAs(UnmanagedType.LPWStr)] string catalogName, int nameLength, [MarshalAs(UnmanagedType.LPWStr)] string schemaName, int nameLength2,
                [MarshalAs(UnmanagedType.LPWStr)] string procName, int nameLength3, [MarshalAs(UnmanagedType.LPWStr)] string columnName, int nameLength4);

            /// <summary>
            /// Connects to a data source using a connection string.
            /// </summary>
            /// <param name="connectionHandle">Connection handle</param>
            /// <param name="windowHandle">Handle to window</param>
            /// <param name="connectionString">Connection strings</param>
            /// <param name="connectionStringLength">Connection string length</param>
            /// <param name="outConnectionString">Output connection string</param>
            /// <param name="outStringLength">Length of output connection string</param>
            /// <param name="resultLength">Length of result</param>
            /// <param name="driverCompletion">Driver completion</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLDriverConnectW")]
            internal static extern ReturnCode SqlDriverConnect(
                Handle connectionHandle, IntPtr windowHandle, [MarshalAs(UnmanagedType.LPWStr)] string connectionString,
                int connectionStringLength, StringBuilder outConnectionString, int outStringLength, ref int resultLength,
                DriverCompletion driverCompletion);

            /// <summary>
            /// Returns the list of table, catalog, or schema names, and table types, stored in a specific data source.
            /// </summary>
            /// <param name="statementHandle">Handle of the statement handler</param>
            /// <param name="catalogName">Name of the catalog</param>
            /// <param name="nameLength1">The length of catalog definition</param>
            /// <param name="schemaName">Name of the schema</param>
            /// <param name="nameLength2">The length of schema definition</param>
            /// <param name="tableName">Name of table</param>
            /// <param name="nameLength3">The length of table definition</param>
            /// <param name="tableType">The type of table</param>
            /// <param name="nameLength4">Length of types definition</param>
            /// <returns>OpenODBC return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLTablesW")]
            internal static extern ReturnCode SqlTables(
                Handle statementHandle, [MarshalAs(UnmanagedType.LPWStr)] string catalogName, int nameLength1, [MarshalAs(UnmanagedType.LPWStr)] string schemaName, int nameLength2,
                [MarshalAs(UnmanagedType.LPWStr)] string tableName, int nameLength3, [MarshalAs(UnmanagedType.LPWStr)] string tableType, int nameLength4);

            /// <summary>
            /// Returns a list of procedure names stored in a specific data source.
            /// </summary>
            /// <param name="statementHandle">Handle of the statement handler</param>
            /// <param name="catalogName">Name of the catalog</param>
            /// <param name="nameLength">The length of device name</param>
            /// <param name="schemaName">Name of the schema</param>
            /// <param name="nameLength2">The length of schema definition</param>
            /// <param name="procName">Name of table</param>
            /// <param name="nameLength3">The length of table definition</param>
            /// <returns>OpenODBC return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLProceduresW")]
            internal static extern ReturnCode SqlProcedures(
                Handle statementHandle, [MarshalAs(UnmanagedType.LPWStr)] string catalogName, int nameLength, [MarshalAs(UnmanagedType.LPWStr)] string schemaName, int nameLength2,
                [MarshalAs(UnmanagedType.LPWStr)] string procName, int nameLength3);

            /// <summary>
            /// Returns the list of columns in a specified table or
            /// the list of columns associated with a specified procedure.
            /// </summary>
            /// <param name="statementHandle">Handle of the statement handler</param>
            /// <param name="catalogName">Name of the catalog</param>
            /// <param name="nameLength1">The length of catalog definition</param>
            /// <param name="schemaName">Name of the schema</param>
            /// <param name="nameLength2">The length of schema definition</param>
            /// <param name="tableName">Name of table</param>
            /// <param name="nameLength3">The length of table definition</param>
            /// <param name="columnName">Which column to return info about</param>
            /// <param name="nameLength4">Length of types definition</param>
            /// <returns>OpenODBC return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLColumnsW")]
            internal static extern ReturnCode SqlColumnsW(
                Handle statementHandle, [MarshalAs(UnmanagedType.LPWStr)] string catalogName, int nameLength1, [MarshalAs(UnmanagedType.LPWStr)] string schemaName, int nameLength2,
                [MarshalAs(UnmanagedType.LPWStr)] string tableName, int nameLength3, [MarshalAs(UnmanagedType.LPWStr)] string columnName, int nameLength4);

            /// <summary>
            /// Gets a list of foreign keys.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="primaryKeyCatalogName">Primary key catalog name</param>
            /// <param name="primaryKeyCatalogNameLength">Primary key catalog name length</param>
            /// <param name="primaryKeySchemaName">Primary key schema name</param>
            /// <param name="primaryKeySchemaNameLength">Primary key schema name length</param>
            /// <param name="primaryKeyTableName">Primary key table name</param>
            /// <param name="primaryKeyTableNameLength">Primary key table name length</param>
            /// <param name="foreignKeyCatalogName">Foreign key catalog name</param>
            /// <param name="foreignKeyCatalogNameLength">Foregin key catalog name length</param>
            /// <param name="foreignKeySchemaName">Foreign key schema name</param>
            /// <param name="foreignKeySchemaNameLength">Foreign key schema name length</param>
            /// <param name="foreignKeyTableName">Foreign key table name</param>
            /// <param name="foreignKeyTableNameLength">Foreign key catalog name length</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLForeignKeysW")]
            [SuppressMessage("Major Code Smell", "S107:Methods should not have too many parameters", Justification = "Is mimicking the ODBC driver signature.")]
            internal static extern ReturnCode SqlForeignKeys(
                Handle statementHandle,
                [MarshalAs(UnmanagedType.LPWStr)] string primaryKeyCatalogName,
                int primaryKeyCatalogNameLength,
                [MarshalAs(UnmanagedType.LPWStr)] string primaryKeySchemaName,
                int primaryKeySchemaNameLength,
                [MarshalAs(UnmanagedType.LPWStr)] string primaryKeyTableName,
                int primaryKeyTableNameLength,
                [MarshalAs(UnmanagedType.LPWStr)] string foreignKeyCatalogName,
                int foreignKeyCatalogNameLength,
                [MarshalAs(UnmanagedType.LPWStr)] string foreignKeySchemaName,
                int foreignKeySchemaNameLength,
                [MarshalAs(UnmanagedType.LPWStr)] string foreignKeyTableName,
                int foreignKeyTableNameLength
                );

            /// <summary>
            /// Gets the column names that make up the primary key of a table.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="catalogName">Name of the catalog</param>
            /// <param name="catalogNameLength">Length of the catalog name</param>
            /// <param name="schemaName">Name of the schema</param>
            /// <param name="schemaNameLength">Length of the schema name</param>
            /// <param name="tableName">Name of the table</param>
            /// <param name="tableNameLength">Length of the table name</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLPrimaryKeysW")]
            internal static extern ReturnCode SqlPrimaryKeys(Handle statementHandle, [MarshalAs(UnmanagedType.LPWStr)] string catalogName, int catalogNameLength, [MarshalAs(UnmanagedType.LPWStr)] string schemaName, int schemaNameLength, [MarshalAs(UnmanagedType.LPWStr)] string tableName, int tableNameLength);

            /// <summary>
            /// SQLNativeSQL translates the query string and returns the translation in a buffer.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="inStatement">Statement text to be translated, can be an ODBC SQL statement or empty</param>
            /// <param name="textLength">Length of input string</param>
            /// <param name="outStatementText">Buffer in which to return the translated text string</param>
            /// <param name="bufferLength">Length of output statement</param>
            /// <param name="textLength2Ptr">Pointer to char array, which returns total input "inStatementText" to be translated</param>
            /// <returns>Driver return</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLNativeSqlW")]
            internal static extern ReturnCode NativeSql(Handle statementHandle, string inStatement, int textLength, StringBuilder outStatementText, int bufferLength, ref int textLength2Ptr);

            /// <summary>
            /// Executes a statement directly.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="statement">Statement to run</param>
            /// <param name="length">The length of the statement</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLExecDirectW")]
            internal static extern ReturnCode ExecDirect(Handle statementHandle, string statement, int length);

            /// <summary>
            /// Returns the current setting of a statement attribute that accepts integer values.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="attribute">Statement attribute</param>
            /// <param name="value">Pointer to a buffer in which to return the current value of the attribute specified by Attribute.</param>
            /// <param name="bufferLength">Integer attributes are four-byte values</param>
            /// <param name="valueLength">Returns the total number of bytes (excluding the null-termination byte for character data) available to return in Value</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLGetStmtAttrW")]
            internal static extern ReturnCode GetStmtIntegerAttr(
                Handle statementHandle, StatementAttribute attribute, ref int value, int bufferLength,
                ref int valueLength);

            /// <summary>
            /// Returns the current setting of a statement attribute that accepts unsigned integer values.
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="attribute">Statement attribute</param>
            /// <param name="value">Pointer to a buffer in which to return the current value of the attribute specified by Attribute.</param>
            /// <param name="bufferLength">Size of the value buffer in bytes</param>
            /// <param name="valueLength">Returns the total number of bytes (excluding the null-termination byte for character data) available to return in Value</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLGetStmtAttrW")]
            internal static extern ReturnCode GetStmtULenAttr(
                Handle statementHandle, StatementAttribute attribute, ref IntPtr value, int bufferLength,
                ref int valueLength);

            /// <summary>
            /// Associates a user-allocated buffer with a column in a result set and causes an error if
            /// the combination of C data type identifier and length buffer size is incompatible
            /// with the C data buffer.
            /// </summary>
            /// <param name="statementHandle">Handle of the statement handle</param>
            /// <param name="columnNumber">Specifies the result set column</param>
            /// <param name="typeCode">Specifies the type of the C data structure</param>
            /// <param name="targetValue">Pointer to the target buffer</param>
            /// <param name="bufferLength">Length of the buffer</param>
            /// <param name="strLenOrInd">Indicates an error or length of buffer</param>
            /// <returns>Driver return</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLBindCol")]
            internal static extern ReturnCode BindCol(
                Handle statementHandle, short columnNumber, SqlCType typeCode, IntPtr targetValue, 
                IntPtr bufferLength, IntPtr strLenOrInd);

            /// <summary>
            /// Describes a column in a result set
            /// </summary>
            /// <param name="statementHandle">Statement handle</param>
            /// <param name="columnNumber">Column number</param>
            /// <param name="fieldIdentifier">Field identifier</param>
            /// <param name="charAttribute">Character attribute</param>
            /// <param name="bufferLength">Buffer length</param>
            /// <param name="stringLength">String length</param>
            /// <param name="numericAttribute">Numeric attribute</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true, EntryPoint = "SQLColAttributeW")]
            internal static extern ReturnCode SqlColAttribute(
                Handle statementHandle, short columnNumber, short fieldIdentifier, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder charAttribute, 
                short bufferLength, ref short stringLength, ref IntPtr numericAttribute);

            /// <summary>
            /// Gets the value of an attribute found on the connection.
            /// </summary>
            /// <param name="connectionHandle">Handle of the connection</param>
            /// <param name="attribute">Attribute to get</param>
            /// <param name="valuePtr">The attribute return value</param>
            /// <param name="bufferLength">Length of the buffer</param>
            /// <param name="valueLength">The length of the value</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLGetConnectAttr")]
            internal static extern ReturnCode GetConnectAttributeInt(
                Handle connectionHandle, ConnectionAttribute attribute, ref long valuePtr, long bufferLength,
                ref long valueLength);

            /// <summary>
            /// Gets the value of an attribute found on the connection.
            /// </summary>
            /// <param name="connectionHandle">Handle of the connection</param>
            /// <param name="attribute">Attribute to get</param>
            /// <param name="valuePtr">The attribute return value</param>
            /// <param name="bufferLength">Length of the buffer</param>
            /// <param name="valueLength">The length of the value</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, CharSet = CharSet.Unicode, EntryPoint = "SQLGetConnectAttrW")]
            internal static extern ReturnCode GetConnectAttributeString(
                Handle connectionHandle, ConnectionAttribute attribute, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder valuePtr,
                long bufferLength, ref long valueLength);

            /// <summary>
            /// Sets connection attributes for a specified connection.
            /// </summary>
            /// <param name="connectionHandle">Handle of the connection</param>
            /// <param name="attribute">Attribute to set</param>
            /// <param name="valuePtr">The attribute value</param>
            /// <param name="bufferLength">Length of the buffer</param>
            /// <returns>Return code</returns>
            [DllImport(OdbcDllName, EntryPoint = "SQLSetConnectAttr")]
            internal static extern ReturnCode SetConnectAttributeInt(
                Handle connectionHandle, ConnectionAttribute attribute, long valuePtr, long bufferLength);
            #endregion
        }
    }
}
