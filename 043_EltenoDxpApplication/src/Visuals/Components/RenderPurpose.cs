namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Why a render runs, so output can differ between screen, export and preview.
	/// </summary>
	internal enum RenderPurpose
	{
		/// <summary>
		/// The render purpose is to display to screen.
		/// </summary>
		Display,

		/// <summary>
		/// The render purpose is to export to stream.
		/// </summary>
		Export,

		/// <summary>
		/// The render purpose is to render a preview.
		/// </summary>
		Preview,

		/// <summary>
		/// The render purpose is to display a legend on its own, outside the content area of its
		/// visualization.
		/// </summary>
		Legend
	}
}
