namespace ADODB
{
	/// <summary>
	/// The bits of an ADO object's State (values of the ADO type library).
	/// </summary>
	public enum ObjectStateEnum
	{
		adStateClosed = 0,
		adStateOpen = 1,
		adStateConnecting = 2,
		adStateExecuting = 4,
		adStateFetching = 8
	}
}
