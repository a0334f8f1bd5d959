/*
 * Shared table plot view whose only added member creates a table layout, which implements
 * IDisposable, for reading rows, columns and cells.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.TablePlotBase
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTablePlotBase : IEltenoVisualization, IEltenoVisualContent, IEltenoDocumentNode, IEltenoNodeContext
	{
		IEltenoTableLayout CreateLayout();
	}
}
