using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// The populator for the property dialog for a TMS layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TmsLayerPropertyDialogPopulator : LayerPropertyDialogPopulator<TmsLayer>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TmsLayerPropertyDialogPopulator"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		public TmsLayerPropertyDialogPopulator(TmsLayer model) : base(model) { }

		/// <inheritdoc />
		protected override string HelpIdForTheGeneralPage => "120448";

		/// <inheritdoc />
		public override void AddVisualizationSpecificPages(PropertyDialog dialog)
		{
			dialog.AddPage(Resources.MapServicePropertyPageTitle,
				_ => new TmsLayerPropertyPage(this.Model, @"120449"));
		}
	}
}
