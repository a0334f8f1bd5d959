using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Framework.Utilities
{
	/// <summary>
	/// The colors shared by the whole client where no style sheet gives one: the dark grey of plain
	/// text drawn on a light background, and the light grey of control frames and hint text.
	/// </summary>
	internal static class GlobalColors
	{
		/// <summary>
		/// Gets the color of text drawn without a styled color (labels, messages, tree items).
		/// </summary>
		internal static readonly ColorInfo DefaultTextColor = new ColorInfo(51, 51, 51);

		/// <summary>
		/// Gets the color of frames and of the hint text shown in empty search boxes.
		/// </summary>
		internal static readonly ColorInfo Frame = new ColorInfo(180, 180, 180);

		/// <summary>
		/// Gets the grey of grid lines and tick marks drawn over a visualization's background.
		/// </summary>
		internal static readonly ColorInfo DarkBackground = new ColorInfo(153, 153, 153);

		/// <summary>
		/// Gets the color of borders around drop targets and popups.
		/// </summary>
		internal static readonly ColorInfo Border = new ColorInfo(200, 200, 200);

		/// <summary>
		/// Gets the light grey that fills line style samples.
		/// </summary>
		internal static readonly ColorInfo LightGray = new ColorInfo(211, 211, 211);
	}
}
