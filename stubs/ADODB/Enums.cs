// A stand-in for the ADO COM interop enumerations (Microsoft.Interop.ADO), written from its callers.
// The values are those of ADO's type library.
namespace Microsoft.Interop.ADO
{
	/// <summary>ADO field data types.</summary>
	public enum DataTypeEnum
	{
		adEmpty = 0, adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adCurrency = 6,
		adDate = 7, adBSTR = 8, adIDispatch = 9, adError = 10, adBoolean = 11, adVariant = 12,
		adIUnknown = 13, adDecimal = 14, adTinyInt = 16, adUnsignedTinyInt = 17, adUnsignedSmallInt = 18,
		adUnsignedInt = 19, adBigInt = 20, adUnsignedBigInt = 21, adFileTime = 64, adGUID = 72,
		adBinary = 128, adChar = 129, adWChar = 130, adNumeric = 131, adUserDefined = 132,
		adDBDate = 133, adDBTime = 134, adDBTimeStamp = 135, adChapter = 136, adPropVariant = 138,
		adVarNumeric = 139, adVarChar = 200, adLongVarChar = 201, adVarWChar = 202, adLongVarWChar = 203,
		adVarBinary = 204, adLongVarBinary = 205
	}

	/// <summary>Whether an ADO object is open or closed.</summary>
	public enum ObjectStateEnum
	{
		adStateClosed = 0, adStateOpen = 1, adStateConnecting = 2, adStateExecuting = 4, adStateFetching = 8
	}

	/// <summary>The schema queries of Connection.OpenSchema.</summary>
	public enum SchemaEnum
	{
		adSchemaTables = 20, adSchemaColumns = 4
	}

	/// <summary>Recordset cursor types.</summary>
	public enum CursorTypeEnum
	{
		adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3
	}

	/// <summary>Recordset lock types.</summary>
	public enum LockTypeEnum
	{
		adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4
	}

	/// <summary>How the source of Recordset.Open is read.</summary>
	public enum CommandTypeEnum
	{
		adCmdUnspecified = -1, adCmdText = 1, adCmdTable = 2, adCmdStoredProc = 4, adCmdUnknown = 8, adCmdTableDirect = 512
	}
}
