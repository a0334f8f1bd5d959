/*
 * Maps document nodes that all visualizations share to the property dialog tab that should open,
 * and adds a Legend toggle to the visualization features menu. The checks run in a fixed order and
 * the first match wins. Nodes that match nothing go to the plot controller base.
 */
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Controls;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Base class of controller for WebViews for <see cref="VisualContent"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class VisualizationWebViewController<TWebView, TModel> : PlotWebViewController<TWebView, TModel>
		where TWebView : VisualContentWebView<TModel>
		where TModel : Visualization
	{
		protected VisualizationWebViewController(TWebView webView)
			: base(webView)
		{
		}

		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode node = context.Target;

			// We special-case here to get the property dialog opened on the correct tab, i.e. for the data node the data tab instead of the first
			if (node == Model.Data)
				return Properties.Resources.DataPropertyDialogTitle;
			if (node == Model.Data.Relations)
				return Properties.Resources.DataPropertyDialogTitle;
			// The node is compared with the rules only when TryGetFilterRules reports that the
			// model has them.
			if (Model.TryGetFilterRules(out FilterRuleCollection rules) && node == rules)
				   return Properties.Resources.RulesPropertyDialogTitle;
			if (node == Model.Legend)
				return Properties.Resources.LegendPropertyPageTitle;
			// Only scale axes that have error bars are compared, so a node opens the Error Bars
			// tab only if it is such an axis's error bars object.
			if(Model.GetAxes().OfType<ScaleAxis>().Any(scaleAxis => scaleAxis.HasErrorBars && node == scaleAxis.ErrorBars))
                return Properties.Resources.ErrorBarsPropertyDialogTitle;

			return base.GetPropertyPage(context);
		}

		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			// Base items are added first, so the Legend item comes after them in the menu.
			base.InitVisualizationFeaturesMenuCore(e);

			// Add menu item "Legend".
			if (Model.SupportsVisibleLegend)
			{
				var visibleLegendMenuItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuLegend)
				{
					Checked = Model.Legend.Visible
				};
				visibleLegendMenuItem.Click += (sender, args) => Model.Legend.Visible = !Model.Legend.Visible;
				e.AddMenuItem(visibleLegendMenuItem);
			}
		}
	}
}
