namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The edge of the visualization an annotation keeps its vertical distance to.
	/// </summary>
	public enum VerticalAnchor
	{
		/// <summary>
		/// The top edge.
		/// </summary>
		Top,

		/// <summary>
		/// The bottom edge.
		/// </summary>
		Bottom
	}
}
