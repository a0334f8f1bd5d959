namespace ADODB
{
	/// <summary>
	/// ADO field data types (the values of the ADO type library).
	/// </summary>
	public enum DataTypeEnum
	{
		adEmpty = 0,
		adSmallInt = 2,
		adInteger = 3,
		adSingle = 4,
		adDouble = 5,
		adCurrency = 6,
		adDate = 7,
		adBoolean = 11,
		adDecimal = 14,
		adTinyInt = 16,
		adUnsignedTinyInt = 17,
		adUnsignedSmallInt = 18,
		adUnsignedInt = 19,
		adBigInt = 20,
		adUnsignedBigInt = 21,
		adGUID = 72,
		adBinary = 128,
		adNumeric = 131,
		adUserDefined = 132,
		adDBDate = 133,
		adDBTime = 134,
		adVarNumeric = 139,
		adVarChar = 200,
		adLongVarChar = 201
	}
}
