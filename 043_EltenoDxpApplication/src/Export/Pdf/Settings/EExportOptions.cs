using System;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Determines what should be included on exported PDF
	/// </summary>
	[Flags]
	internal enum EExportOptions
	{
		/// <summary>
		/// No options specified, only the contents are exported
		/// </summary>
		None = 0,

		/// <summary>
		/// Visualization titles, if displayed in client, are included on export
		/// </summary>
		IncludeVisualizationTitles = 1,

		/// <summary>
		/// Description, also titled locked description in Elteno client, is included on export
		/// </summary>
		IncludeDescriptions = 2,

		/// <summary>
		/// A list of filter settings are included on export
		/// </summary>
		IncludeFilterSettings = 4,

		/// <summary>
		/// If added titles for pages are included on export. Titles define the tab-titles visible in Elteno client
		/// </summary>
		IncludePageTitles = 8,

		/// <summary>
		/// Normally only the contents inside the visualization area are exported, if this option is setted, contents located outside of visualization area will also be exported
		/// </summary>
		IncludeNonVisibleContent = 16,

		/// <summary>
		/// Include annotations to export content
		/// </summary>
		IncludeAnnotations = 32


	};
}
