/*
 * Binds the line-by property to a parallel coordinate plot's LineByAxis. Instances are built only
 * through Create.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal sealed class ParallelCoordinatePlotLineByConfiguration : LineByConfiguration<ParallelCoordinatePlot>
	{
		private ParallelCoordinatePlotLineByConfiguration(ParallelCoordinatePlot visualization)
			: base(visualization) { }

		private ParallelCoordinatePlot ParallelCoordinatePlot => Node;

		public static ParallelCoordinatePlotLineByConfiguration Create(ParallelCoordinatePlot visualization)
			=> new ParallelCoordinatePlotLineByConfiguration(visualization);

		internal override Axis GetGroupByAxis(ParallelCoordinatePlot visualization)
		{
			// Uses the argument, so Get and GetSearchStrings read whichever plot snapshot they
			// receive.
			return visualization.LineByAxis;
		}
	}
}
