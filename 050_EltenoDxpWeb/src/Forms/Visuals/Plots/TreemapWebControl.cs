using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The container for Treemap.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TreemapWebControl : TrellisedPlotWebControl<Treemap, TreemapWebView>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TreemapWebControl"/> class.
		/// </summary>
		/// <param name="plot">The treemap plot that this control is for.</param>
		public TreemapWebControl(Treemap plot) : base(plot)
		{
		}

		/// <summary>
		/// Subclasses must implement this method to construct the control used for properties.
		/// </summary>
		/// <returns>The <see cref="VisualPropertiesWebControl{TVisual}"/> control.</returns>
		protected override VisualPropertiesWebControl<Treemap> CreatePropertiesControl()
		{
			// Professional mode uses the generic simple properties button rather than the treemap
			// panel with its axis trays.
			if (this.IsProfessional)
			{
				return new VisualContentSimplePropertiesButton<Treemap>(this.VisualContent, this.GetPlotWebViewId());
			}
			
			return new TreemapPropertiesButton(this.VisualContent, this.GetPlotWebViewId());
		}
	}
}
