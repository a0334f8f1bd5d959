namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// The analysis status the web server sends in the x-elteno-analysis-status header of a read
	/// response, as its number. The local web server knows no other state of the analysis, so it
	/// always sends <see cref="Default"/>.
	/// </summary>
	internal enum AnalysisStatus
	{
		/// <summary>
		/// No particular state.
		/// </summary>
		Default
	}
}
