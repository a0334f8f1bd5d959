using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// The populator for the property dialog for a standard tile layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class StandardTileLayerPropertyDialogPopulator : LayerPropertyDialogPopulator<StandardTileLayer>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StandardTileLayerPropertyDialogPopulator"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		public StandardTileLayerPropertyDialogPopulator(StandardTileLayer model) : base(model) { }

		/// <inheritdoc />
		protected override string HelpIdForTheGeneralPage => "120402";

		/// <inheritdoc />
		public override void AddVisualizationSpecificPages(PropertyDialog propertyDialog)
		{
			// Adds the map service page with its own help topic ID, distinct from
			// HelpIdForTheGeneralPage. The dialog argument given to the page factory is unused.
			propertyDialog.AddPage(Resources.MapServicePropertyPageTitle,
				_ => new StandardTileLayerPropertyPage(Model, "120447"));
		}
	}
}
