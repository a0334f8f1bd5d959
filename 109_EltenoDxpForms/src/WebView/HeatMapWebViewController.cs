/*
 * Drives the web-view form of a heat map visualization: it builds its context menus, its options
 * menu items and its property dialog pages, and applies the user's menu choices to the heat map
 * model. A right-click on a dendrogram area gets a freshly built dendrogram menu. The controller
 * keeps that menu in a field, so the previous one is disposed on the next such right-click or when
 * the controller is disposed. Other picks fall back to the base menu. Most toggles read the
 * current model state through an Is...On helper and write the inverse inside a model transaction.
 * Dendrogram pages and menus appear only when the license manager reports dendrogram licensing.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using ScaleBase = Elteno.Dxp.Application.Visuals.ScaleBase;
using Trellis = Elteno.Dxp.Application.Visuals.Trellis;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class HeatMapWebViewController : CanvasVisualizationWebViewController<HeatMapWebView, HeatMap>
	{
		/// <summary>
		/// Holds the most recently built dendrogram menu so it can be disposed when replaced or
		/// when this controller is disposed; null until the first dendrogram right-click and after
		/// disposal.
		/// </summary>
		private ContextMenuStrip dendrogramContextMenu;

		public HeatMapWebViewController(HeatMapWebView webView) : base(webView)
		{
		}

		protected override bool IncludeFormattingOnScaleMenu
		{
			get { return false; }
		}

		protected override ContextMenuStrip ContextMenuFromPickInfo(Plot2dPickInfo pickInfo)
		{
			// Both conditions must hold: a dendrogram hit without the license falls through to the
			// base menu, so unlicensed users get the ordinary plot menu even over the dendrogram
			// area.
			if (HeatMap.IsLicensedForDendrograms(Model.Context.GetService<LicenseManager>()) && pickInfo.IsDendrogramArea)
			{
				// The previous menu is disposed before it is replaced, so repeated right-clicks do
				// not pile up live ContextMenuStrip instances.
				dendrogramContextMenu.DisposeIfNotNull();
				dendrogramContextMenu = CreateDendrogramContextMenu(pickInfo.DendrogramArea);
				return dendrogramContextMenu;
			}
			return base.ContextMenuFromPickInfo(pickInfo);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Managed cleanup runs only when disposing is true; on the finalizer path the menu, a
			// managed object, is left alone.
			if (disposing)
			{
				dendrogramContextMenu.DisposeIfNotNull();
				// Dropping the reference keeps the disposed menu from being handed out or disposed
				// again through this field.
				dendrogramContextMenu = null;
			}
		}

		protected override string GetHelpTopicId()
		{
			return "114000";
		}

		/// <summary>
		/// Maps the node the user asked properties for to a dialog page title. An axis and its
		/// scale both map to the same axis page, and either dendrogram area maps to the dendrogram
		/// page. Unmatched targets go to the base mapping.
		/// </summary>
		protected override string GetPropertyPage(PropertyContext context)
		{
			DocumentNode target = context.Target;
			
			// The titles returned here are the same resource strings used as page titles in
			// InitPropertyDialog, so the two methods should be kept in step.
			if (target == Model.XAxis || target == Model.XAxis.Scale)
			{
				return Properties.Resources.ColumnAxisPropertyDialogTitle;
			}
			if (target == Model.YAxis || target == Model.YAxis.Scale)
			{
				return Properties.Resources.RowAxisPropertyDialogTitle;
			}
			if (target == Model.MeasureAxis)
			{
				return Properties.Resources.MeasuresPropertyDialogTitle;
			}
			if (target == Model.RowDendrogramArea || target == Model.ColumnDendrogramArea)
			{
				return Properties.Resources.DendrogramPropertyDialogTitle;
			}

			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// Registers the dialog pages in the order listed. Each page is passed as a factory lambda
		/// rather than a built page, and the lambdas read this controller's Model, not their
		/// parameter.
		/// </summary>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, model => new GeneralPropertyPage(Model, "114002"));

			propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, model => new DataPropertyPage(Model, "114024"));

			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle,
								   model => new HeatmapAppearancePropertyPage(Model, "114003"));
			// One FontSettings per text element, each pairing a display name with the document
			// node and property name that hold its font: both axis scales, trellis headers,
			// legend, description and the limiting-markings empty message.
			propertyDialog.AddPage(Properties.Resources.FontsDialogTitle,
								   model => new FontPropertyPage(new[]
						   			{
						   				new FontSettings(Properties.Resources.XAxisLabelsFontSettingsName,
															Model.XAxis.Scale, ScaleBase.PropertyNames.Font),
						   				new FontSettings(Properties.Resources.YAxisLabelsFontSettingsName,
															Model.YAxis.Scale, ScaleBase.PropertyNames.Font),
						   				new FontSettings(Properties.Resources.TrellisHeadersFontSettingsName,
															Model.Trellis, Trellis.PropertyNames.HeaderFont),
										new FontSettings(Properties.Resources.LegendLabelsFontSettingsName,
															Model.Legend, Elteno.Dxp.Application.Visuals.Legend.PropertyNames.Font),
						   				new FontSettings(Properties.Resources.DescriptionFontSettingsName,
															Model, Visualization.PropertyNames.DescriptionFont),
										new FontSettings(Properties.Resources.LimitingMarkingsEmptyMessageFontSettingsName,
															Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
						   			},
											"114026", Model)
			);
			propertyDialog.AddPage(Properties.Resources.MeasuresPropertyDialogTitle,
								   model => new HeatMapMeasuresPropertyPage(Model, "114029"));
			propertyDialog.AddPage(Properties.Resources.ColumnAxisPropertyDialogTitle,
								   model => new HeatMapAxisPropertyPage(Model.XAxis, "114005"));
			propertyDialog.AddPage(Properties.Resources.RowAxisPropertyDialogTitle,
								   model => new HeatMapAxisPropertyPage(Model.YAxis, "114006"));
			propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle,
								   model => ColoringPropertyPage.CreateScrollablePage(Model.Colorings, "114012"));
			propertyDialog.AddPage(Properties.Resources.ActionsPropertyDialogTitle,
								   _ => new ActionsPropertyPage(Model, "114035"));
			propertyDialog.AddPage(Properties.Resources.SortOrderPropertyDialogTitle,
								   model => new HeatMapSortOrderPropertyPage(Model, "114011"));
			propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle,
								   model => new DetailsPropertyPage(Model.GetDetails(), "114016"));
			propertyDialog.AddPage(Properties.Resources.LegendPropertyPageTitle,
								   model => new LegendPropertyPage(Model.Legend, "114017"));
			propertyDialog.AddPage(Properties.Resources.TrellisPropertyDialogTitle,
								   model => new TrellisPropertyPage(Model.Trellis, "114018"));
			
			// Uses the same license check as the dendrogram context menu; without the license the
			// page is absent and every later page moves up one place.
			if(HeatMap.IsLicensedForDendrograms(Model.Context.GetService<LicenseManager>()))
				propertyDialog.AddPage(Properties.Resources.DendrogramPropertyDialogTitle,
									   model => new HeatMapDendrogramPropertyPage(Model, "114028"));
			
			propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle,
								   model => new SelectionsPropertyPage(Model, "114032"));
			propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle,
								   model =>
								   {
								   	// The rules collection is fetched only when this factory runs,
								   	// through the out parameter of TryGetFilterRules.
								   	FilterRuleCollection rules;
								   	Model.TryGetFilterRules(out rules);
								   	return new RulesPropertyPage(rules, "114031");
								   });

			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Properties.Resources.StylingPropertyDialogTitle,
					model => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		/// <summary>
		/// Appends six checkable items after the base items. Each check mark is read from the model
		/// once, when the menu is built, and the click handlers do not update it.
		/// </summary>
		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			base.InitVisualizationFeaturesMenuCore(e);

			ToolStripMenuItem columnItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuXaxisSelector);
			columnItem.Click += XAxisSelectorsMenuItemClick;
			columnItem.Checked = IsXaxisSelectorsOn();
			e.AddMenuItem(columnItem);

			ToolStripMenuItem rowItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuYaxisSelector);
			rowItem.Click += YAxisSelectorsMenuItemClick;
			rowItem.Checked = IsYaxisSelectorsOn();
			e.AddMenuItem(rowItem);

			ToolStripMenuItem measureItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuMeasureAxisSelector);
			measureItem.Click += MeasureAxisSelectorsMenuItemClick;
			measureItem.Checked = IsMeasureAxisSelectorsOn();
			e.AddMenuItem(measureItem);

			// Checked when either axis shows labels; ScaleLabelsMenuItem_Click resolves the mixed
			// case.
			ToolStripMenuItem scaleLabelsMenuItem = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuScaleLabels);
			scaleLabelsMenuItem.Click += ScaleLabelsMenuItem_Click;
			scaleLabelsMenuItem.Checked = IsScaleLabelsOn();
			e.AddMenuItem(scaleLabelsMenuItem);


			ToolStripMenuItem horizontalZoomSlider = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuHorizontalZoomSlider);
			horizontalZoomSlider.Click += HorizontalZoomSliderMenuItem_Click;
			horizontalZoomSlider.Checked = IsHorizontalZoomSliderOn();
			e.AddMenuItem(horizontalZoomSlider);

			ToolStripMenuItem verticalZoomSlider = new ToolStripMenuItem(Properties.Resources.PlotOptionsMenuVerticalZoomSlider);
			verticalZoomSlider.Click += VerticalZoomSliderMenuItem_Click;
			verticalZoomSlider.Checked = IsVerticalZoomSliderOn();
			e.AddMenuItem(verticalZoomSlider);
		}

		private ContextMenuStrip CreateDendrogramContextMenu(DendrogramArea dendrogramArea)
		{
			ContextMenuStrip cm = new ContextMenuStrip();

			// Top and bottom areas belong to the column dendrogram; any other alignment is treated
			// as the row dendrogram.
			bool isColumnDendrogram = dendrogramArea.Alignment == Alignment.Bottom || dendrogramArea.Alignment == Alignment.Top;
			Dendrogram dendrogram = isColumnDendrogram ? Model.ColumnDendrogram : Model.RowDendrogram;

			// Update the clustering
			ToolStripMenuItem updateClusteringMenuItem = new ToolStripMenuItem(isColumnDendrogram ? Properties.Resources.HeatMapUpdateColumnDendrogram : Properties.Resources.HeatMapUpdateRowDendrogram);
			// The enabled state is taken from the picked area once, when the menu is built.
			updateClusteringMenuItem.Enabled = dendrogramArea.UpdateEnabled;
			updateClusteringMenuItem.Click += (sender, args) =>
										{
											// The update runs only when the dendrogram is in
											// manual update mode and a ProgressService is found;
											// otherwise the click does nothing.
											if (dendrogram.ManualUpdate)
											{
												// The cast to DocumentNode gives access to the
												// Context through which the service is looked up.
												var progressService = ((DocumentNode)dendrogram).Context.GetService<ProgressService>();
												if (progressService != null)
												{
													try
													{
														// The clustering runs under the progress service; a
														// CanceledException is caught and ignored so a
														// cancelled run ends without an error.
														progressService.ExecuteWithProgress(
															Dendrogram.GetClusteringProgressString(), Dendrogram.GetCalculatingPropgressString(),
															() =>
															{
																dendrogram.Update();
															});
													}
													catch (CanceledException)
													{
													}
												}
											}
										};
			cm.Items.Add(updateClusteringMenuItem);
			cm.Items.Add(new ToolStripSeparator());

			ToolStripMenuItem logScaleMenuItem = new ToolStripMenuItem(Properties.Resources.UseLogScale);
			logScaleMenuItem.Checked = dendrogram.LogScale;
			// These two items flip their dendrogram property directly, without the transaction
			// wrapper that the options-menu toggles use.
			logScaleMenuItem.Click += (sender,args) => {
				dendrogram.LogScale = !dendrogram.LogScale;
			};
			cm.Items.Add(logScaleMenuItem);

			ToolStripMenuItem showPruneLineMenuItem = new ToolStripMenuItem(Properties.Resources.ShowPruneLine);
			showPruneLineMenuItem.Checked = dendrogram.ShowPruningLine;
			showPruneLineMenuItem.Click += (sender, args) =>
										   {
											   dendrogram.ShowPruningLine = !dendrogram.ShowPruningLine;
										   };
			cm.Items.Add(showPruneLineMenuItem);

			// The Properties item is offered only when advanced visualization properties are
			// available, and it opens the dialog with the chosen dendrogram as target.
			if (IsAdvancedVisualizationPropertiesAvailable())
			{
				ToolStripMenuItem propertyMenuItem = new ToolStripMenuItem(Properties.Resources.PlotContextMenuProperties);
				propertyMenuItem.Click += (sender, args) => ShowProperties(new PropertyContext(dendrogram));
				cm.Items.Add(propertyMenuItem);
			}
			return cm;
		}

		private void HorizontalZoomSliderMenuItem_Click(object sender, EventArgs e)
		{
			// The state is read before the transaction and its inverse written inside it;
			// ManualZoom true becomes false and false becomes true.
			bool auto = IsHorizontalZoomSliderOn();
			Model.Transactions.ExecuteTransaction(() => Model.XAxis.ManualZoom = !auto);
		}

		private bool IsHorizontalZoomSliderOn()
		{
			return Model.XAxis.ManualZoom;
		}

		private bool IsMeasureAxisSelectorsOn()
		{
			return Model.MeasureAxis.ShowAxisSelector;
		}

		private bool IsScaleLabelsOn()
		{
			// True when at least one axis shows labels, so a heat map with only row labels on
			// still counts as on.
			return Model.XAxis.Scale.ShowLabels || Model.YAxis.Scale.ShowLabels;
		}

		private bool IsVerticalZoomSliderOn()
		{
			return Model.YAxis.ManualZoom;
		}

		private bool IsXaxisSelectorsOn()
		{
			return Model.XAxis.ShowAxisSelector;
		}

		private bool IsYaxisSelectorsOn()
		{
			return Model.YAxis.ShowAxisSelector;
		}

		/// <summary>
		/// Each of the three selector click handlers only forwards to its Toggle method, which
		/// wraps the change in a transaction.
		/// </summary>
		private void MeasureAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleMeasureAxisSelectors();
		}

		private void ScaleLabelsMenuItem_Click(object sender, EventArgs e)
		{
			// Both axes are set to one value: if either shows labels, both are turned off, and
			// only when neither does are both turned on. Example: X on and Y off give
			// IsScaleLabelsOn true, so toggleLabels is false and both axes hide their labels.
			bool toggleLabels = !IsScaleLabelsOn();
			Model.Transactions.ExecuteTransaction(
					() =>
					{
						Model.XAxis.Scale.ShowLabels = toggleLabels;
						Model.YAxis.Scale.ShowLabels = toggleLabels;
					});
		}

		private void ToggleMeasureAxisSelectors()
		{
			// Unlike the zoom toggles, the current state is read inside the transaction lambda,
			// just before it is inverted.
			Model.Transactions.ExecuteTransaction(() => Model.MeasureAxis.ShowAxisSelector = !IsMeasureAxisSelectorsOn());
		}

		private void ToggleXaxisSelectors()
		{
			Model.Transactions.ExecuteTransaction(() => Model.XAxis.ShowAxisSelector = !IsXaxisSelectorsOn());
		}

		private void ToggleYaxisSelectors()
		{
			Model.Transactions.ExecuteTransaction(() => Model.YAxis.ShowAxisSelector = !IsYaxisSelectorsOn());
		}

		private void VerticalZoomSliderMenuItem_Click(object sender, EventArgs e)
		{
			// Same read-then-invert order as the horizontal toggle, applied to the row axis.
			bool auto = IsVerticalZoomSliderOn();
			Model.Transactions.ExecuteTransaction(() => Model.YAxis.ManualZoom = !auto);
		}

		private void XAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleXaxisSelectors();
		}

		private void YAxisSelectorsMenuItemClick(object sender, EventArgs e)
		{
			ToggleYaxisSelectors();
		}
	}
}
