using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// What an export covers. The member names are stored (automation jobs) and name the
	/// localized texts ("PdfExport" + name), so keep them.
	/// </summary>
	[ApiVersion("3.2.0")]
	public enum ExportScope
	{
		/// <summary>The active page.</summary>
		ActivePage,
		/// <summary>The active visualization only.</summary>
		ActiveVisualization,
		/// <summary>All pages of the analysis.</summary>
		AllPages,
		/// <summary>Each visualization of the active page on a page of its own.</summary>
		ActivePageOnePagePerVisualization,
		/// <summary>Each visualization of all pages on a page of its own.</summary>
		AllPagesOnePagePerVisualization,
		/// <summary>The details-on-demand table of the active page.</summary>
		DetailsOnDemand
	}
}
