/*
 * Builds the treemap-specific parts of a visualization's WebView controller: the right-click zoom
 * and display menu, the mapping from a clicked document node to a property dialog tab, and the set
 * of property dialog pages. The zoom menu hit-tests the click point against the view and asks the
 * model for the zoom levels of the picked object. Each level's path is stored in its menu item's
 * Tag, and ZoomMenuItemClick later casts it back to a CategoryKey. Every menu handler changes the
 * model inside one transaction of the model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.TreemapComponents;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using TreemapPropertyNames = Elteno.Dxp.Application.Visuals.Treemap.PropertyNames;
using TrellisPropertyNames = Elteno.Dxp.Application.Visuals.Trellis.PropertyNames;
using VisualizationPropertyNames = Elteno.Dxp.Application.Visuals.Visualization.PropertyNames;
using VisualizationDataPropertyNames = Elteno.Dxp.Application.Visuals.VisualizationData.PropertyNames;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Provides WebView controller implementation for treemaps.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TreemapWebViewController : CanvasVisualizationWebViewController<TreemapWebView, Treemap>
	{
		public TreemapWebViewController(TreemapWebView webView)
			: base(webView)
		{
		}

		protected override ToolStripItem[] CreateZoomContextMenuItems()
		{
			List<ToolStripItem> menuItems = new List<ToolStripItem>();

			// The menu point is in screen coordinates, and subtracting the view's screen origin
			// gives the view-local point passed to Pick. For example, a view at (100, 50) and a
			// click at (130, 80) give (30, 30).
			Point clientOrigin = ViewScreenBounds.Location;
			Point menuPoint = ContextMenuOpeningPoint;
			var localPoint = new PointF(menuPoint.X - clientOrigin.X, menuPoint.Y - clientOrigin.Y);
			var pickInfo = View.Pick(localPoint);
			// When nothing is under the click, the Zoom submenu is left out and only the two
			// toggles are returned.
			if (pickInfo != null)
			{
				var zoomLevels = Model.GetZoomLevelsForObject(pickInfo);

				// Add menu item "Zoom...".
				var zoomMenu = new ToolStripMenuItem(Properties.Resources.TreemapZoomMenuTitle);

				foreach (TreemapZoomLevel zoomLevel in zoomLevels)
				{
					string text = zoomLevel.Name;
					// A level with a value shows the name and value together in the format string;
					// a null or empty value shows the name alone.
					if (!string.IsNullOrEmpty(zoomLevel.Value))
						text = Localization.Format(Properties.Resources.TreemapZoomMenuItemFormat, zoomLevel.Name, zoomLevel.Value);

					var zoomMenuItem = new ToolStripMenuItem(text);
					zoomMenuItem.Click += this.ZoomMenuItemClick;
					// ZoomMenuItemClick casts this Tag to CategoryKey, so it must hold one.
					zoomMenuItem.Tag = zoomLevel.Path;
					zoomMenuItem.Checked = zoomLevel.IsCurrent;
					zoomMenu.DropDownItems.Add(zoomMenuItem);
				}

				menuItems.Add(zoomMenu);
			}

			// Add menu item "Show Category Headers".
			var showCategoryHeadersItem = new ToolStripMenuItem(Properties.Resources.TreemapShowHierarchyHeadersMenuItemText);
			showCategoryHeadersItem.Click += HierarchyHeadersMenuItemClick;
			// The check mark mirrors the model's current flag, and the click handler inverts it.
			showCategoryHeadersItem.Checked = Model.ShowHierarchyHeaders;
			menuItems.Add(showCategoryHeadersItem);

			// Add menu item "Show Labels".
			var showLabelsItem = new ToolStripMenuItem(Properties.Resources.TreemapShowLabelsMenuItemText);
			showLabelsItem.Click += LabelsMenuItemClick;
			showLabelsItem.Checked = Model.ShowLabels;
			menuItems.Add(showLabelsItem);

			return menuItems.ToArray();
		}

		protected override string GetHelpTopicId()
		{
			return "112000";
		}

		/// <summary>
		/// Returns the title of the dialog tab to open for the clicked node. The size, hierarchy
		/// and color axes get their own tabs, and any other node is resolved by the base classes.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode target = context.Target;

			if (target == Model.SizeAxis)
				return Properties.Resources.TreemapSizePropertyDialogTitle;
			if (target == Model.HierarchyAxis)
				return Properties.Resources.TreemapHierarchyPropertyDialogTitle;
			if (target == Model.ColorAxis)
				return Properties.Resources.ColorsPropertyDialogTitle;

			return base.GetPropertyPage(context);
		}

		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			// Each page is registered with a title and a factory. The factories ignore their
			// argument and build the page from this controller's Model along with a help topic id
			// string. GetPropertyPage returns these same resource titles to choose a tab.
			propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle,
				model => new GeneralPropertyPage(Model, "112002"));
			propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle,
				model => new DataPropertyPage(this.Model, "112024"));
			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle,
				model => new TreemapAppearancePropertyPage(Model, "112003"));
			// The font page edits six font properties spread over the treemap, its trellis, its
			// legend and its data, each named by owner and property name.
			propertyDialog.AddPage(Properties.Resources.FontsDialogTitle,
				model => new FontPropertyPage(new[]
					{
						new FontSettings(Properties.Resources.LabelFontSettingsName, this.Model, TreemapPropertyNames.LabelFont),
						new FontSettings(Properties.Resources.HierarchyHeadersFontSettingsName, this.Model, TreemapPropertyNames.HierarchyHeaderFont),
						new FontSettings(Properties.Resources.TrellisHeadersFontSettingsName, this.Model.Trellis, TrellisPropertyNames.HeaderFont),
						new FontSettings(Properties.Resources.LegendLabelsFontSettingsName, this.Model.Legend, Legend.PropertyNames.Font),
						new FontSettings(Properties.Resources.DescriptionFontSettingsName, this.Model, VisualizationPropertyNames.DescriptionFont),
						new FontSettings(Properties.Resources.LimitingMarkingsEmptyMessageFontSettingsName, this.Model.Data, VisualizationDataPropertyNames.LimitingMarkingsEmptyMessageFont)
					}, "112026", this.Model));
			propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle,
				model => new ColoringPropertyPage(Model.ColorAxis, "112012"));
			propertyDialog.AddPage(Properties.Resources.ActionsPropertyDialogTitle,
				_ => new ActionsPropertyPage(this.Model, "112035"));
			propertyDialog.AddPage(Properties.Resources.TreemapSizePropertyDialogTitle,
				model => new TreemapSizePropertyPage(Model, "112013"));
			propertyDialog.AddPage(Properties.Resources.TreemapHierarchyPropertyDialogTitle,
				model => new TreemapHierarchyPropertyPage(Model, "112028"));
			propertyDialog.AddPage(Properties.Resources.TreemapLabelsPropertyDialogTitle,
				model => new TreemapLabelsPropertyPage(Model, "112015"));
			propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle,
				model => new DetailsPropertyPage(this.Model.GetDetails(), "112016"));
			propertyDialog.AddPage(Properties.Resources.LegendPropertyPageTitle,
				model => new LegendPropertyPage(this.Model.Legend, "112017"));
			propertyDialog.AddPage(Properties.Resources.TrellisPropertyDialogTitle,
				model => new TrellisPropertyPage(this.Model.Trellis, "112018"));
			propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle,
				model => new SelectionsPropertyPage(this.Model, "112032"));
			propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle,
				model =>
				{
					Model.TryGetFilterRules(out FilterRuleCollection rules);
					return new RulesPropertyPage(rules, "112031");
				});
			// The styling page is added only when this feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle,
					model => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		private void HierarchyHeadersMenuItemClick(object sender, EventArgs e)
		{
			// Reading and inverting the flag inside ExecuteTransaction makes the toggle a single
			// transaction on the model.
			Model.Transactions.ExecuteTransaction(() => Model.ShowHierarchyHeaders = !Model.ShowHierarchyHeaders);
		}

		private void LabelsMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(() => Model.ShowLabels = !Model.ShowLabels);
		}

		private void ZoomMenuItemClick(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem)sender;
			CategoryKey path = (CategoryKey)item.Tag;

			// The path taken from the clicked item's Tag is applied to the hierarchy axis inside
			// one transaction.
			Model.Transactions.ExecuteTransaction(() => Model.HierarchyAxis.ZoomPath = path);
		}
	}
}
