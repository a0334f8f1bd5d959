using System;
using System.Text;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// The calls into the ODBC driver manager (odbc32.dll on Windows, libodbc on Unix); each
	/// answers the native ReturnCode unchanged.
	/// </summary>
	internal interface IOdbcDriverManager
	{
		ReturnCode SqlFreeHandle(HandleType handleType, Handle handle);

		ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle);

		ReturnCode SqlAllocEnv(ref Handle envHandle);

		ReturnCode SqlDisconnect(Handle connectionHandle);

		ReturnCode SqlDrivers(Handle environment, Direction direction, StringBuilder driverDescription, ref short driverDescriptionBufferLenOut, ref char[] driverAttributes, ref short driverAttributesLenOut);

		ReturnCode SqlDataSources(Handle environment, Direction direction, StringBuilder serverName, StringBuilder description);

		ReturnCode NativeSql(Handle connectionHandle, string inStatement, StringBuilder outStatement);

		ReturnCode GetFunctions(Handle connectionHandle, FunctionId functionId, ref short supported);

		ReturnCode GetDiagnosticRecord(HandleType handleType, Handle handle, int recNumber, StringBuilder sqlState, ref IntPtr nativeErrorPtr, StringBuilder messageText, ref IntPtr textLengthPtr);

		ReturnCode SqlSetEnvAttrLong(Handle envHandle, EnvironmentAttribute attribute, long valuePointer, ref long valueLength);

		ReturnCode Fetch(Handle statementHandle);

		ReturnCode DescribeCol(Handle statementHandle, short columnHandle, StringBuilder columnName, short bufferLength, ref short nameLength, ref OdbcTypeCode dataType, ref IntPtr columnSize, ref short decimalDigits, ref Nullable nullable);

		ReturnCode SqlGetInfoString(Handle connectionHandle, InfoType infoType, StringBuilder infoValue, IntPtr stringLength1, ref IntPtr stringLength);

		ReturnCode GetStringData(Handle statementHandle, int colOrParam, short targetType, StringBuilder targetValue, int bufferLength, ref int strLenOrIndPtr);

		ReturnCode NumResultCols(Handle statementHandle, ref int columnCount);

		ReturnCode TypeInfo(Handle statementHandle, OdbcTypeCode type);

		ReturnCode SqlGetInfoInt(Handle connectionHandle, InfoType infoType, ref int infoValue, IntPtr stringLength1, ref IntPtr stringLength);

		ReturnCode SqlBrowseConnect(Handle connectionHandle, StringBuilder inConnectionString, int stringLength1, StringBuilder outConnectionString, int outConnectionStringLenIn, IntPtr outConnectionStringLenOut);

		ReturnCode ProcedureColumns(Handle statementHandle, string catalogName, string schemaName, string procName, string columnName);

		ReturnCode DriverConnect(Handle connectionHandle, IntPtr windowHandle, string connectionString, StringBuilder outConnectionString, ref int resultLength, DriverCompletion driverCompletion);

		ReturnCode Tables(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType);

		ReturnCode Procedures(Handle statementHandle, string catalogName, string schemaName, string procName);

		ReturnCode SqlColumns(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType);

		ReturnCode SqlForeignKeys(Handle statementHandle, string primaryKeyCatalogName, string primaryKeySchemaName, string primaryKeyTableName, string foreignKeyCatalogName, string foreignKeySchemaName, string foreignKeyTableName);

		ReturnCode SqlPrimaryKeys(Handle statementHandle, string catalogName, string schemaName, string tableName);

		ReturnCode ExecDirect(Handle statementHandle, string statement);

		ReturnCode GetStmtIntegerAttr(Handle statementHandle, StatementAttribute attribute, out int value);

		ReturnCode GetStmtULenAttr(Handle statementHandle, StatementAttribute attribute, out long value);

		ReturnCode BindCol(Handle statementHandle, short columnNumber, SqlCType typeCode, IntPtr targetValue, IntPtr bufferLength, IntPtr strLenOrInd);

		ReturnCode SqlColAttribute(Handle statementHandle, short columnNumber, short fieldIdentifier, StringBuilder charAttribute, short bufferLength, ref short stringLength, ref IntPtr numericAttribute);

		ReturnCode GetConnectAttributeInt(Handle connectionHandle, ConnectionAttribute attribute, out long valuePtr);

		ReturnCode GetConnectAttributeString(Handle connectionHandle, ConnectionAttribute attribute, StringBuilder valuePtr);

		ReturnCode SetConnectAttributeInt(Handle connectionHandle, ConnectionAttribute attribute, long valuePtr);
	}
}
