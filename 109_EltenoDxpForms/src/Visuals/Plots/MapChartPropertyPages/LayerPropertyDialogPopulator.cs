using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// Builds the layer property dialog for the MapChart
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class LayerPropertyDialogPopulator<TModel> : IPropertyDialogPopulator
		where TModel : MapChartLayer
	{
		private readonly TModel model;

		/// <summary> The help topic for the PropertyPage </summary>
		protected abstract string HelpIdForTheGeneralPage { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LayerPropertyDialogPopulator{TModel}"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		protected LayerPropertyDialogPopulator(TModel model)
		{			
			this.model = model;
		}

		/// <summary>
		/// Gets the model being used.
		/// </summary>
		public TModel Model
		{
			get { return model; }
		}

		/// <summary>
		/// Adds pages to the dialog.
		/// </summary>
		public void AddPagesTo(PropertyDialog propertyDialog)
		{
			// The General page always comes first, followed by the pages of the concrete layer
			// type.
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle,
			                       delegate
			                       	{
										// The page is created on demand and uses the help id
										// supplied by the subclass.
										return new LayerGeneralPropertyPage(Model, HelpIdForTheGeneralPage);
			                       	});
			AddVisualizationSpecificPages(propertyDialog);
		}

		/// <summary/>
		public abstract void AddVisualizationSpecificPages(PropertyDialog dialog);

		/// <summary>
		/// Return the help topic to be used for the dialog
		/// </summary>
		/// <param name="propertyDialogTitle">The property dialog title.</param>
		/// <returns> a string containing the Help Topic ID </returns>
		public string GetHelpTopic(string propertyDialogTitle)
		{
			// Each PropertyPage should provide its own Help Id
			return "9999999";
		}
	}
}
