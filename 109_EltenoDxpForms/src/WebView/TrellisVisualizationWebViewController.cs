/*
 * Adds trellis-aware behavior on top of the visualization controller. It appends a Reset Zoom item
 * to the zoom menu and maps tooltips, trellis axes and data relations to their property dialog
 * tabs. Any other node is passed on to the base class.
 */
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The base WebView controller of a visualization with trellis.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class TrellisVisualizationWebViewController<TWebView, TModel> : VisualizationWebViewController<TWebView, TModel>
		where TWebView : VisualContentWebView<TModel>
		where TModel : TrellisVisualization
	{
		protected TrellisVisualizationWebViewController(TWebView webView)
			: base(webView)
		{
		}

		/// <summary>
		/// The axes are fetched once when the menu is built and captured by the click handler. With
		/// none, the base items are returned unchanged and no Reset Zoom item is added.
		/// </summary>
		protected override ToolStripItem[] CreateZoomContextMenuItems()
		{
			var zoomables = Model.GetAxesForZoom();
			if (zoomables.Length == 0)
				return base.CreateZoomContextMenuItems();

			var menuItems = base.CreateZoomContextMenuItems().ToList();

			// Add menu item "Reset Zoom".
			var resetZoomItem = new ToolStripMenuItem(Properties.Resources.PlotContextMenuResetZoom)
			{
				Enabled = zoomables.Any(zoomable => zoomable.CanZoom)
			};
			resetZoomItem.Click += (sender, e) =>
			{
				// The model may have been detached between opening the menu and clicking, and in
				// that case nothing is reset.
				if (!Model.IsAttached)
					return;
				Model.Transactions.ExecuteTransaction(() =>
				{
					foreach (var zoomable in zoomables)
					{
						// Axes that cannot zoom are skipped, which matches how Enabled was
						// computed.
						if (zoomable.CanZoom)
							zoomable.Reset();
					}
				});
			};
			menuItems.Add(resetZoomItem);

			return menuItems.ToArray();
		}

		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode target = context.Target;

			// We need the object in order to show the right tab
			Details tooltip = Model.GetDetails();
			// The null check keeps a null target from matching when the model has no details
			// object.
			if (tooltip != null && target == tooltip)
				return Properties.Resources.ToolTipsPropertyDialogTitle;

			if (target is TrellisAxis)
				return Properties.Resources.TrellisPropertyDialogTitle;
			// Relations map to the Data tab here only when a data table is referenced.
			if (Model.Data.DataTableReference != null && (target == Model.Data.Relations))
				return Properties.Resources.DataPropertyDialogTitle;

			return base.GetPropertyPage(context);
		}
	}
}
