namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Defines what a plot detail should expose
	/// </summary>
	internal interface IPlotDetail
	{
		/// <summary>
		/// Gets a name of the Plot detail
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Format the plot detail for display
		/// </summary>
		/// <returns>A formatted string with data</returns>
		string FormatForDisplay();
	}
}
