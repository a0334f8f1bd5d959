using System;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// The parts an export includes, as flags of <see cref="ExportSettings"/>.
	/// </summary>
	[Flags]
	internal enum ExportFeatures
	{
		None = 0,
		IncludeFilterSettings = 1,
		IncludePageTitles = 2,
		IncludeVisualizationTitles = 4,
		IncludeAnnotations = 8,
		IncludeVisualizationDescriptions = 16,
		IncludeNonVisibleContent = 32,
		UseEntirePage = 64,
		IncludePageFooter = 128
	}
}
