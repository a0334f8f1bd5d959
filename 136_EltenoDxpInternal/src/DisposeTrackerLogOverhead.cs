namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// How much a dispose tracker may cost: None creates no tracker, Low tracks without the
	/// allocation call stack, High also records the allocation call stack.
	/// </summary>
	internal enum DisposeTrackerLogOverhead
	{
		None,
		Low,
		Normal,
		High
	}
}
