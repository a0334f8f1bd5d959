/*
 * Wraps one Axis behind IAxisAdapter. Every property reads and writes straight through to the
 * wrapped axis, so a change made through the adapter lands on that axis, and the adapter keeps no
 * state of its own. RowMapper is exposed read-only.
 */
namespace Elteno.Dxp.Application.PlotHeuristics;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

/// <summary>
/// Adapter for the Axis Class
/// </summary>
[DoNotUseOutsideAssembly]
internal class AxisAdapter : IAxisAdapter
{
	private readonly Axis axis;

	public AxisAdapter(Axis axis)
	{
		this.axis = axis;
	}

	public AxisMode AxisMode
	{
		get { return axis.AxisMode; }
		set { axis.AxisMode = value; }
	}

	public PlotExpressionParsed PlotExpression
	{
		get { return axis.PlotExpression; }
		set { axis.PlotExpression = value; }
	}

	public CategoryMode CategoryMode
	{
		get { return axis.CategoryMode; }
		set { axis.CategoryMode = value; }
	}

	public AxisEvaluationMode EvaluationMode
	{
		get { return axis.EvaluationMode; }
		set { axis.EvaluationMode = value; }
	}

	public INumericRowMapper RowMapper
	{
		get { return axis.RowMapper; }
	}
}
