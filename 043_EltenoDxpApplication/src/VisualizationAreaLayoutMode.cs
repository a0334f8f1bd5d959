namespace Elteno.Dxp.Application
{
	/// <summary>
	/// How the visualizations of a page were laid out by <see cref="VisualizationAreaLayout.PerformLayout"/>.
	/// </summary>
	public enum VisualizationAreaLayoutMode
	{
		/// <summary>
		/// The page layout as it is defined.
		/// </summary>
		Standard,

		/// <summary>
		/// All visualizations in one column, for a dynamic page narrower than its layout width.
		/// </summary>
		SingleColumn
	}
}
