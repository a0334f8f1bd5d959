namespace Elteno.Dxp.Application
{
	/// <summary>
	/// The slide format of a PowerPoint export.
	/// </summary>
	public enum PptLayoutFormat
	{
		/// <summary>
		/// Widescreen slides (16:9).
		/// </summary>
		WideScreen_16_9 = 0,

		/// <summary>
		/// Standard slides (4:3).
		/// </summary>
		FullScreen_4_3 = 1
	}
}
