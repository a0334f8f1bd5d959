/*
 * Page view for export: title, filter panel, Guid, visuals, visualization area size and the visual
 * shown for details on demand. Export code can compute an area size from a default size, map a
 * visual to integer bounds within a given area, and draw the page and its annotations into float
 * bounds. It can also make the page's filtering descriptions valid.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;

using System.Drawing;

using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for a document page
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoPage : IEltenoDocumentNode, IEltenoNodeContext
	{
		string Title
		{
			get;
		}

		IEltenoFilterPanel FilterPanel
		{
			get;
		}

		Guid Id
		{
			get;
		}

		IEnumerable<IEltenoVisual> Visuals
		{
			get;
		}

		Size VisualizationAreaSize
		{
			get;
		}

		IEltenoVisual DetailsOnDemandVisual
		{
			get;
		}

		Size ComputeVisualizationAreaSizeForExport(Size defaultAvailableVisualizationAreaSize);
		Rectangle GetVisualBounds(IEltenoVisual visual, Rectangle visualizationAreaBounds);
		void Draw(SfGraphics graphics, RectangleF visualizationAreaBounds);
		void RenderAnnotations(SfGraphics graphics, RectangleF visualizationAreaBounds);
		void EnsureValidFilteringDescriptions();
	}


}
