namespace Elteno.Dxp.Application.PlotHeuristics;

using Elteno.Dxp.Internal;

/// <summary>
/// Provides infrastructure for axes and their strongly typed positions.
/// </summary>
[DoNotUseOutsideAssembly]
internal class BarChartAxes
{
	/// <summary>
	/// The X axis and the measure Y axis share index 0 because they are indexed in separate
	/// categorical and measure arrays.
	/// </summary>
	public const int XAxisIndex = 0;
	public const int MeasureYAxisIndex = 0;
	/// <summary>
	/// The index of the color axis.
	/// </summary>
	public const int ColorAxisIndex = 1;
	/// <summary>
	/// The index of the trellis axis.
	/// </summary>
	public const int TrellisAxisIndex = 2;

	/// <summary>
	/// One zero per categorical position: X, color and trellis.
	/// </summary>
	public static readonly int[] EmptyDistribution = new[] { 0, 0, 0 };
	/// <summary>
	/// Hierarchy runs from outermost to innermost: trellis first, then X, then color.
	/// </summary>
	public static readonly int[] AxisHierarchyOrder = new[] { TrellisAxisIndex, XAxisIndex, ColorAxisIndex };

	public static readonly int[] PrimaryCategoricalAxes = new[] { XAxisIndex };
	public static readonly int[] PrimaryMeasureAxes = new[] { MeasureYAxisIndex };
	/// <summary>
	/// Shared static instance; its arrays are the public static fields above, so changing their
	/// elements changes every bar chart's axis setup.
	/// </summary>
	public static readonly AxesProperties AxesProperties = new AxesProperties(AxisHierarchyOrder, new PrimaryAxes(PrimaryCategoricalAxes, PrimaryMeasureAxes));
}
