/*
 * Binds the shared transparency setting to a whole visualization, reading and writing its
 * Transparency property and triggering on that property. The private constructor makes Create the
 * only way to get an instance.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Transparency
{
	internal class VisualizationTransparencyConfiguration : TransparencyConfiguration<Visualization>
	{
		private VisualizationTransparencyConfiguration(Visualization visualization)
			: base(visualization)
		{
		}

		public static VisualizationTransparencyConfiguration Create(Visualization visualization)
		{
			return new VisualizationTransparencyConfiguration(visualization);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(base.Node, Visualization.PropertyNames.Transparency);
		}

		protected override double GetTransparency(Visualization node)
		{
			return node.Transparency;
		}

		protected override void SetTransparency(double transparency)
		{
			base.Node.Transparency = transparency;
		}
	}
}
