/*
 * Content node that points back to its visual; the visualization, table plot and trellis
 * interfaces all extend it.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.VisualContent
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoVisualContent : IEltenoDocumentNode, IEltenoNodeContext
	{

		IEltenoVisual Visual { get; }
	}
}
