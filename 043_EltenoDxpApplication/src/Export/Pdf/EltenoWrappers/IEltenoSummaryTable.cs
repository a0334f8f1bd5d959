/*
 * Summary table visualization whose one extra member builds a table layout, which implements
 * IDisposable, for reading cell bounds and contents.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.SummaryTable
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoSummaryTable : IEltenoVisualization, IEltenoVisualContent, IEltenoDocumentNode, IEltenoNodeContext
	{
		IEltenoTableLayout CreateLayout();
	}
}
