/*
 * Wraps a BarChart for plot heuristics. Trellis handling comes from the base adapter, which is
 * given the same chart, while StackMode, SortedBars and reference lines forward directly to the
 * chart.
 */
namespace Elteno.Dxp.Application.PlotHeuristics;


using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

/// <summary>
/// Adapter for the bar chart class
/// </summary>
[DoNotUseOutsideAssembly]
internal class BarChartAdapter : TrellisVisualizationAdapter, IBarChartAdapter<Visualization>
{
	private readonly BarChart visual;

	public BarChartAdapter(BarChart visual)
		: base(visual)
	{
		this.visual = visual;
	}

	public IAxisAdapter XAxis
	{
		// Each read builds a fresh adapter over the chart's current axis, so two reads give
		// different adapter objects over the same axis.
		get { return new AxisAdapter(this.visual.XAxis); }
	}

	public IScaleAxisAdapter YAxis
	{
		get { return new ScaleAxisAdapter(this.visual.YAxis); }
	}

	public IColorAxisAdapter ColorAxis
	{
		get { return new ColorAxisAdapter(this.visual.ColorAxis); }
	}

	public StackMode StackMode
	{
		get { return this.visual.StackMode; }
		set { this.visual.StackMode = value; }
	}

	public bool SortedBars
	{
		get { return this.visual.SortedBars; }
		set { this.visual.SortedBars = value; }
	}

	public void AddDefaultReferenceLines()
	{
		this.visual.AddDefaultReferenceLines();
	}
}
