namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// The kind of an Elteno performance counter: a plain count, or a rate per second.
	/// </summary>
	internal enum EltenoPerformanceCounterType
	{
		Count,
		RatePerSecond
	}
}
