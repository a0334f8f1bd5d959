/*
 * Supplies the box plot visualization's desktop UI. It builds context menu items for curves,
 * statistics-table measures and sort reset, and maps a clicked property target to its property
 * page title. It also fills the property dialog with box plot pages and adds toggle entries for
 * axis selectors, scale labels and zoom sliders. Every handler reads the current state from Model
 * and writes the opposite or cleared value, and the axis and label toggles do so inside
 * Model.Transactions.ExecuteTransaction. Each menu-building call creates new items, so their
 * Checked and Enabled flags are snapshots of the model at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using System.Windows.Forms;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Binds BoxPlotWebView to a BoxPlot model through the base controller's type parameters, so
	/// Model below is typed as the BoxPlot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BoxPlotWebViewController : CanvasVisualizationWebViewController<global::Elteno.Dxp.Web.Forms.Visuals.Plots.BoxPlotWebView, Elteno.Dxp.Application.Visuals.BoxPlot>
	{
		public BoxPlotWebViewController(Elteno.Dxp.Web.Forms.Visuals.Plots.BoxPlotWebView webView)
			: base(webView)
		{
		}

		/// <summary>
		/// Returns the curves submenu first, then the measures submenu (only when visualizations
		/// can be edited), then the reset-sorting item.
		/// </summary>
		protected override ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			List<ToolStripItem> menuItems = new List<ToolStripItem>();

			ToolStripMenuItem curvesMenu = this.CreateCurvesMenu(this.Model.FittingModels);
			menuItems.Add(curvesMenu);

			if (CanEditVisualizations)
			{
				var measuresMenu = new ToolStripMenuItem(Properties.Resources.BoxPlotContextMenuTable);

				// Counts the available aggregation methods that are already in the table's
				// Measures; the clear item below is enabled only when this is nonzero.
				int activeMeasures = 0;
				foreach (var method in BoxPlot.AvailableAggregationMethods)
				{
					var measureMenuItem = MenuHelper.CreateMenuItemFromDataString(method.GetDisplayName());
					// The Tag stores the method Name rather than its display text, because
					// MethodMenuItemClick casts the Tag back to a string and uses it as the
					// Measures key.
					measureMenuItem.Tag = method.Name;
					measureMenuItem.Click += MethodMenuItemClick;
					// A method already in Measures starts checked; for example, if the table shows
					// two of the available methods, both are checked and activeMeasures ends at 2.
					if (Model.Table.Measures.Contains(method.Name))
					{
						activeMeasures++;
						measureMenuItem.Checked = true;
					}
					measuresMenu.DropDownItems.Add(measureMenuItem);
				}

				measuresMenu.DropDownItems.Add(new ToolStripSeparator());

				// Its click handler only clears Measures. Names in Measures that are not among
				// AvailableAggregationMethods are not counted above, so they alone do not enable
				// this item.
				var selectAllClearAllMenuItem = new ToolStripMenuItem(Properties.Resources.BoxPlotContextMenuMarkUnmarkAll);
				selectAllClearAllMenuItem.Enabled = activeMeasures != 0;
				selectAllClearAllMenuItem.Click += SelectClearMeasuresClick;
				measuresMenu.DropDownItems.Add(selectAllClearAllMenuItem);

				menuItems.Add(measuresMenu);
			}

			var sortingItem = new ToolStripMenuItem(Properties.Resources.BoxPlotContextMenuResetSorting);
			// Enabled only when a sort measure is set; ResetSortingClick writes an empty string,
			// so the item is disabled the next time the menu is built.
			sortingItem.Enabled = !(string.IsNullOrEmpty(Model.Table.SortMeasure));
			sortingItem.Click += ResetSortingClick;

			menuItems.Add(sortingItem);

			return menuItems.ToArray();
		}

		protected override string GetHelpTopicId()
		{
			return "109000";
		}

		/// <summary>
		/// Picks the dialog page title for the object that was clicked; an axis and its Scale both
		/// lead to the same axis page, and unmatched targets go to the base implementation.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			var pageTag = context.Target;

			// Model.XAxis is dereferenced for its Scale, so the comparisons assume both axes are
			// non-null.
			if (pageTag == Model.XAxis || pageTag == Model.XAxis.Scale)
				return Properties.Resources.XAxisPropertyDialogTitle;

			if (pageTag == Model.YAxis || pageTag == Model.YAxis.Scale)
				return Properties.Resources.YAxisPropertyDialogTitle;

			if (pageTag == Model.ColorAxis)
				return Properties.Resources.ColorsPropertyDialogTitle;

			if (pageTag == Model.FittingModels)
				return Properties.Resources.CurvesPropertyDialogTitle;

			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// Pages are registered as factory lambdas in the order shown. GetPropertyPage returns the
		/// same title resources for the X axis, Y axis, colors and curves pages, so those titles
		/// need to stay matched.
		/// </summary>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			//General
			propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, m => new GeneralPropertyPage(Model, "109002"));

			//Appearance
			propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, m => new DataPropertyPage(Model, "109024"));
			propertyDialog.AddPage(global::Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, m => new BoxPlotAppearancePropertyPage(Model, "109003"));
			// The formatting context is given only the Y axis as a formatting axis.
			propertyDialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, a => new FormattingPropertyPage(new BoxPlotFormattingContext(Model, new IFormattingAxis[] { Model.YAxis }), "109027"));
			// Each FontSettings pairs a display label with the model object and the property name
			// whose font the page edits: axis labels, trellis headers, legend, table, curve
			// labels, description and the limiting-markings empty message.
			propertyDialog.AddPage(Properties.Resources.FontsDialogTitle,
				                   a => new FontPropertyPage(new[]
				                                             {
					                                             new FontSettings(Properties.Resources.XAxisLabelsFontSettingsName,
					                                                              Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
					                                             new FontSettings(Properties.Resources.YAxisLabelsFontSettingsName,
					                                                              Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
					                                             new FontSettings(Properties.Resources.TrellisHeadersFontSettingsName,
					                                                              Model.Trellis,
					                                                              Trellis.PropertyNames.HeaderFont),
					                                             new FontSettings(Properties.Resources.LegendLabelsFontSettingsName,
					                                                              Model.Legend, Legend.PropertyNames.Font),
					                                             new FontSettings(Properties.Resources.TableLabelsFontSettingsName,
					                                                              Model.Table,
					                                                              BoxPlotStatisticsTable.PropertyNames.Font),
					                                             new FontSettings(Properties.Resources.CurvesLabelsFontSettingsName,
					                                                              Model.FittingModels,
					                                                              FittingModelCollection.PropertyNames.LabelFont),
					                                             new FontSettings(Properties.Resources.DescriptionFontSettingsName,
					                                                              Model,
					                                                              Visualization.PropertyNames.DescriptionFont),
					                                             new FontSettings(Properties.Resources.LimitingMarkingsEmptyMessageFontSettingsName, 
					                                                              Model.Data
					                                                              , VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
				                                             }, "109026", Model));

			//Layout 
			propertyDialog.AddPage(Properties.Resources.XAxisPropertyDialogTitle, m => new BoxPlotXScalePropertyPage(Model, Properties.Resources.XAxisPropertyPageLabel, "109005"));
			propertyDialog.AddPage(Properties.Resources.YAxisPropertyDialogTitle, m => new ScaleAxisPropertyPage(Model.YAxis, Properties.Resources.YAxisPropertyPageLabel, "109006"));
			propertyDialog.AddPage(Properties.Resources.ReferencePointsPropertyDialogTitle, m => new BoxPlotReferencePointPropertyPage(Model, "109023"));
			propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle, m => new ColoringPropertyPage(Model.ColorAxis, "109012"));

			//Tooltips (details), legend, trellis, statistics table 
			propertyDialog.AddPage(Properties.Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "109035"));
			propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle, m => new DetailsPropertyPage(Model.GetDetails(), "109016"));
			propertyDialog.AddPage(Properties.Resources.LegendPropertyPageTitle, m => new LegendPropertyPage(Model.Legend, "109017"));
			propertyDialog.AddPage(Properties.Resources.TrellisPropertyDialogTitle, m => new TrellisPropertyPage(Model.Trellis, "109018"));
			propertyDialog.AddPage(Properties.Resources.StatisticsTablePropertyDialogTitle, m => new BoxPlotTablePropertyPage(new BoxPlotTablePropertyPageAdapter(Model), "109021"));
			propertyDialog.AddPage(Properties.Resources.CurvesPropertyDialogTitle, m => new CurvesPropertyPage(Model.FittingModels, "109025"));
			propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, m => new SelectionsPropertyPage(Model, "109032"));
			// The styling page is added only when the feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle, m => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		/// <summary>
		/// Base menu entries are added first, then five toggle items whose Checked state is read
		/// from the model when the menu is populated.
		/// </summary>
		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			base.InitVisualizationFeaturesMenuCore(e);

			var xAxisSelectorMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuXaxisSelector);
			xAxisSelectorMenuItem.Click += XAxisSelectorsMenuItemClick;
			xAxisSelectorMenuItem.Checked = IsXaxisSelectorsOn();
			e.AddMenuItem(xAxisSelectorMenuItem);

			var yAxisSelectorMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuYaxisSelector);
			yAxisSelectorMenuItem.Click += YAxisSelectorsMenuItemClick;
			yAxisSelectorMenuItem.Checked = IsYaxisSelectorsOn();
			e.AddMenuItem(yAxisSelectorMenuItem);

			var scaleLabelsMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuScaleLabels);
			scaleLabelsMenuItem.Click += ScaleLabelsMenuItemClick;
			scaleLabelsMenuItem.Checked = IsScaleLabelsOn();
			e.AddMenuItem(scaleLabelsMenuItem);

			var xZoomSliderMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuXZoomSlider);
			xZoomSliderMenuItem.Click += this.XZoomSliderMenuItemClick;
			xZoomSliderMenuItem.Checked = this.IsXZoomSliderOn();
			e.AddMenuItem(xZoomSliderMenuItem);

			var yZoomSliderMenuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuYZoomSlider);
			yZoomSliderMenuItem.Click += this.YZoomSliderMenuItemClick;
			yZoomSliderMenuItem.Checked = this.IsYZoomSliderOn();
			e.AddMenuItem(yZoomSliderMenuItem);
		}

		/// <summary>
		/// Reports on if either axis shows labels, so a mixed state counts as on and a click turns
		/// both off.
		/// </summary>
		private bool IsScaleLabelsOn()
		{
			return Model.XAxis.Scale.ShowLabels || Model.YAxis.Scale.ShowLabels;
		}

		private bool IsXaxisSelectorsOn()
		{
			return Model.XAxis.ShowAxisSelector;
		}

		private bool IsXZoomSliderOn()
		{
			return Model.XAxis.ManualZoom;
		}

		private bool IsYaxisSelectorsOn()
		{
			return Model.YAxis.ShowAxisSelector;
		}

		private bool IsYZoomSliderOn()
		{
			return Model.YAxis.ManualZoom;
		}

		/// <summary>
		/// The sender's Tag holds the method name set in CreatePlotSpecificMenuItems; the handler
		/// adds the name if absent and removes it if present.
		/// </summary>
		private void MethodMenuItemClick(object sender, EventArgs e)
		{
			string methodName = (string)((ToolStripMenuItem)sender).Tag;
			if (Model.Table.Measures.Contains(methodName))
			{
				Model.Table.Measures.Remove(methodName);
			}
			else
			{
				Model.Table.Measures.Add(methodName);
			}
		}

		private void ResetSortingClick(object sender, EventArgs e)
		{
			Model.Table.SortMeasure = String.Empty;
		}

		private void ScaleLabelsMenuItemClick(object sender, EventArgs e)
		{
			// Both axes are written in one transaction, so the X and Y labels change together.
			Model.Transactions.ExecuteTransaction(() =>
					                                      {
						                                      // Computed inside the transaction from the current
						                                      // state; for example, X labels on and Y labels off
						                                      // gives IsScaleLabelsOn true, so both become false.
						                                      var showLabels = !IsScaleLabelsOn();
						                                      Model.XAxis.Scale.ShowLabels = showLabels;
						                                      Model.YAxis.Scale.ShowLabels = showLabels;
					                                      });
		}

		/// <summary>
		/// Removes every measure, including names that have no entry in the menu.
		/// </summary>
		private void SelectClearMeasuresClick(object sender, EventArgs e)
		{
			Model.Table.Measures.Clear();
		}
		private void ToggleXaxisSelectors()
		{
			Model.Transactions.ExecuteTransaction(() => { Model.XAxis.ShowAxisSelector = !IsXaxisSelectorsOn(); });
		}

		private void ToggleYaxisSelectors()
		{
			Model.Transactions.ExecuteTransaction(() => { Model.YAxis.ShowAxisSelector = !IsYaxisSelectorsOn(); });
		}

		private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleXaxisSelectors();
		}

		/// <summary>
		/// auto holds the current ManualZoom value, read before the transaction starts; the lambda
		/// captures it and writes its negation.
		/// </summary>
		private void XZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			bool auto = this.IsXZoomSliderOn();
			this.Model.Transactions.ExecuteTransaction(() => this.Model.XAxis.ManualZoom = !auto);
		}

		private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleYaxisSelectors();
		}

		/// <summary>
		/// Same pattern as the X slider: the current ManualZoom is read first, then inverted inside
		/// a transaction.
		/// </summary>
		private void YZoomSliderMenuItemClick(object sender, EventArgs e)
		{
			bool auto = this.IsYZoomSliderOn();
			this.Model.Transactions.ExecuteTransaction(() => this.Model.YAxis.ManualZoom = !auto);
		}
	}
}
