/*
 * Builds the bookmark panel factory by handing the generic PanelFactory base fixed settings. These
 * are delegates that read the title and menu text from resources, left docking at position 1,
 * popover state and the BookmarkPanel licensed feature. A creator returns a new
 * AnalysisBookmarkPanelNode on each call.
 */
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Licenses;
using System;


namespace Elteno.Dxp.Application
{
	internal sealed class AnalysisBookmarkPanelFactory : PanelFactory<AnalysisBookmarkPanelNode>
	{
		public AnalysisBookmarkPanelFactory()
			: base(PanelTypeIdentifiers.BookmarkPanel2, new Func<string>(() => Resources.BookmarkPanelTitle), new Func<string>(() => Resources.BookmarkPanelMenuText), null, new DockingPlacement(PanelRegion.Left, 1), PanelState.Popover, LicensedFeatures.BookmarkPanel, null, (System.IServiceProvider a) => new AnalysisBookmarkPanelNode())
		{
		}
	}
}
