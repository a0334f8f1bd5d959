/*
 * Wraps a snapshot of one Visual as a sheet element. When content is requested, it builds a
 * single-visual view from its box, its settings and the stored trellis page index.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// A ExportSheetElement that represents a single visualization.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportSheetSingleVisualElement : ExportSheetVisualizationElement<Visual>
	{
		readonly int trellisPageIndex;


		public ExportSheetSingleVisualElement(Snapshot<Visual> snapshot, Box box, ExportSettings settings, int trellisPageIndex = -1)
			: base(snapshot, box, settings)
		{
			// -1 is the value used when no index is given, and it is forwarded unchanged to the
			// view.
			this.trellisPageIndex = trellisPageIndex;
		}


		protected override IWebView CreateSheetContentView(Visual visualPanel)
		{
			return ExportSheetSingleVisualElementView.Create(visualPanel, this.Box, this.Settings, this.trellisPageIndex);
		}
	}
}
