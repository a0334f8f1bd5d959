/*
 * Implements IOdbcDriverManager by forwarding every call to one export of the Windows ODBC driver
 * manager, odbc32.dll, through P/Invoke. Callers allocate handles (environment, then connection,
 * then statement) and pass them back into later calls, with catalog, execute and fetch calls
 * reading result sets on a statement handle. The public methods mostly fill in native buffer
 * lengths: from StringBuilder capacities, from string lengths with null treated as zero, or as
 * fixed sizes. Where a native value has a different width or type than the interface, they copy it
 * back after the call. No state is kept between calls; all state lives in the handles.
 */
using Elteno.Dxp.Data.Access.Odbc.Info;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Stateless, so one instance can serve any number of handles; each method returns the driver
	/// manager's ReturnCode unchanged and throws only on .NET-side faults such as a null string or
	/// builder argument.
	/// </summary>
	internal class NativeWindowsWrapper : IOdbcDriverManager
	{
		/// <summary>
		/// Library name shared by every DllImport below; the loader resolves it on the first call
		/// to each entry point, not when the class is created.
		/// </summary>
		public const string OdbcDllName = "odbc32.dll";

		/// <summary>
		/// Under ODBC rules, child handles go before their parent, and a connection handle must be
		/// disconnected with SqlDisconnect before it is freed.
		/// </summary>
		public ReturnCode SqlFreeHandle(HandleType handleType, Handle handle)
		{
			return NativeMethods.SqlFreeHandle(handleType, handle);
		}

		/// <summary>
		/// inputHandle is the parent of the new handle: the environment for a connection, the
		/// connection for a statement. The new handle is written into outputHandle by the driver
		/// manager.
		/// </summary>
		public ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle)
		{
			return NativeMethods.SqlAllocHandle(handleType, inputHandle, ref outputHandle);
		}

		/// <summary>
		/// Allocates an environment handle, which has no parent handle, straight into envHandle.
		/// </summary>
		public ReturnCode SqlAllocEnv(ref Handle envHandle)
		{
			return NativeMethods.SqlAllocEnv(ref envHandle);
		}

		public ReturnCode SqlDisconnect(Handle connectionHandle)
		{
			return NativeMethods.SqlDisconnect(connectionHandle);
		}

		/// <summary>
		/// Enumerates installed drivers one per call: Direction chooses first or next, and a return
		/// of no data ends the walk. The ref array is passed to the native side as a plain array;
		/// only its contents can change, not the reference.
		/// </summary>
		public ReturnCode SqlDrivers(
								Handle environment,
								Direction direction,
								StringBuilder driverDescription,
								ref short driverDescriptionBufferLenOut,
								ref char[] driverAttributes,
								ref short driverAttributesLenOut)
		{
			// Capacity and Length are cast to short, so buffers must stay within 32767 characters;
			// larger values keep only their low 16 bits.
			return NativeMethods.SqlDrivers(
								environment,
								direction,
								driverDescription,
								(short)driverDescription.Capacity,
								ref driverDescriptionBufferLenOut,
								driverAttributes,
								(short)driverAttributes.Length,
								ref driverAttributesLenOut);
		}

		/// <summary>
		/// Returns one data source name and description per call in the two builders, sized from
		/// their capacities. The lengths the driver reports land in the two locals and are
		/// discarded, so a truncated name is only visible through the return code.
		/// </summary>
		public ReturnCode SqlDataSources(Handle environment, Direction direction, StringBuilder serverName, StringBuilder description )
        {
			short länge=0;
			short länge2=0;
			return NativeMethods.SqlDataSources(
				environment,
				direction,
				serverName,
				(short)serverName.Capacity,
				ref länge,
				description,
				(short)description.Capacity,
				ref länge2);
		}

		/// <summary>
		/// Passes inStatement.Length (characters) and the builder's capacity. A null inStatement
		/// throws NullReferenceException before any native call, and the reported output length is
		/// dropped.
		/// </summary>
		public ReturnCode NativeSql(Handle connectionHandle, string inStatement, StringBuilder outStatement)
		{
			int outStatementLength = 0;
			return NativeMethods.NativeSql(connectionHandle, inStatement, inStatement.Length, outStatement, outStatement.Capacity, ref outStatementLength);
		}

		/// <summary>
		/// For a single function id, supported receives a true or false flag saying whether the
		/// driver implements that ODBC function.
		/// </summary>
		public ReturnCode GetFunctions(Handle connectionHandle, FunctionId functionId, ref short supported)
		{
			return NativeMethods.SqlGetFunctions(connectionHandle, functionId, ref supported);
		}

		/// <summary>
		/// Reads one diagnostic record: recNumber counts from 1 and a return of no data means no
		/// more records. The SQLSTATE comes back in a native struct and is copied into the caller's
		/// builder as text.
		/// </summary>
		public ReturnCode GetDiagnosticRecord(HandleType handleType, Handle handle, int recNumber, StringBuilder sqlState, ref nint nativeErrorPtr, StringBuilder messageText, ref nint textLengthPtr)
		{
			// A fresh SqlState per call, so no state from an earlier record carries over.
			SqlState sqlStateOut = SqlState.AllocNew();
			var retVal = NativeMethods.SqlGetDiagnosticRecord(
							handleType, handle, recNumber,
							ref sqlStateOut, ref nativeErrorPtr, messageText,
							messageText.Capacity, ref textLengthPtr);
			// Clear first, because the caller may reuse the builder; without it the new state
			// would be appended after the old one.
			sqlState.Clear();
			sqlState.Append((string)sqlStateOut);
			return retVal;
		}

		/// <summary>
		/// Integer environment attributes are passed by value in the pointer argument, the usual
		/// ODBC convention, so valuePointer holds the value itself rather than an address.
		/// </summary>
		public ReturnCode SqlSetEnvAttrLong(
							Handle envHandle,
							EnvironmentAttribute attribute,
							long valuePointer,
							ref long valueLength)
		{
			return NativeMethods.SqlSetEnvAttrLong(envHandle, attribute, valuePointer, ref valueLength);
		}

		/// <summary>
		/// Moves the cursor to the next row and fills any buffers bound with BindCol; a return of
		/// no data marks the end of the result set.
		/// </summary>
		public ReturnCode Fetch(Handle statementHandle)
		{
			return NativeMethods.SqlFetch(statementHandle);
		}

		/// <summary>
		/// The name buffer length sent to the driver is columnName.Capacity, cast to short.
		/// nameLength gets the full name length, which may exceed the capacity when the name was
		/// truncated.
		/// </summary>
		public ReturnCode DescribeCol(
							Handle statementHandle,
							short columnHandle,
							StringBuilder columnName,
							short bufferLength,
							ref short nameLength,
							ref OdbcTypeCode dataType,
							ref nint columnSize,
							ref short decimalDigits,
							ref Nullable nullable)
		{
			return NativeMethods.SqlDescribeCol(
							statementHandle,
							columnHandle,
							columnName,
							(short)columnName.Capacity,
							ref nameLength,
							ref dataType,
							ref columnSize,
							ref decimalDigits,
							ref nullable);
		}

		/// <summary>
		/// Both lengths come from the caller: stringLength1 is the buffer size handed to the driver
		/// and stringLength receives the full length of the value.
		/// </summary>
		public ReturnCode SqlGetInfoString(
							Handle connectionHandle,
							InfoType infoType,
							StringBuilder infoValue,
							nint stringLength1,
							ref nint stringLength)
		{
			return NativeMethods.SqlGetInfoString(connectionHandle, infoType, infoValue, stringLength1, ref stringLength);
		}

		/// <summary>
		/// Always requests wide-character data, with a byte length of twice the builder's capacity.
		/// For example, a capacity of 256 UTF-16 characters is sent as 512 bytes. The returned
		/// indicator can be a length or a negative code such as the ODBC null-data marker.
		/// </summary>
		public ReturnCode GetStringData(Handle statementHandle, int colOrParam, short targetType, StringBuilder targetValue,
			int bufferLength, ref int strLenOrIndPtr)
		{
			// The native indicator is pointer-sized, so it is widened here and cut back to int
			// after the call; the caller's incoming value is what the driver sees first.
			nint indicator = strLenOrIndPtr;
			var retVal = NativeMethods.GetStringData(statementHandle, colOrParam, SqlCType.WChar, targetValue, targetValue.Capacity * 2, ref indicator);
			strLenOrIndPtr = (int)indicator;
			return retVal;
		}

		/// <summary>
		/// Reports how many columns the current result set has; zero means the last statement
		/// produced no result set.
		/// </summary>
		public ReturnCode NumResultCols(Handle statementHandle, ref int columnCount)
		{
			return NativeMethods.SqlNumResultCols(statementHandle, ref columnCount);
		}

		/// <summary>
		/// Opens a result set describing the data source's types on the statement; it is read with
		/// Fetch and GetStringData like any query result.
		/// </summary>
		public ReturnCode TypeInfo(Handle statementHandle, OdbcTypeCode type)
		{
			return NativeMethods.SqlTypeInfo(statementHandle, type);
		}

		/// <summary>
		/// Shares the SQLGetInfoW entry point with SqlGetInfoString; here the value buffer is a
		/// 4-byte int passed by reference.
		/// </summary>
		public ReturnCode SqlGetInfoInt(
							Handle connectionHandle,
							InfoType infoType,
							ref int infoValue,
							nint stringLength1,
							ref nint stringLength)
		{
			return NativeMethods.SqlGetInfoInt(connectionHandle, infoType, ref infoValue, stringLength1, ref stringLength);
		}

		/// <summary>
		/// Arguments go through unchanged; both lengths are supplied by the caller rather than
		/// taken from the builders.
		/// </summary>
		public ReturnCode SqlBrowseConnect(
							Handle connectionHandle,
							StringBuilder inConnectionString,
							int stringLength1,
							StringBuilder outConnectionString,
							int outConnectionStringLenIn,
							nint outConnectionStringLenOut)
		{
			return NativeMethods.SqlBrowseConnect(
				connectionHandle,
				inConnectionString,
				stringLength1,
				outConnectionString,
				outConnectionStringLenIn,
				outConnectionStringLenOut);
		}

		/// <summary>
		/// A null name is marshaled as a null pointer with length 0, so the ?. operator avoids a
		/// NullReferenceException; e.g. schemaName "dbo" is sent with length 3.
		/// </summary>
		public ReturnCode ProcedureColumns(
							Handle statementHandle,
							string catalogName,
							string schemaName,
							string procName,
							string columnName)
		{
			return NativeMethods.SqlProcedureColumns(
				statementHandle,
				catalogName,
				catalogName?.Length ?? 0,
				schemaName,
				schemaName?.Length ?? 0,
				procName,
				procName?.Length ?? 0,
				columnName,
				columnName?.Length ?? 0);
		}

		/// <summary>
		/// windowHandle is used by the driver when driverCompletion lets it prompt. The completed
		/// connection string is written to outConnectionString, limited by its capacity, and
		/// resultLength gets its full length. A null connectionString throws before the native
		/// call.
		/// </summary>
		public ReturnCode DriverConnect(
							Handle connectionHandle,
							nint windowHandle,
							string connectionString,
							StringBuilder outConnectionString,
							ref int resultLength,
							DriverCompletion driverCompletion)
		{
			return NativeMethods.SqlDriverConnect(
				connectionHandle,
				windowHandle,
				connectionString,
				connectionString.Length,
				outConnectionString,
				outConnectionString.Capacity,
				ref resultLength,
				driverCompletion);
		}

		/// <summary>
		/// Same null-to-zero-length rule as ProcedureColumns; tableType is the fourth string of
		/// SQLTablesW. The rows are read afterwards with Fetch.
		/// </summary>
		public ReturnCode Tables(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType)
		{
			return NativeMethods.SqlTables(
				statementHandle,
				catalogName,
				catalogName?.Length ?? 0,
				schemaName,
				schemaName?.Length ?? 0,
				tableName,
				tableName?.Length ?? 0,
				tableType,
				tableType?.Length ?? 0);
		}

		/// <summary>
		/// Three name arguments, each null-safe as in Tables.
		/// </summary>
		public ReturnCode Procedures(Handle statementHandle, string catalogName, string schemaName, string procName)
		{
			return NativeMethods.SqlProcedures(
				statementHandle,
				catalogName,
				catalogName?.Length ?? 0,
				schemaName,
				schemaName?.Length ?? 0,
				procName,
				procName?.Length ?? 0);
		}

		/// <summary>
		/// The fourth string is passed in the column-name argument of SQLColumnsW; all four follow
		/// the null-to-zero-length rule.
		/// </summary>
		public ReturnCode SqlColumns(Handle statementHandle, string catalogName, string schemaName, string tableName, string tableType)
		{
			return NativeMethods.SqlColumnsW(
				statementHandle,
				catalogName,
				catalogName?.Length ?? 0,
				schemaName,
				schemaName?.Length ?? 0,
				tableName,
				tableName?.Length ?? 0,
				tableType,
				tableType?.Length ?? 0);
		}

		/// <summary>
		/// Six names, each sent with its own length (0 for null); the primary-key set comes first,
		/// then the foreign-key set, matching the native argument order.
		/// </summary>
		public ReturnCode SqlForeignKeys(Handle statementHandle,
				string primaryKeyCatalogName, string primaryKeySchemaName, string primaryKeyTableName,
				string foreignKeyCatalogName, string foreignKeySchemaName, string foreignKeyTableName)
		{
			return NativeMethods.SqlForeignKeys(
						statementHandle,
						primaryKeyCatalogName,
						primaryKeyCatalogName?.Length ?? 0,
						primaryKeySchemaName,
						primaryKeySchemaName?.Length ?? 0,
						primaryKeyTableName,
						primaryKeyTableName?.Length ?? 0,
						foreignKeyCatalogName,
						foreignKeyCatalogName?.Length ?? 0,
						foreignKeySchemaName,
						foreignKeySchemaName?.Length ?? 0,
						foreignKeyTableName,
						foreignKeyTableName?.Length ?? 0);
		}

		/// <summary>
		/// Same null-to-zero-length handling for the three names of the key's table.
		/// </summary>
		public ReturnCode SqlPrimaryKeys(Handle statementHandle, string catalogName, string schemaName, string tableName)
		{
			return NativeMethods.SqlPrimaryKeys(
							statementHandle,
							catalogName,
							catalogName?.Length ?? 0,
							schemaName,
							schemaName?.Length ?? 0,
							tableName,
							tableName?.Length ?? 0);
		}

		/// <summary>
		/// Executes the text at once on the statement handle; the length is in UTF-16 characters,
		/// and a null statement throws before the call.
		/// </summary>
		public ReturnCode ExecDirect(Handle statementHandle, string statement)
		{
			return NativeMethods.ExecDirect(statementHandle, statement, statement.Length);
		}

		/// <summary>
		/// value is set to 0 first because an out parameter must be assigned before it can be
		/// passed by ref. The buffer length is 4 bytes, and the reported length in tempValue is
		/// discarded.
		/// </summary>
		public ReturnCode GetStmtIntegerAttr(Handle statementHandle, StatementAttribute attribute, out int value)
		{
			value = 0;
			int tempValue = 0;
			return NativeMethods.GetStmtIntegerAttr(statementHandle, attribute, ref value, sizeof(int), ref tempValue);
		}

		/// <summary>
		/// Reads a pointer-sized attribute: IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit
		/// one, and the result is widened to long either way.
		/// </summary>
		public ReturnCode GetStmtULenAttr(Handle statementHandle, StatementAttribute attribute, out long value)
		{
			IntPtr temp = new IntPtr(0);
			int tempValue = 0;
			var retVal = NativeMethods.GetStmtULenAttr(statementHandle, attribute, ref temp, IntPtr.Size, ref tempValue);
			value = temp.ToInt64();
			return retVal;
		}


		/// <summary>
		/// targetValue and strLenOrInd are raw addresses that the driver writes into on each later
		/// Fetch, so the memory they point to must stay valid and unmoved until the column is
		/// unbound or the statement freed.
		/// </summary>
		public ReturnCode BindCol(
							Handle statementHandle,
							short columnNumber,
							SqlCType typeCode,
							nint targetValue,
							nint bufferLength,
							nint strLenOrInd)
		{
			return NativeMethods.BindCol(statementHandle, columnNumber, typeCode, targetValue, bufferLength, strLenOrInd);
		}

		/// <summary>
		/// Unlike DescribeCol, the buffer length comes from the caller and is not taken from the
		/// builder's capacity. String results go to charAttribute, numeric ones to
		/// numericAttribute.
		/// </summary>
		public ReturnCode SqlColAttribute(
							Handle statementHandle,
							short columnNumber,
							short fieldIdentifier,
							StringBuilder charAttribute,
							short bufferLength,
							ref short stringLength,
							ref nint numericAttribute)
		{
			return NativeMethods.SqlColAttribute(
				statementHandle,
				columnNumber,
				fieldIdentifier,
				charAttribute,
				bufferLength,
				ref stringLength,
				ref numericAttribute);
		}

		/// <summary>
		/// Reads an integer attribute into a 64-bit value; 8 is sizeof(long), and the reported
		/// length is discarded.
		/// </summary>
		public ReturnCode GetConnectAttributeInt(Handle connectionHandle, ConnectionAttribute attribute, out long valuePtr)
		{
			valuePtr = 0;
			long valueLength = 0;
			return NativeMethods.GetConnectAttributeInt(connectionHandle, attribute, ref valuePtr, 8, ref valueLength);
		}

		/// <summary>
		/// A null builder throws NullReferenceException when its Capacity is read, before any
		/// native call.
		/// </summary>
		public ReturnCode GetConnectAttributeString(Handle connectionHandle, ConnectionAttribute attribute, StringBuilder valuePtr)
		{
			long valueLength = 0;
			// The builder's capacity in bytes is passed as the buffer length. valueLength receives
			// the length the driver reports, and it is discarded.
			return NativeMethods.GetConnectAttributeString(connectionHandle, attribute, valuePtr, valuePtr.Capacity * 2, ref valueLength);
		}

		/// <summary>
		/// Integer connection attributes are passed by value in the pointer argument, with a length
		/// of 0 as the ODBC convention for integers.
		/// </summary>
		public ReturnCode SetConnectAttributeInt(Handle connectionHandle, ConnectionAttribute attribute, long valuePtr)
		{
			return NativeMethods.SetConnectAttributeInt(connectionHandle, attribute, valuePtr, 0);
		}

		/// <summary>
		/// P/Invoke declarations for odbc32.dll. Entry points ending in W receive UTF-16 strings
		/// through CharSet.Unicode and LPWStr. Declarations that share an entry point differ only
		/// in how the value buffer is marshaled: SQLGetInfoW takes a string or an int,
		/// and SQLGetStmtAttrW an int or a pointer-sized value.
		/// </summary>
		private static class NativeMethods
		{
			[DllImport(OdbcDllName, EntryPoint = "SQLNumResultCols")]
			internal static extern ReturnCode SqlNumResultCols(Handle statementHandle, ref int columnCount);

			[DllImport(OdbcDllName, EntryPoint = "SQLFetch")]
			internal static extern ReturnCode SqlFetch(Handle statementHandle);

			[DllImport(OdbcDllName, EntryPoint = "SQLDisconnect")]
			internal static extern ReturnCode SqlDisconnect(Handle connectionHandle);

			[DllImport(OdbcDllName, EntryPoint = "SQLAllocEnv")]
			internal static extern ReturnCode SqlAllocEnv(ref Handle envHandle);

			[DllImport(OdbcDllName, EntryPoint = "SQLAllocHandle")]
			internal static extern ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle envHandle);

			[DllImport(OdbcDllName, EntryPoint = "SQLFreeHandle")]
			internal static extern ReturnCode SqlFreeHandle(HandleType handleType, Handle handle);

			/// <summary>
			/// driverAttributes is a plain char array and the description a wide-string builder;
			/// both lengths are in characters.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLDriversW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
			internal static extern ReturnCode SqlDrivers(
									Handle environment,
									Direction direction,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder driverDescription,
									short driverDescriptionBufferLenIn,
									ref short driverDescriptionBufferLenOut,
									char[] driverAttributes,
									short driverAttributesLenIn,
									ref short driverAttributesLenOut);

			[DllImport(OdbcDllName, EntryPoint = "SQLDataSourcesW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlDataSources(
									Handle environment,
									Direction direction,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder serverName,
									short serverNameBufferLenIn,
									ref short serverNameBufferLenOut,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder description,
									short descriptionLenIn,
									ref short descriptionLenOut);

			/// <summary>
			/// The SQLSTATE is received into a by-ref struct rather than a builder, and the wrapper
			/// turns it into text afterwards.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLGetDiagRecW", CharSet = CharSet.Unicode)]
			internal static extern ReturnCode SqlGetDiagnosticRecord(
										HandleType handleType,
										Handle handle,
										int recNumber,
										ref SqlState sqlState,
										ref nint nativeErrorPtr,
										[MarshalAs(UnmanagedType.LPWStr)] StringBuilder messageText,
										int bufferLength,
										ref nint textLengthPtr);

			/// <summary>
			/// The value is passed by value as a 64-bit integer in the pointer slot.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLSetEnvAttr")]
			internal static extern ReturnCode SqlSetEnvAttrLong(
									Handle envHandle,
									EnvironmentAttribute attribute,
									long valuePointer,
									ref long valueLength);

			[DllImport(OdbcDllName, EntryPoint = "SQLGetFunctions")]
			internal static extern ReturnCode SqlGetFunctions(
									Handle connectionHandle,
									FunctionId functionId,
									ref short supported);

			[DllImport(OdbcDllName, EntryPoint = "SQLDescribeColW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlDescribeCol(
									Handle statementHandle,
									short columnHandle,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder columnName,
									short bufferLength,
									ref short nameLength,
									ref OdbcTypeCode dataType,
									ref nint columnSize,
									ref short decimalDigits,
									ref Nullable nullable);

			[DllImport(OdbcDllName, EntryPoint = "SQLGetInfoW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlGetInfoString(
									Handle connectionHandle,
									InfoType infoType,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder infoValue,
									nint stringLength1,
									ref nint stringLength);

			/// <summary>
			/// SQLGetData has no W entry point; the buffer holds UTF-16 text only because the
			/// wrapper always asks for SqlCType.WChar.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLGetData", CharSet = CharSet.Unicode)]
			internal static extern ReturnCode GetStringData(Handle statementHandle, int colOrParam, SqlCType targetType,
				[MarshalAs(UnmanagedType.LPWStr)] StringBuilder targetValue, int bufferLength, ref nint strLenOrIndPtr);

			[DllImport(OdbcDllName, EntryPoint = "SQLGetTypeInfo")]
			internal static extern ReturnCode SqlTypeInfo(Handle statementHandle, OdbcTypeCode type);

			[DllImport(OdbcDllName, EntryPoint = "SQLGetInfoW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlGetInfoInt(
									Handle connectionHandle,
									InfoType infoType,
									ref int infoValue,
									nint stringLength1,
									ref nint stringLength);

			[DllImport(OdbcDllName, EntryPoint = "SQLBrowseConnect", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlBrowseConnect(
									Handle connectionHandle,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder inConnectionString,
									int stringLength1,
									[MarshalAs(UnmanagedType.LPWStr)] StringBuilder outConnectionString,
									int outConnectionStringLenIn,
									nint outConnectionStringLenOut);

			[DllImport(OdbcDllName, EntryPoint = "SQLProcedureColumnsW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlProcedureColumns(
									Handle statementHandle,
									[MarshalAs(UnmanagedType.LPWStr)] string catalogName,
									int nameLength,
									[MarshalAs(UnmanagedType.LPWStr)] string schemaName,
									int nameLength2,
									[MarshalAs(UnmanagedType.LPWStr)] string procName,
									int nameLength3,
									[MarshalAs(UnmanagedType.LPWStr)] string columnName,
									int nameLength4);

			[DllImport(OdbcDllName, EntryPoint = "SQLDriverConnectW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlDriverConnect(
										Handle connectionHandle,
										nint windowHandle,
										[MarshalAs(UnmanagedType.LPWStr)] string connectionString,
										int connectionStringLength,
										[MarshalAs(UnmanagedType.LPWStr)] StringBuilder outConnectionString,
										int outStringLength,
										ref int resultLength,
										DriverCompletion driverCompletion);

			[DllImport(OdbcDllName, EntryPoint = "SQLTablesW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlTables(
									Handle statementHandle,
									[MarshalAs(UnmanagedType.LPWStr)] string catalogName,
									int nameLength1,
									[MarshalAs(UnmanagedType.LPWStr)] string schemaName,
									int nameLength2,
									[MarshalAs(UnmanagedType.LPWStr)] string tableName,
									int nameLength3,
									[MarshalAs(UnmanagedType.LPWStr)] string tableType,
									int nameLength4);

			[DllImport(OdbcDllName, EntryPoint = "SQLProceduresW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlProcedures(
									Handle statementHandle,
									[MarshalAs(UnmanagedType.LPWStr)] string catalogName,
									int nameLength,
									[MarshalAs(UnmanagedType.LPWStr)] string schemaName,
									int nameLength2,
									[MarshalAs(UnmanagedType.LPWStr)] string procName,
									int nameLength3);

			[DllImport(OdbcDllName, EntryPoint = "SQLColumnsW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlColumnsW(
									Handle statementHandle,
									[MarshalAs(UnmanagedType.LPWStr)] string catalogName,
									int nameLength1,
									[MarshalAs(UnmanagedType.LPWStr)] string schemaName,
									int nameLength2,
									[MarshalAs(UnmanagedType.LPWStr)] string tableName,
									int nameLength3,
									[MarshalAs(UnmanagedType.LPWStr)] string columnName,
									int nameLength4);

			[DllImport(OdbcDllName, EntryPoint = "SQLForeignKeysW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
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
										int foreignKeyTableNameLength);

			[DllImport(OdbcDllName, EntryPoint = "SQLPrimaryKeysW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlPrimaryKeys(
									Handle statementHandle,
									[MarshalAs(UnmanagedType.LPWStr)] string catalogName,
									int catalogNameLength,
									[MarshalAs(UnmanagedType.LPWStr)] string schemaName,
									int schemaNameLength,
									[MarshalAs(UnmanagedType.LPWStr)] string tableName,
									int tableNameLength);

			[DllImport(OdbcDllName, EntryPoint = "SQLNativeSqlW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode NativeSql(
									Handle statementHandle,
									string inStatement,
									int textLength,
									StringBuilder outStatementText,
									int bufferLength,
									ref int textLength2Ptr);

			[DllImport(OdbcDllName, EntryPoint = "SQLExecDirectW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode ExecDirect(Handle statementHandle, string statement, int length);

			/// <summary>
			/// Same entry point as GetStmtULenAttr below; this form receives a 4-byte int.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLGetStmtAttrW")]
			internal static extern ReturnCode GetStmtIntegerAttr(Handle statementHandle, StatementAttribute attribute, ref int value, int bufferLength, ref int valueLength);

			/// <summary>
			/// This form receives a pointer-sized value, matching attributes whose size follows the
			/// process bitness.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLGetStmtAttrW")]
			internal static extern ReturnCode GetStmtULenAttr(Handle statementHandle, StatementAttribute attribute, ref nint value, int bufferLength, ref int valueLength);


			/// <summary>
			/// Every pointer argument is pointer-sized (nint), so the addresses pass through
			/// unchanged in 32- and 64-bit processes.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLBindCol")]
			internal static extern ReturnCode BindCol(
									Handle statementHandle,
									short columnNumber,
									SqlCType targetType,
									nint targetValue,
									nint bufferLength,
									nint strLen_or_Ind);

			[DllImport(OdbcDllName, EntryPoint = "SQLColAttributeW", CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
			internal static extern ReturnCode SqlColAttribute(
										Handle statementHandle,
										short columnNumber,
										short fieldIdentifier,
										[MarshalAs(UnmanagedType.LPWStr)] StringBuilder charAttribute,
										short bufferLength,
										ref short stringLength,
										ref nint numericAttribute);

			/// <summary>
			/// The driver writes up to bufferLength bytes into the referenced 64-bit value.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLGetConnectAttr")]
			internal static extern ReturnCode GetConnectAttributeInt(
										Handle connectionHandle,
										ConnectionAttribute attribute,
										ref long valuePtr,
										long bufferLength,
										ref long valueLength);

			[DllImport(OdbcDllName, EntryPoint = "SQLGetConnectAttrW", CharSet = CharSet.Unicode)]
			internal static extern ReturnCode GetConnectAttributeString(
										Handle connectionHandle,
										ConnectionAttribute attribute,
										[MarshalAs(UnmanagedType.LPWStr)] StringBuilder valuePtr,
										long bufferLength,
										ref long valueLength);

			/// <summary>
			/// The attribute value travels by value in valuePtr, not by address.
			/// </summary>
			[DllImport(OdbcDllName, EntryPoint = "SQLSetConnectAttr")]
			internal static extern ReturnCode SetConnectAttributeInt(
										Handle connectionHandle,
										ConnectionAttribute attribute,
										long valuePtr,
										long bufferLength);
		}
	}
}
