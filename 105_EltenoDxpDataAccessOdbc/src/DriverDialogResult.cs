namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// How a connect through the driver's own dialog ended.
	/// </summary>
	internal enum DriverDialogResult
	{
		Success,
		Canceled,
		Error,
	}
}
