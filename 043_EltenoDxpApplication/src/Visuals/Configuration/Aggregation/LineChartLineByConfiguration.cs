/*
 * Binds the line-by property to a line chart's LineByAxis. Instances come only from Create,
 * because the constructor is private.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal sealed class LineChartLineByConfiguration : LineByConfiguration<LineChart>
	{
		private LineChartLineByConfiguration(LineChart visualization)
			: base(visualization) { }

		private LineChart LineChart => Node;

		public static LineChartLineByConfiguration Create(LineChart visualization)
			=> new LineChartLineByConfiguration(visualization);

		internal override Axis GetGroupByAxis(LineChart visualization)
		{
			return visualization.LineByAxis;
		}
	}
}
