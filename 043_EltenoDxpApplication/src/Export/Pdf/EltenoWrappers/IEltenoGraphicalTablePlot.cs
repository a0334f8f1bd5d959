/*
 * Graphical table plot view for export, with a row axis, its export text and an axis selector
 * flag. Its layout is built from a miniature cell producer collection, and the layout implements
 * IDisposable.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.GraphicalTablePlot
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoGraphicalTablePlot : IEltenoVisualization, IEltenoVisualContent, IEltenoDocumentNode, IEltenoNodeContext
	{
		IEltenoAxis RowAxis
		{
			get;
		}

		bool ShowAxisSelectors
		{
			get;
		}

		string RowAxisTextForExport
		{
			get;
		}

		/// <summary>
		/// CreateCellProducders returns the collection type this method needs, so that call is one
		/// way to obtain the argument.
		/// </summary>
		IEltenoTableLayout CreateLayout(MiniatureVisualizationCellProducerCollection cellProducers);
		MiniatureVisualizationCellProducerCollection CreateCellProducders();
	}
}
