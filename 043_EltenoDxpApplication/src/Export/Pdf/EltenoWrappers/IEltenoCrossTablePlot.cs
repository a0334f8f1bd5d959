/*
 * Cross-table view for export, with three axes (measure, column and row) and their export texts,
 * plus a flag for axis selectors. CreateLayout returns a table layout that implements IDisposable,
 * so the caller disposes it after reading cell bounds and contents. Node, visual content and
 * visualization members come from the inherited interfaces.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.CrossTablePlot
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoCrossTablePlot : IEltenoVisualization, IEltenoVisualContent, IEltenoDocumentNode, IEltenoNodeContext
	{
		IEltenoAxis MeasureAxis
		{
			get;
		}

		IEltenoAxis ColumnAxis
		{
			get;
		}

		IEltenoAxis RowAxis
		{
			get;
		}

		bool ShowAxisSelectors
		{
			get;
		}

		string ColumnAxisTextForExport
		{
			get;
		}

		string MeasureAxisTextForExport
		{
			get;
		}

		string RowAxisTextForExport
		{
			get;
		}


		IEltenoTableLayout CreateLayout();
	}
}
