using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// The populator for the property dialog for a WMS layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class WmsLayerPropertyDialogPopulator : LayerPropertyDialogPopulator<WmsLayer>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WmsLayerPropertyDialogPopulator"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		public WmsLayerPropertyDialogPopulator(WmsLayer model) : base(model) { }

		/// <inheritdoc />
		protected override string HelpIdForTheGeneralPage => "120502";

		/// <inheritdoc />
		public override void AddVisualizationSpecificPages(PropertyDialog propertyDialog)
		{
			// Adds two pages in this order, map service first and then rendering, each with its
			// own help topic ID.
			propertyDialog.AddPage(Resources.MapServicePropertyPageTitle,
				_ => new WmsLayerPropertyPage(Model, "120547"));
			propertyDialog.AddPage(Elteno.Dxp.Forms.Properties.Resources.WmsLayerRenderingPropertyPageTitle,
				_ => new WmsRenderingPropertyPage(Model, "120549"));
		}
	}
}
