/*
 * Forwards each IOdbcDriverManager call unchanged to a wrapped root manager, passing every
 * argument through and returning root's ReturnCode as is. The wrapper holds no state besides root,
 * so its behavior is exactly root's until a subclass overrides a virtual method. An override can
 * add work and still reach the original through Root. StringBuilder buffers are handed on as the
 * same instances, and ref or out parameters are forwarded by reference, so whatever root writes
 * lands directly in the caller's variables.
 */
using System.Text;

using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Wraps the default ODBC driver manager so that calls can be intercepted by overriding them.
    /// </summary>
    internal class OdbcDriverManagerProxy : IOdbcDriverManager
    {
        /// <summary>
        /// The only state: the manager that all calls are delegated to, fixed at construction.
        /// </summary>
        private readonly IOdbcDriverManager root;

        /// <summary>
        /// Root is stored without a check and every method dereferences it, so a null root surfaces
        /// as a NullReferenceException on the first call rather than here.
        /// </summary>
        public OdbcDriverManagerProxy(IOdbcDriverManager root)
        {
            this.root = root;
        }

        /// <summary>
        /// Gives subclasses the wrapped manager so an override can run the original behavior before
        /// or after its own logic, or skip it entirely.
        /// </summary>
        protected IOdbcDriverManager Root => this.root;

        /// <summary>
        /// Freeing goes straight to root; an override that does not forward this call leaves the
        /// handle allocated in the underlying driver manager.
        /// </summary>
        public virtual ReturnCode SqlFreeHandle(HandleType handleType, Handle handle)
        {
            return this.root.SqlFreeHandle(handleType, handle);
        }

        /// <summary>
        /// outputHandle is passed by ref, so the handle root allocates is written straight into the
        /// caller's variable with no copy step in between.
        /// </summary>
        public virtual ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle)
        {
            return this.root.SqlAllocHandle(handleType, inputHandle, ref outputHandle);
        }

        public virtual ReturnCode SqlAllocEnv(ref Handle envHandle)
        {
            return this.root.SqlAllocEnv(ref envHandle);
        }

        public virtual ReturnCode SqlDisconnect(Handle connectionHandle)
        {
            return this.root.SqlDisconnect(connectionHandle);
        }

        /// <summary>
        /// The attribute array and both lengths are ref, so root may replace the array and report
        /// lengths that the caller sees directly; Direction selects the first or next entry in
        /// ODBC's enumeration pattern.
        /// </summary>
        public virtual ReturnCode SqlDrivers(Handle environment, Direction direction, StringBuilder driverDescription, ref short driverDescriptionBufferLenOut, ref char[] driverAttributes, ref short driverAttributesLenOut)
        {
            return this.root.SqlDrivers(environment, direction, driverDescription, ref driverDescriptionBufferLenOut, ref driverAttributes, ref driverAttributesLenOut);
        }

        /// <summary>
        /// serverName and description are the caller's own builders, filled in place by root;
        /// nothing is copied or trimmed on the way back.
        /// </summary>
        public virtual ReturnCode SqlDataSources(Handle environment, Direction direction, StringBuilder serverName, StringBuilder description)
        {
            return this.root.SqlDataSources(environment, direction, serverName, description);
        }

        /// <summary>
        /// Diagnostics pass through unaltered, so an override that wraps other calls can still read
        /// the records root produced for the same handle.
        /// </summary>
        public virtual ReturnCode GetDiagnosticRecord(HandleType handleType, Handle handle, int recNumber, StringBuilder sqlState, ref nint nativeErrorPtr, StringBuilder messageText, ref nint textLengthPtr)
        {
            return this.root.GetDiagnosticRecord(handleType, handle, recNumber, sqlState, ref nativeErrorPtr, messageText, ref textLengthPtr);
        }

        public virtual ReturnCode SqlSetEnvAttrLong(Handle envHandle, EnvironmentAttribute attribute, long valuePointer, ref long valueLength)
        {
            return this.root.SqlSetEnvAttrLong(envHandle, attribute, valuePointer, ref valueLength);
        }

        public virtual ReturnCode Fetch(Handle statementHandle)
        {
            return this.root.Fetch(statementHandle);
        }

        /// <summary>
        /// Seven results come back through columnName and the ref parameters; the proxy supplies no
        /// defaults, so after a failing ReturnCode they hold whatever root left in them.
        /// </summary>
        public virtual ReturnCode DescribeCol(Handle statementHandle, short columnHandle, StringBuilder columnName, short bufferLength, ref short nameLength, ref OdbcTypeCode dataType, ref nint columnSize, ref short decimalDigits, ref Nullable nullable)
        {
            return this.root.DescribeCol(statementHandle, columnHandle, columnName, bufferLength, ref nameLength, ref dataType, ref columnSize, ref decimalDigits, ref nullable);
        }

        public virtual ReturnCode SqlGetInfoString(Handle connectionHandle, InfoType infoType, StringBuilder infoValue, nint stringLength1, ref nint stringLength)
        {
            return this.root.SqlGetInfoString(connectionHandle, infoType, infoValue, stringLength1, ref stringLength);
        }

        /// <summary>
        /// targetValue and bufferLength go to root as given, and the length or indicator root
        /// writes comes back through strLenOrIndPtr.
        /// </summary>
        public virtual ReturnCode GetStringData(Handle statementHandle, int colOrParam, short targetType, StringBuilder targetValue, int bufferLength, ref int strLenOrIndPtr)
        {
            return this.root.GetStringData(statementHandle, colOrParam, targetType, targetValue, bufferLength, ref strLenOrIndPtr);
        }

        public virtual ReturnCode NumResultCols(Handle statementHandle, ref int columnCount)
        {
            return this.root.NumResultCols(statementHandle, ref columnCount);
        }

        public virtual ReturnCode TypeInfo(Handle statementHandle, OdbcTypeCode type)
        {
            return this.root.TypeInfo(statementHandle, type);
        }

        public virtual ReturnCode SqlGetInfoInt(Handle connectionHandle, InfoType infoType, ref int infoValue, nint stringLength1, ref nint stringLength)
        {
            return this.root.SqlGetInfoInt(connectionHandle, infoType, ref infoValue, stringLength1, ref stringLength);
        }

        public virtual ReturnCode SqlBrowseConnect(Handle connectionHandle, StringBuilder inConnectionString, int stringLength1, StringBuilder outConnectionString, int outConnetionStringLenIn, nint outConnetionStringLenOut)
        {
            return this.root.SqlBrowseConnect(connectionHandle, inConnectionString, stringLength1, outConnectionString, outConnetionStringLenIn, outConnetionStringLenOut);
        }

        public virtual ReturnCode ProcedureColumns(Handle statementHandle, string catalogName, string schemaName, string procName, string columnName)
        {
            return this.root.ProcedureColumns(statementHandle, catalogName, schemaName, procName, columnName);
        }

        /// <summary>
        /// windowHandle and driverCompletion pass through untouched, so any prompting depends
        /// wholly on root; the completed string lands in outConnectionString with its length in
        /// resultLength.
        /// </summary>
        public virtual ReturnCode DriverConnect(Handle connectionHandle, nint windowHandle, string connectionString, StringBuilder outConnectionString, ref int resultLength, DriverCompletion driverCompletion)
        {
            return this.root.DriverConnect(connectionHandle, windowHandle, connectionString, outConnectionString, ref resultLength, driverCompletion);
        }

        public virtual ReturnCode Tables(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType)
        {
            return this.root.Tables(statementHandle, catalogName, schemaName, tableName, tableType);
        }

        public virtual ReturnCode NativeSql(Handle connectionHandle, string inStatement, StringBuilder outStatement)
        {
            return this.root.NativeSql(connectionHandle, inStatement, outStatement);
        }

        public virtual ReturnCode GetFunctions(Handle connectionHandle, FunctionId functionId, ref short supported)
        {
            return this.root.GetFunctions(connectionHandle, functionId, ref supported);
        }

        public virtual ReturnCode Procedures(Handle statementHandle, string catalogName, string schemaName, string procName)
        {
            return this.root.Procedures(statementHandle, catalogName, schemaName, procName);
        }

        public virtual ReturnCode SqlColumns(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType)
        {
            return this.root.SqlColumns(statementHandle, catalogName, schemaName, tableName, tableType);
        }

        public virtual ReturnCode SqlForeignKeys(Handle statementHandle, string primaryKeyCatalogName, string primaryKeySchemaName, string primaryKeyTableName, string foreignKeyCatalogName, string foreignKeySchemaName, string foreignKeyTableName)
        {
            return this.root.SqlForeignKeys(statementHandle, primaryKeyCatalogName, primaryKeySchemaName, primaryKeyTableName, foreignKeyCatalogName, foreignKeySchemaName, foreignKeyTableName);
        }

        public virtual ReturnCode SqlPrimaryKeys(Handle statementHandle, string catalogName, string schemaName, string tableName)
        {
            return this.root.SqlPrimaryKeys(statementHandle, catalogName, schemaName, tableName);
        }

        /// <summary>
        /// The statement text reaches root verbatim; overriding this method is the point where
        /// executed SQL can be observed or altered.
        /// </summary>
        public virtual ReturnCode ExecDirect(Handle statementHandle, string statement)
        {
            return this.root.ExecDirect(statementHandle, statement);
        }

        /// <summary>
        /// Because value is out, root must assign it, and the proxy returns that value along with
        /// the code.
        /// </summary>
        public virtual ReturnCode GetStmtIntegerAttr(Handle statementHandle, StatementAttribute attribute, out int value)
        {
            return this.root.GetStmtIntegerAttr(statementHandle, attribute, out value);
        }

        public virtual ReturnCode GetStmtULenAttr(Handle statementHandle, StatementAttribute attribute, out long value)
        {
            return this.root.GetStmtULenAttr(statementHandle, attribute, out value);
        }

        /// <summary>
        /// Pointers and lengths are passed by value, so root binds the caller's memory directly,
        /// and those buffers must outlive the binding regardless of this proxy.
        /// </summary>
        public virtual ReturnCode BindCol(Handle statementHandle, short columnNumber, SqlCType typeCode, nint targetValue, nint bufferLength, nint strLenOrInd)
        {
            return this.root.BindCol(statementHandle, columnNumber, typeCode, targetValue, bufferLength, strLenOrInd);
        }

        /// <summary>
        /// This method and the three after it are not virtual, so a subclass cannot intercept them
        /// by overriding, and calls to them always reach root unchanged.
        /// </summary>
        public ReturnCode SqlColAttribute(Handle statementHandle, short columnNumber, short fieldIdentifier, StringBuilder charAttribute, short bufferLength, ref short stringLength, ref nint numericAttribute)
        {
            return this.root.SqlColAttribute(statementHandle, columnNumber, fieldIdentifier, charAttribute, bufferLength, ref stringLength, ref numericAttribute);
        }

        public ReturnCode GetConnectAttributeInt(Handle connectionHandle, ConnectionAttribute attribute, out long valuePtr)
        {
            return this.root.GetConnectAttributeInt(connectionHandle, attribute, out valuePtr);
        }

        public ReturnCode GetConnectAttributeString(Handle connectionHandle, ConnectionAttribute attribute, StringBuilder valuePtr)
        {
            return this.root.GetConnectAttributeString(connectionHandle, attribute, valuePtr);
        }

        /// <summary>
        /// Setting a connection attribute always reaches root, since this method cannot be
        /// overridden.
        /// </summary>
        public ReturnCode SetConnectAttributeInt(Handle connectionHandle, ConnectionAttribute attribute, long valuePtr)
        {
            return this.root.SetConnectAttributeInt(connectionHandle, attribute, valuePtr);
        }
    }
}
