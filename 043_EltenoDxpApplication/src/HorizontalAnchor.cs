namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The edge of the visualization an annotation keeps its horizontal distance to.
	/// </summary>
	public enum HorizontalAnchor
	{
		/// <summary>
		/// The left edge.
		/// </summary>
		Left,

		/// <summary>
		/// The right edge.
		/// </summary>
		Right
	}
}
