using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// This is the default type of visualization element. Its content tries to recreate the visualization
	/// area, which may be split into several rectangles.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ExportSheetVisualizationAreaElement : ExportSheetVisualizationElement<Page>
	{
		/// <summary>
		/// The content view recreates the page's split visualization area within the given box.
		/// </summary>
		public ExportSheetVisualizationAreaElement(Snapshot<Page> snapshotNode, Box box, ExportSettings settings)
			: base(snapshotNode, box, settings)
		{
		}


		protected override IWebView CreateSheetContentView(Page page)
		{
			return ExportSheetVisualizationAreaElementView.Create(page, Box, Settings);
		}
	}
}
