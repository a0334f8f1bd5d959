namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Tells whether the driver supports an ODBC function (SQLGetFunctions).
	/// </summary>
	internal interface IFunctionSupportProvider
	{
		bool GetSupportsFunction(FunctionId functionId);
	}
}
