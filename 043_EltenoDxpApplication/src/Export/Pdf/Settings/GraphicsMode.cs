namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Use to define if graphics shall be exported as vector graphics or raster/bitmap graphics
	/// </summary>
	internal enum GraphicsMode
	{
		/// <summary>
		/// Use raster/bitmap graphics for export of visualizations.
		/// </summary>
		Raster,

		/// <summary>
		/// Use vector graphics for export of visualizations.
		/// </summary>
		Vector
	}
}
