namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// How an automation services job ended, as counted by AutomationServicesPerformance.
	/// </summary>
	internal enum Status
	{
		Success,
		Failed,
		Canceled
	}
}
