using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The web view for <see cref="Treemap"/>.
	/// </summary>
	internal sealed class TreemapWebView : CanvasWebView<Treemap>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TreemapWebView" /> class.
		/// </summary>
		/// <param name="plot">The treemap plot.</param>
		public TreemapWebView(Treemap plot) : base(plot)
		{
		}
	}
}
