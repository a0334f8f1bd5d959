/*
 * Trellis node that exposes a page count, which pairs with the page index passed to
 * DrawVisualization on a trellis visualization.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.Trellising.Trellis
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTrellis : IEltenoDocumentNode, IEltenoNodeContext
	{
		int PageCount
		{
			get;
		}
	}
}
