using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Add this as a component to the visualization in order to get a callback right before the layout of the plot gets computed. Taking all aspects like axis settings, sizes and colors into consideration. Note: The PlotDimensionsChanged callback will still get called, so the color and width changes are retained.
	/// Can be used to adjust the heights and widths of the parts of the plot. And to configure the axis.
	/// 
	/// To use this, implement this interface in the visualization and add the visualization class as a component.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface IPlotConfigureService
	{
		/// <summary>
		/// Will be called on the same thread as the UI thread, right before the plot dimensions get computed. Adjust the heights, widths or the axis settings in the plot heuristics class.
		/// Return false to skip this pass. You can use this to stop flicker in the graphic when by aborting the computation when the plot changes drastically. Returning true will mean that you accept the state of the plot heuristics for this pass and render it.
		/// 
		/// Exceptions thrown in this method will cause Elteno to abort the function and continue with the default heuristics. And report the exception to the user.
		/// </summary>
		/// <param name="heuristics">The plot heuristics can be viewed and changed by the user.</param>
		/// <returns>Return false to just skip this pass and wait for the next layout event.</returns>
		bool ConfigurePlot(PlotHeuristics heuristics);
	}
}
