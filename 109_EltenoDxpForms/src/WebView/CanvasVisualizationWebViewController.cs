/*
 * Builds the right-click menu for a scale picked in a canvas plot web view, and falls back to the
 * base controller's menu for any other point. ContextMenuFromPoint asks the view to pick at the
 * cursor. ContextMenuFromPickInfo turns a scale pick into a PickedScale. CreateScaleContextMenu
 * then assembles items whose click handlers write straight to the Scale or ScaleAxis captured when
 * the menu was built. Which items appear depends on whether advanced visualization properties are
 * available, whether editing is allowed, and what the axis supports. The built menu is cached in a
 * field, so the previous menu is disposed on each new build and again in Dispose.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Implements the basic functions and context menu for PlotWebView
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class CanvasVisualizationWebViewController<TWebView, TModel> : TrellisVisualizationWebViewController<TWebView, TModel>
		where TWebView : CanvasWebView<TModel>
		where TModel : TrellisVisualization
	{
		/// <summary>
		/// The most recent menu returned by CreateScaleContextMenu, kept so it can be disposed when
		/// the next one is built or when the controller is disposed.
		/// </summary>
		private ContextMenuStrip scaleContextMenuStrip;

		protected CanvasVisualizationWebViewController(TWebView webView) : base(webView)
		{
		}
		
		/// <summary>
		/// Gets a value indicating whether to include the formatting menu on the scale context menu.
		/// </summary>
		protected virtual bool IncludeFormattingOnScaleMenu => true;

		/// <summary>
		/// Creates the context menu based on the scale pickinfo
		/// </summary>
		protected virtual ContextMenuStrip ContextMenuFromPickInfo(Plot2dPickInfo pickInfo)
		{
			// Only scale picks produce a menu here. The PickedScale carries the scale, the
			// category keys that bulk settings such as reverse and log scale are applied to, and
			// the scale area's own key, which indexes per-area settings such as gridlines, labels
			// and orientation.
			if (pickInfo.IsScale)
				return CreateScaleContextMenu(new PickedScale(pickInfo.PickedScale, pickInfo.CategoryKeys, pickInfo.ScaleAreaBase.CategoryKey));
			// Returning null lets ContextMenuFromPoint fall back to the base controller's menu.
			return null;
		}

		protected override ContextMenuStrip ContextMenuFromPoint(Point point)
		{
			var pickInfo = this.View.Pick(point);
			// A missed pick, or a derived ContextMenuFromPickInfo that returns null, both end in
			// the base menu.
			if (pickInfo != null)
			{
				var contextMenuStrip = this.ContextMenuFromPickInfo(pickInfo);
				if (contextMenuStrip != null)
					return contextMenuStrip;
			}
			return base.ContextMenuFromPoint(point);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The cached menu is released only on explicit disposal, after the base controller has
			// done its own cleanup.
			if (disposing)
			{
				this.scaleContextMenuStrip.DisposeIfNotNull();
				// Clearing the field means a later build has no stale menu to dispose again.
				this.scaleContextMenuStrip = null;
			}
		}

		private ContextMenuStrip CreateScaleContextMenu(PickedScale pickedScale)
		{
			// The menu is created even when the picked scale is null; in that case it is cached
			// and returned with no items.
			var contextMenu = new ContextMenuStrip();
			var scale = pickedScale.Scale;
			var categoryKeys = pickedScale.CategoryKeys;
			var scaleAreaCategoryKey = pickedScale.ScaleAreaCategoryKey;
			if (scale != null)
			{
				// This flag gates the categories and evaluation-mode submenus, reverse, log scale,
				// include origin, formatting, the scaling modes and properties.
				var advancedProps = IsAdvancedVisualizationPropertiesAvailable();
				// When the scale has no ScaleAxis ancestor, only the zoom-free items are shown:
				// gridlines, labels and the two label orientations.
				var scaleAxis = scale.Context.GetAncestor<ScaleAxis>();
				if (scaleAxis != null)
				{
					ToolStripMenuItem optionsMenuItem = null;
					ToolStripMenuItem modeMenuItem = null;
					//Only enable the categories menu item if valid data is on this axis
					if (scaleAxis.Categorical != null && advancedProps)
					{
						// The categories submenu is built whenever the axis has a categorical
						// part, but it is disabled unless the axis is currently in categorical
						// mode.
						optionsMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuCategories)
						                  	{
						                  		Enabled = scaleAxis.AxisMode == AxisMode.Categorical
						                  	};

						var categoryMenu = new ToolStripMenuItem(Resources.ScaleContextMenuCategories_ShowFilteredValues)
						                   	{
						                   		Checked = scaleAxis.CategoryMode == CategoryMode.ShowFiltered
						                   	};
						categoryMenu.Click += delegate { scaleAxis.CategoryMode = CategoryMode.ShowFiltered; };
						optionsMenuItem.DropDownItems.Add(categoryMenu);

						// The filtered-range choice is listed only when the axis supports that
						// category mode; the other two choices are always present.
						if (scaleAxis.SupportsCategoryMode(CategoryMode.ShowFilteredRange))
						{
							categoryMenu = new ToolStripMenuItem(Resources.ScaleContextMenuCategories_ShowFilteredRange)
							               	{
							               		Checked = scaleAxis.CategoryMode == CategoryMode.ShowFilteredRange
							               	};
							categoryMenu.Click += delegate { scaleAxis.CategoryMode = CategoryMode.ShowFilteredRange; };
							optionsMenuItem.DropDownItems.Add(categoryMenu);
						}

						categoryMenu = new ToolStripMenuItem(Resources.ScaleContextMenuCategories_ShowAllValues)
						               	{
						               		Checked = scaleAxis.CategoryMode == CategoryMode.ShowAll
						               	};
						categoryMenu.Click += delegate { scaleAxis.CategoryMode = CategoryMode.ShowAll; };
						optionsMenuItem.DropDownItems.Add(categoryMenu);

						// The evaluation-mode submenu is created in the same block as the
						// categories submenu, so both are null or both are non-null. The branch at
						// the else-if below relies on this.
						modeMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuEvaluationMode);
						var evaluateMenu = new ToolStripMenuItem(Resources.ScaleContextMenuEvaluationMode_AllData)
						                   	{
						                   		Checked =
						                   			scaleAxis.EvaluationMode == AxisEvaluationMode.AllData
						                   	};
						evaluateMenu.Click += delegate { scaleAxis.EvaluationMode = AxisEvaluationMode.AllData; };
						var filteredEvaluateMenu = new ToolStripMenuItem(Resources.ScaleContextMenuEvaluationMode_FilteredData)
						                           	{
						                           		Checked =
						                           			scaleAxis.EvaluationMode == AxisEvaluationMode.FilteredData
						                           	};
						filteredEvaluateMenu.Click += delegate { scaleAxis.EvaluationMode = AxisEvaluationMode.FilteredData; };
						modeMenuItem.DropDownItems.Add(evaluateMenu);
						modeMenuItem.DropDownItems.Add(filteredEvaluateMenu);
					}

					if (CanEditVisualizations)
					{
						// Switching between continuous and categorical mode is offered only with
						// edit rights and when the axis has both parts. Otherwise only the
						// categories and evaluation submenus are added.
						if (scaleAxis.Continuous != null && scaleAxis.Categorical != null)
						{
							var isSupported = Axis.SupportsContinuousModeWithCurrentSettings(scaleAxis);

							// Post-aggregate axis expressions, like individual scaling, make
							// categorical mode unavailable.
							var containsMeta = scaleAxis.PlotExpression.IsValid && scaleAxis.PlotExpression.AxisExpressions.Any(ae => ae.HasPostAggregateExpression);

							var isCategoricalSupported = scaleAxis.Categorical != null && !scaleAxis.IndividualScaling && !containsMeta;

							var item = new ToolStripMenuItem(Resources.ScaleContextMenuContinuous)
							           	{
							           		Image = Resources.ScaleContinuous,
							           		Enabled = isSupported,
							           		Checked = scaleAxis.AxisMode == AxisMode.Continuous
							           	};
							item.Click += (a, b) =>
							              	{
							              		scaleAxis.AxisMode = AxisMode.Continuous;
							              	};
							contextMenu.Items.Add(item);

							item = new ToolStripMenuItem(Resources.ScaleContextMenuCategorical)
							       	{
							       		Image = Resources.ScaleCategorical,
							       		Enabled = isCategoricalSupported,
							       		Checked = scaleAxis.AxisMode == AxisMode.Categorical
							       	};
							item.Click += (a, b) =>
							              	{
							              		scaleAxis.AxisMode = AxisMode.Categorical;
							              	};
							contextMenu.Items.Add(item);

							if (optionsMenuItem != null)
								contextMenu.Items.Add(optionsMenuItem);
							if (modeMenuItem != null)
								contextMenu.Items.Add(modeMenuItem);
							// Adding the text "-" to a ToolStripItemCollection creates a
							// separator.
							contextMenu.Items.Add(@"-");
						}
							//Only include Categories and evaluation modes
						else if (optionsMenuItem != null)
						{
							contextMenu.Items.Add(optionsMenuItem);
							contextMenu.Items.Add(modeMenuItem);
							contextMenu.Items.Add(@"-");
						}
					}

					// This handler reads ManualZoom when clicked, so it always flips the current
					// value.
					var zoomSliderItem = new ToolStripMenuItem(Resources.ScaleContextMenu_ShowZoomSlider);
					zoomSliderItem.Checked = scaleAxis.ManualZoom;
					zoomSliderItem.Click += (sender, args) => { scaleAxis.ManualZoom = !scaleAxis.ManualZoom; };
					contextMenu.Items.Add(zoomSliderItem);
				}

				// Gridline and label visibility are read per scale area when the menu is built.
				// Each handler writes the negation of that captured value, toggling relative to
				// the state when the menu opened.
				var showGridLines = scale.IndexedShowGridlines[scaleAreaCategoryKey];
				var toggleItem = new ToolStripMenuItem(Resources.ScaleContextMenuShowGridlines);
				toggleItem.Checked = showGridLines;
				toggleItem.Click += (sender, args) => { scale.IndexedShowGridlines[scaleAreaCategoryKey] = !showGridLines; };
				contextMenu.Items.Add(toggleItem);

				var showLabels = scale.IndexedShowLabels[scaleAreaCategoryKey];
				toggleItem = new ToolStripMenuItem(Resources.ScaleContextMenuShowLabels);
				toggleItem.Checked = showLabels;
				toggleItem.Click += (sender, args) => { scale.IndexedShowLabels[scaleAreaCategoryKey] = !showLabels; };
				contextMenu.Items.Add(toggleItem);

				
				if (advancedProps && scaleAxis != null)
				{
					toggleItem = new ToolStripMenuItem(Resources.ScaleContextMenuReverse);
					// The item is checked if any category key is reversed. Clicking sets every key
					// to the opposite of that state in one transaction. For example, if key A is
					// reversed and key B is not, the item shows checked, and clicking makes both
					// keys not reversed.
					bool isChecked = toggleItem.Checked = categoryKeys.Any(scaleAxis.GetReversed);
					toggleItem.Click += delegate
					               	{
					               		scaleAxis.Transactions.ExecuteTransaction(
					               			delegate { categoryKeys.ForEach(key => scaleAxis.SetReversed(key, !isChecked)); });
					               	};
					contextMenu.Items.Add(toggleItem);
				}

				if(advancedProps && scaleAxis != null && scaleAxis.Continuous != null && scaleAxis.Configuration.SupportsTransformations)
				{
					toggleItem = new ToolStripMenuItem(Resources.ScaleContextMenuLogScale);
					toggleItem.Enabled = scaleAxis.SupportsLogScaleWithCurrentSettings;
					// If any key is already Log10, clicking sets all keys to None; otherwise all
					// keys become Log10. The item is disabled when the current axis settings rule
					// out a log scale.
					bool wasChecked = toggleItem.Checked = categoryKeys.Any(key => scaleAxis.GetTransformType(key) == AxisTransformType.Log10);
					toggleItem.Click += delegate {
						scaleAxis.Transactions.ExecuteTransaction(
					               			delegate { categoryKeys.ForEach(key => scaleAxis.SetTransformType(key, wasChecked ? AxisTransformType.None : AxisTransformType.Log10)); });
					               	};
					contextMenu.Items.Add(toggleItem);
				}

                // Include origin applies only to numeric continuous axes. It is disabled while the
                // zoom slider is on, since it affects automatic zoom.
                if (advancedProps && scaleAxis != null && scaleAxis.Continuous is { } && scaleAxis.DataType.IsNumeric)
				{
					toggleItem = new ToolStripMenuItem(Resources.ScaleContextMenuIncludeOrigin);
					bool isChecked = toggleItem.Checked = categoryKeys.Any(scaleAxis.GetIncludeZeroInAutoZoom);
					toggleItem.Enabled = !scaleAxis.ManualZoom;
					toggleItem.Click += delegate
					               	{
					               		scaleAxis.Transactions.ExecuteTransaction(
					               			delegate { categoryKeys.ForEach(key => scaleAxis.SetIncludeZeroInAutoZoom(key, !isChecked)); });
					               	};
					contextMenu.Items.Add(toggleItem);
				}

				contextMenu.Items.Add(@"-");

				// Individual scaling in trellis mode forces horizontal labels. Both orientation
				// items are then disabled, and horizontal is shown checked whatever the stored
				// value is.
				var isIndividualScalingOnHorizontal = scaleAxis != null && scaleAxis.IndividualScaling &&
				                                      scaleAxis.IndividualScalingMode == IndividualScalingMode.Trellis;
				var orientationItem = new ToolStripMenuItem(Resources.ScaleContextMenuHorizontalLabels);
				orientationItem.Image = Resources.ScaleLabelsHorizontal;
                // Orientation is stored per scale area key, like gridlines and labels.
                var labelOrientation = scale.IndexedLabelOrientation[scaleAreaCategoryKey];
				orientationItem.Checked = scaleAxis != null ? (labelOrientation == LabelOrientation.Horizontal || isIndividualScalingOnHorizontal) : (labelOrientation == LabelOrientation.Horizontal);
				orientationItem.Enabled = !isIndividualScalingOnHorizontal;
			    orientationItem.Click += delegate { scale.IndexedLabelOrientation[scaleAreaCategoryKey] = LabelOrientation.Horizontal; };
				contextMenu.Items.Add(orientationItem);

				orientationItem = new ToolStripMenuItem(Resources.ScaleContextMenuVerticalLabels);
				orientationItem.Image = Resources.ScaleLabelsVertical;
				// Vertical is shown checked only when horizontal is not being forced by trellis
				// individual scaling.
				orientationItem.Checked = scaleAxis != null ? (labelOrientation == LabelOrientation.Vertical && !isIndividualScalingOnHorizontal) : (labelOrientation == LabelOrientation.Vertical);
				orientationItem.Enabled = !isIndividualScalingOnHorizontal;
			    orientationItem.Click += delegate { scale.IndexedLabelOrientation[scaleAreaCategoryKey] = LabelOrientation.Vertical; };
				contextMenu.Items.Add(orientationItem);

				
				// The formatting submenu is skipped for colorbar scales and when the pick supplied
				// no category keys. Subclasses can turn it off through
				// IncludeFormattingOnScaleMenu.
				if (advancedProps && scale.Model != ScaleModel.Colorbar && IncludeFormattingOnScaleMenu && categoryKeys.Count > 0)
				{
					contextMenu.Items.Add(@"-");
					var formattingMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuFormatting);
					contextMenu.Items.Add(formattingMenuItem);
					FormattingFormsAdapter.CreateFormattingSubMenu(formattingMenuItem.DropDownItems, scale, categoryKeys, ShowProperties);
				}

				if(advancedProps && scaleAxis != null && scaleAxis.Configuration.SupportsMultipleScalings)
				{
					// The adapter's state is read once here to set the Checked state of the
					// scaling items. Their handlers act on the same adapter instance.
					var adapter = MultipleScalingAxisAdapter.FromAxis(scaleAxis);
					contextMenu.Items.Add(@"-");
					var multiScalingMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuSingleScale);
					multiScalingMenuItem.Image = Resources.SingleScale;
					multiScalingMenuItem.Checked = adapter.IsSingleScale;
					// Switching to a single scale and logging the user action run in one
					// transaction.
					multiScalingMenuItem.Click += delegate
					               				{
					               					scaleAxis.Transactions.ExecuteTransaction(delegate
					               					                                          	{
					               					                                          		adapter.SetSingleScale();
					               					                                          		scaleAxis.LogChangeScaleModeUserAction(true);
					               					                                          	});
					               				};
					contextMenu.Items.Add(multiScalingMenuItem);
					// Dual scales is listed only if the axis supports that mode.
					if (scaleAxis.SupportScaleMode(IndividualScalingMode.Dual))
					{
						multiScalingMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuDualScales);
						multiScalingMenuItem.Image = Resources.DualScales;
						var colorAxis = scaleAxis.GetService<ColorAxis>();
						// Dual scales is enabled only when a ColorAxis service is found and its
						// expression is either invalid or not continuous.
						multiScalingMenuItem.Enabled = colorAxis != null && (!colorAxis.PlotExpression.IsValid || !colorAxis.PlotExpression.IsContinuous);
						multiScalingMenuItem.Checked = adapter.IsDualScales;
						multiScalingMenuItem.Click += delegate
						                              	{
						                              		PlotHeuristics.EnableDualScales(scaleAxis);
						                              		scaleAxis.LogChangeScaleModeUserAction(true);
						                              	};
						contextMenu.Items.Add(multiScalingMenuItem);
					}
					multiScalingMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuMultipleScales);
					multiScalingMenuItem.Image = Resources.MultipleScales;
					multiScalingMenuItem.Checked = adapter.IndividualScaling;
					// Setting individual scaling, adjusting the model's individual scaling mode
					// and logging run together in one transaction.
					multiScalingMenuItem.Click += delegate
					               				{
					               					scaleAxis.Transactions.ExecuteTransaction(delegate
					               					                                          	{
					               					                                          		adapter.SetIndividualScaling();
					               					                                          		PlotHeuristics.ChangeIndividualScalingMode(Model, scaleAxis);
					               					                                          		scaleAxis.LogChangeScaleModeUserAction(true);
					               					                                          	});
					               				};
					contextMenu.Items.Add(multiScalingMenuItem);
				}

				if (advancedProps)
				{
					contextMenu.Items.Add(@"-");
					var propertiesMenuItem = new ToolStripMenuItem(Resources.ScaleContextMenuProperties);
					// Properties opens the property view for the picked scale itself.
					propertiesMenuItem.Click += (a, b) => this.ShowProperties(new PropertyContext(scale));
					contextMenu.Items.Add(propertiesMenuItem);
				}


			}
			// Disposing the previous menu before caching the new one leaves only one scale menu
			// held by this controller. The menu returned now is the one disposed on the next
			// build.
			this.scaleContextMenuStrip.DisposeIfNotNull();
			this.scaleContextMenuStrip = contextMenu;
			return this.scaleContextMenuStrip;
		}


		[DoNotUseOutsideAssembly]
		private class PickedScale
		{
			/// <summary>
			/// Immutable holder for the pick data, set once in the constructor and exposed
			/// read-only.
			/// </summary>
			private readonly Scale scale;
			private readonly List<CategoryKey> categoryKeys;
			private readonly CategoryKey scaleAreaCategoryKey;

			public PickedScale(Scale scale, List<CategoryKey> categoryKeys, CategoryKey scaleAreaCategoryKey)
			{
				this.scale = scale;
				this.categoryKeys = categoryKeys;
				this.scaleAreaCategoryKey = scaleAreaCategoryKey;
			}

			public Scale Scale => scale;

			public List<CategoryKey> CategoryKeys => categoryKeys;

			public CategoryKey ScaleAreaCategoryKey => scaleAreaCategoryKey;
		}
	}

}
