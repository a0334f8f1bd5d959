/*
 * Builds the WinForms menus and property dialog for a map chart's web view, reading current state
 * from Model when the items are built and writing changes back to Model from click handlers. Label
 * editing and label reset branch on the background type: with a map background the layer returned
 * by FindFeatureLayer holds the moved labels, and otherwise the scatter layer does. Property pages
 * are registered as delegates that build each page from the controller's Model rather than from
 * the delegate's own model argument. Several pages also receive a trigger on BackgroundType and a
 * predicate over it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	using Range = global::Elteno.Dxp.Data.Range;

	/// <summary>
	/// Controller for the web view of a <see cref="MapChart"/>. 
	/// Provides its context menu items, visualization feature menu items and property dialog pages.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class OldMapChartWebViewController : TrellisVisualizationWebViewController<OldMapChartWebView, MapChart>
	{
		/// <summary>
		/// Help id passed to every property page except the styling page. GetHelpTopicId returns
		/// the same value as a separate literal, so the two must be changed together.
		/// </summary>
		private const string HelpTopicId = "108000";

		/// <summary>
		/// Constructor for the OldMapChartWebViewController class that controls the web view 
		/// of a <see cref="MapChart"/>
		/// </summary>
		/// <param name="webView">The <see cref="OldMapChartWebView"/> that displays the map chart</param>
		public OldMapChartWebViewController(OldMapChartWebView webView) : base(webView) { }

		/// <inheritdoc />
		protected override System.Windows.Forms.ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			// CheckOnClick flips the item's check mark while the click handler flips
			// Model.EditLabelPositionsMode. Both start from the model value, so they stay in step.
			ToolStripMenuItem editLabelPositionsModeItem = new ToolStripMenuItem(Resources.MapChartContextMenuEditLabelPositions);
			editLabelPositionsModeItem.Click += EditLabelPositionsModeToolStripMenuItemClick;
			editLabelPositionsModeItem.Checked = Model.EditLabelPositionsMode;
			editLabelPositionsModeItem.CheckOnClick = true;

			ToolStripMenuItem resetLabels = new ToolStripMenuItem(Resources.PlotContextMenuResetLabels);
			resetLabels.Click += ResetLabelsToolStripMenuItemClick;

			// With a map background but no feature layer found, neither Enabled property is set,
			// so both items keep the ToolStripItem default of enabled.
			if (Model.BackgroundType == BackgroundType.Map)
			{
				FeatureLayer firstFeatureLayer = Model.FindFeatureLayer();
				if (firstFeatureLayer != null)
				{
					// Editing positions needs a valid label column and labels that are not hidden.
					// Reset also needs at least one moved label, so labels shown with 0 moved
					// gives edit enabled and reset disabled.
					if (firstFeatureLayer.LabelColumn.IsValid && firstFeatureLayer.LabelVisibility != LabelVisibility.None)
					{
						editLabelPositionsModeItem.Enabled = true;
						resetLabels.Enabled = firstFeatureLayer.MovedMapLabelsDictionary.Count != 0;
					}
					else
					{
						editLabelPositionsModeItem.Enabled = false;
						resetLabels.Enabled = false;
					}
				}
			}
			else
			{
				// Outside map mode, label position editing is always disabled, while reset follows
				// the scatter layer's own moved-label list.
				editLabelPositionsModeItem.Enabled = false;
				resetLabels.Enabled = Model.ScatterLayer.MovedLabels.Count > 0;
			}

			return new ToolStripItem[] { editLabelPositionsModeItem, resetLabels };
		}

		/// <inheritdoc />
		protected override System.Windows.Forms.ToolStripItem[] CreateZoomContextMenuItems()
		{
			// The item is enabled only when IsResetNavigationEnabled finds a zoom that differs
			// from the full extent.
			ToolStripMenuItem menuItem = new ToolStripMenuItem(Resources.PlotContextMenuResetNavigation);
			menuItem.Click += OnResetNavigationMenuItemClick;
			menuItem.Enabled = IsResetNavigationEnabled();
			return new ToolStripItem[] { menuItem };
		}

		/// <inheritdoc />
		protected override string GetHelpTopicId()
		{
			return "108000";
		}

		/// <inheritdoc />
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			// The pages are added in this order, which is the order passed to the dialog.
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, delegate(object model) { return new GeneralPropertyPage(Model, HelpTopicId); });
			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, delegate(object model) { return new MapDataPropertyPage(Model, HelpTopicId); });
			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, delegate(object model) { return new MapPlotAppearancePropertyPage(Model, HelpTopicId); });

			propertyDialog.AddPage(
				Resources.FontsDialogTitle,
				delegate(object model)
				{
					return new FontPropertyPage(
						delegate
						{
							// The list is rebuilt on every call, and the BackgroundType trigger is
							// passed alongside it. The labels entry depends on the background:
							// coordinate system or image uses the scatter layer's font, and map
							// uses the feature layer's font when one exists. Any other background
							// adds no labels entry. The header, legend, description and
							// empty-message fonts are always added.
							List<FontSettings> fontSettingsList = new List<FontSettings>();

							if (Model.BackgroundType == BackgroundType.CoordinateSystem ||
								Model.BackgroundType == BackgroundType.Image)
							{
								fontSettingsList.Add(new FontSettings(Resources.VisualizationLabelsFontSettingsName, Model.ScatterLayer, ScatterLayer.PropertyNames.LabelFont));
							}
							else if (Model.BackgroundType == BackgroundType.Map)
							{
								FeatureLayer currentFeatureLayer = Model.FindFeatureLayer();
								if (currentFeatureLayer != null)
								{
									fontSettingsList.Add(new FontSettings(Resources.VisualizationLabelsFontSettingsName, currentFeatureLayer, FeatureLayer.PropertyNames.LabelFont));									
								}
							}
							fontSettingsList.Add(new FontSettings(Resources.TrellisHeadersFontSettingsName, Model.Trellis, Trellis.PropertyNames.HeaderFont));

							// Use the Legend control's font even though the legend seems to be a single document node
							// that has all the properties.
							fontSettingsList.Add(new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font));
							fontSettingsList.Add(new FontSettings(Resources.DescriptionFontSettingsName, Model, Visualization.PropertyNames.DescriptionFont));
							fontSettingsList.Add(new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont));
							return fontSettingsList;
						},
						Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.BackgroundType),
						HelpTopicId,
						Model);
				});

			// The coloring page is tied to changes of ActiveDetails and edits the background color
			// axis, paired with the shared help id.
			propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, delegate(object model) { return new ColoringPropertyPage(Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.ActiveDetails), new ColoringPropertyPage.AxisChange(delegate { return new Pair<ColorAxis, string>(Model.BackgroundColorAxis, HelpTopicId); })); });

			propertyDialog.AddPage(
				Resources.ScatterPlotMarkerSizePropertyPageTitle,
				delegate(object model) 
				{ 
					// The predicate is true only when the background is not a map and tiled
					// markers are off. The composite trigger watches both of those inputs. For
					// example, an image background with tiled markers on gives false.
					return new ScatterPlotMarkerSizePropertyPage(
						Model.ScatterLayer, 
						HelpTopicId, 
						Trigger.CreateCompositeTrigger(
							Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.BackgroundType),
							Model.ScatterLayer.GetIsTiledMarkersOnTrigger()),
						delegate { return Model.BackgroundType != BackgroundType.Map && Model.ScatterLayer.IsTiledMarkersOn == false; });
				});

			propertyDialog.AddPage(
				Resources.ScatterPlotMarkerShapePropertyPageTitle,
				delegate(object model)
				{
					// Same pattern as the size page, but only the background type matters here.
					return new ScatterPlotMarkerShapePropertyPage(
						Model.ScatterLayer,
						HelpTopicId,
						Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.BackgroundType),
						delegate { return Model.BackgroundType != BackgroundType.Map; });
				});

			propertyDialog.AddPage(Resources.LabelsPropertyDialogTitle, delegate(object model) { return new ScatterPlotLabelsPropertyPage(Model, HelpTopicId); });

			propertyDialog.AddPage(Resources.ToolTipsPropertyDialogTitle, delegate(object model) { return new DetailsPropertyPage(HelpTopicId, Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.BackgroundType), new DetailsPropertyPage.AxisChange(delegate { return Model.GetDetails(); })); });
			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, delegate(object model) { return new LegendPropertyPage(Model.Legend, HelpTopicId); });
			propertyDialog.AddPage(Resources.TrellisPropertyDialogTitle, delegate(object model) { return new TrellisPropertyPage(Model.Trellis, HelpTopicId); });

			propertyDialog.AddPage(
				Resources.ScatterPlotLineConnectionPropertyPageTitle,
				delegate(object model) 
				{ 
					return new ScatterPlotLineConnectionPropertyPage(
						Model.ScatterLayer, 
						HelpTopicId, 
						Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.BackgroundType),
						delegate { return Model.BackgroundType != BackgroundType.Map; }); 
				});

			propertyDialog.AddPage(
				Resources.MarkerByPropertyPageTitle,
				delegate(object model) 
				{ 
					return new AggregationPropertyPage(
						Model, 
						Model.ScatterLayer.MarkerByAxis, 
						HelpTopicId, 
						Trigger.CreatePropertyTrigger(Model, MapChart.PropertyNames.BackgroundType),
						delegate { return Model.BackgroundType != BackgroundType.Map; }); 
				});

			propertyDialog.AddPage(
				Resources.SelectionsPropertyDialogTitle,
				delegate(object model) 
				{
					// The flag is true when the current configuration supports subsets or the
					// subset configuration is not the default. Either condition alone is enough.
					bool containsComplementarySetConfigurations = Model.SupportsSubsetsWithCurrentConfiguration();
					bool containsNonDefaultSetConfiguration = !Model.Data.Subsets.IsDefaultConfiguration;
					bool containsNonDefaultOrComplementarySetConfigurations = containsComplementarySetConfigurations || containsNonDefaultSetConfiguration;
						return new SelectionsPropertyPage(
						Model, 
						HelpTopicId, 
						containsNonDefaultOrComplementarySetConfigurations);
				});

			// The rules page receives whatever TryGetFilterRules writes to its out parameter.
			propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, delegate(object model) { FilterRuleCollection rules; Model.TryGetFilterRules(out rules); return new RulesPropertyPage(rules, HelpTopicId); });

			// The styling page is added only when the feature toggle is on, and it uses its own
			// help id instead of HelpTopicId.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle,
					delegate (object model) { return new StylingPropertyPage(Model.Visual, "9999999"); });
			}
		}

		/// <inheritdoc />
		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			// The base class items come first, and the navigation buttons toggle is appended after
			// them, checked from Model.ShowNavigationControls.
			base.InitVisualizationFeaturesMenuCore(e);
			ToolStripMenuItem menuItem = new ToolStripMenuItem(Resources.PlotOptionsMenuNavigationButtons);
			menuItem.Click += NavigationButtonsMenuItemClick;
			menuItem.Checked = Model.ShowNavigationControls;
			e.AddMenuItem(menuItem);
		}

		/// <summary>
		/// Triggered when the "Edit Label" menu item is clicked. Triggers the label editing mode. 
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event argument</param>
		private void EditLabelPositionsModeToolStripMenuItemClick(object sender, EventArgs e)
		{
			// The flag is inverted on each click, matching the CheckOnClick toggle of the menu
			// item built in CreatePlotSpecificMenuItems.
			Model.EditLabelPositionsMode = !Model.EditLabelPositionsMode;
		}

		/// <summary>
		/// Returns true if reset navigation menu item should be enabled.
		/// </summary>
		/// <returns>True if reset navigation menu item should be enabled</returns>
		private bool IsResetNavigationEnabled()
		{
			// The two axes are compared independently. If X zoom equals X extent but Y is zoomed
			// in, the method returns true as long as MapChartIsActive is true.
			Range xZoom = Model.XZoom;
			Range xExtent = Model.XExtent;
			Range yZoom = Model.YZoom;
			Range yExtent = Model.YExtent;

			return Model.MapChartIsActive &&
					(xZoom != xExtent || yZoom != yExtent);
		}

		/// <summary>
		/// Show/hide navigation buttons
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void NavigationButtonsMenuItemClick(object sender, EventArgs e)
		{
			// The toggle runs inside a model transaction so the change is applied as one document
			// operation.
			Model.Transactions.ExecuteTransaction(delegate
			{
				Model.ShowNavigationControls = !Model.ShowNavigationControls;
			});
		}

		/// <summary>
		/// This event is fired when the Reset Navigation menu item is clicked.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnResetNavigationMenuItemClick(object sender, EventArgs e)
		{
			Model.Transactions.ExecuteTransaction(delegate
			{
				// MapZoomUtilities.ResetZoom runs inside a transaction, like the navigation
				// toggle.
				MapZoomUtilities.ResetZoom(Model);
			});
		}

		/// <summary>
		/// Resets labels to their default placement.
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event argument</param>
		private void ResetLabelsToolStripMenuItemClick(object sender, EventArgs e)
		{
			// The branch mirrors the one that enabled the item. With a map background, the first
			// feature layer's moved-label dictionary is reset, and nothing happens if no layer is
			// found. Any other background clears the scatter layer's moved labels.
			if (Model.BackgroundType == BackgroundType.Map)
			{
				FeatureLayer firstFeatureLayer = Model.FindFeatureLayer();
				if (firstFeatureLayer != null)
				{
					firstFeatureLayer.MovedMapLabelsDictionary.Reset();
				}
			}
			else
			{
				Model.ScatterLayer.MovedLabels.Clear();
			}
		}
	}
}
