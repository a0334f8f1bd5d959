using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// Builds the layer property dialog for the ImageLayer
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ImageLayerPropertyDialogPopulator : LayerPropertyDialogPopulator<ImageLayer>
	{
		/// <summary> The help topic for the PropertyPage </summary>
		protected override string HelpIdForTheGeneralPage
		{
			get { return "120302"; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageLayerPropertyDialogPopulator"/> class.
		/// </summary>
		/// <param name="model">The ImageLayer model to use.</param>
		public ImageLayerPropertyDialogPopulator(ImageLayer model)
			: base(model)
		{			
		}

		/// <summary/>
		public override void AddVisualizationSpecificPages(PropertyDialog propertyDialog)
		{
			// The Data and Appearance pages are added after the General page that AddPagesTo adds
			// first. Each page is built by a delegate, so it is created only when the dialog asks
			// for it.
			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, delegate
				{
					return new ImageLayerDataPropertyPage(Model, "120324");
				});
			propertyDialog.AddPage(Resources.AppearancePropertyDialogTitle, delegate
				{
					return new ImageLayerAppearancePropertyPage(Model, "120325");
				});
		}
	}
}
