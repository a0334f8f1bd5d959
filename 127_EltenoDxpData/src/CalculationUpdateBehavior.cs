namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Defines how column calculations in a data table should be updated when the data pipeline reports a “data changed” event.
	/// </summary>
	[ApiVersion("2.0")]
	public enum CalculationUpdateBehavior
	{
		/// <summary>
		/// All results from calculations in the table will be marked as invalid when the data pipeline reports a “data changed” event, and will be recalculated the next time a visualization is redrawn.
		/// </summary>
		[ApiVersion("2.0")]
		Invalidate,
		
		/// <summary>
		/// All results from calculations in the table will be immediately recalculated when the data pipeline reports a “data changed” event.
		/// </summary>
		[ApiVersion("2.0")]
		Calculate
	}
}
