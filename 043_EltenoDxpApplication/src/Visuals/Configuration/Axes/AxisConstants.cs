namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	/// <summary>
	/// The names of the scale axes of the 2D and 3D plots, as their <c>Name</c> reads.
	/// </summary>
	internal static class AxisConstants
	{
		/// <summary>
		/// The name of the X axis.
		/// </summary>
		internal const string X = "X";

		/// <summary>
		/// The name of the Y axis.
		/// </summary>
		internal const string Y = "Y";

		/// <summary>
		/// The name of the Z axis of the 3D scatter plot.
		/// </summary>
		internal const string Z = "Z";
	}
}
