/*
 * Visualization that has a trellis. DrawVisualization renders one page, chosen by index, into a
 * float rectangle on a graphics surface; the number of pages comes from the trellis.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

using System.Drawing;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Visualization
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTrellisVisualization: IEltenoVisualization, IEltenoVisualContent, IEltenoDocumentNode, IEltenoNodeContext
	{
		IEltenoTrellis Trellis
		{
			get;
		}

		void DrawVisualization(SfGraphics graphics, RectangleF rect, int pageIndex);
	}
}
