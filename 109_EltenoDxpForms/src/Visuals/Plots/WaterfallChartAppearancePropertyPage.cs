/*
 * Keeps a waterfall chart's appearance settings and the controls on this page in step in both
 * directions. The constructor subscribes UpdateControls to a composite trigger over chart
 * properties and over axis mode and expression changes, and OnUpdateControls copies the plot's
 * state into the controls. The event handlers write control changes back to the plot and return
 * early while IsUpdating is set, so control changes made during a refresh are not pushed back.
 * SetWaterfallOver combines three radio buttons and four trellis checkboxes into one WaterfallOver
 * flags value. A collapsible trellis section shows or hides its checkboxes and moves every control
 * below it by a fixed offset.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A control that shows all appearance settings for the WaterfallChart control.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	partial class WaterfallChartAppearancePropertyPage : PropertyPage
	{
		/// <summary>
		/// Pixel offset for each control below the trellis section: added on expand and subtracted
		/// on collapse. Expand and collapse must alternate, or the controls drift by 47 pixels each
		/// time.
		/// </summary>
		private const int HeightChangeOnExpand = 47;

		#region Private instance fields

		private readonly IDisposable transparencyHandler;
		private WaterfallChart plot;
		/// <summary>
		/// Replaced each time the width slider gains focus, so all scroll steps during one
		/// interaction share one sticky transaction.
		/// </summary>
		private Guid stickyGuid;
		/// <summary>
		/// Starts false, while the designer layout places the trellis checkboxes visible and the
		/// controls below them in their expanded positions.
		/// </summary>
		private bool trellisSettingsExpanded;

		#endregion

		/// <summary>
		/// Hides the default constructor.
		/// </summary>
		private WaterfallChartAppearancePropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes the property page.
		/// </summary>
		public WaterfallChartAppearancePropertyPage(WaterfallChart plot, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);
			this.plot = plot;
			stickyGuid = Guid.Empty;
			trellisSettingsExpanded = false;
			// The fields are set before the controls are built, because the handlers wired here
			// read plot.
			InitializeComponent();

			Trigger visualizationTrigger =
				Trigger.CreatePropertyTrigger(this.plot,
				                              WaterfallChart.PropertyNames.Orientation,
				                              WaterfallChart.PropertyNames.BarWidth,
				                              WaterfallChart.PropertyNames.SortBlocksByValue,
				                              WaterfallChart.PropertyNames.ReverseBlockOrder,
				                              WaterfallChart.PropertyNames.ShowConnectingLines,
				                              WaterfallChart.PropertyNames.ConnectingLinesColor,
				                              WaterfallChart.PropertyNames.WaterfallOver,
				                              Visualization.PropertyNames.UseSeparateColorForMarkedItems);

			// Subtree triggers fire for any Axis under the plot. An axis expression change can
			// flip ColorAxis.PlotExpression.IsContinuous, which controls several Enabled states in
			// OnUpdateControls.
			Trigger axisTrigger =
				Trigger.CreateSubTreeTrigger(this.plot,
				                             typeof(Axis),
				                             Axis.PropertyNames.AxisMode);

			Trigger axisExpressionTrigger =
				Trigger.CreateSubTreeTrigger(this.plot,
				                             typeof(Axis),
				                             Axis.PropertyNames.Expression);

			EventManager.AddEventHandler(UpdateControls, Trigger.CreateCompositeTrigger(visualizationTrigger, axisTrigger, axisExpressionTrigger));

            // Overrides the designer's ShowResetButton = false.
            connectingLinesColorComboBox.ShowResetButton = true;
		    connectingLinesColorComboBox.Palette = ColorPalette.PaletteColors;
			timeSeriesOptionsControl.Initialize(this.plot);
			// Keeps the transparency slider and the plot in sync on its own. It is disposed in
			// Dispose.
			transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(plot, transparencyTrackBar);
		    // With trellisSettingsExpanded false, this hides the trellis checkboxes and moves the
		    // controls below up by 47 pixels from their designer positions, giving the collapsed
		    // layout.
		    UpdateTrellisSettingSectionExpandState();
			UpdateControls();
		}

		/// <summary>
		/// Dispose pattern.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (transparencyHandler != null)
				{
					transparencyHandler.Dispose();
				}

				if (components != null)
				{
					components.Dispose();
					components = null;
				}

				// Dropping the plot reference after disposal means any later handler call fails
				// instead of changing a detached page's plot.
				plot = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the control to reflect the associated object instance.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			verticalBarsRadioButton.Checked = !plot.IsTransposed;
			horizontalBarsRadioButton.Checked = plot.IsTransposed;
			widthTrackBar.Enabled = plot.SupportsBarWidthWithCurrentSettings;
			widthLabel.Enabled = widthTrackBar.Enabled;
			// The cast truncates, so a BarWidth of 49.6 shows as 49. TrackBar throws if Value
			// falls outside 0–100, the range set in the designer.
			widthTrackBar.Value = (int)plot.BarWidth;

			sortBlocksCheckBox.Checked = plot.SortBlocksByValue;
			reverseBlockOrderCheckBox.Checked = plot.ReverseBlockOrder;

			showConnectingLinesCheckBox.Checked = plot.ShowConnectingLines;
			connectingLinesColorComboBox.ColorInfo = plot.ConnectingLinesColor;
			connectingLinesColorComboBox.Enabled = plot.ShowConnectingLines;

			// The master trellis box is checked when any of the four trellis flags is set. For
			// example, X|Rows checks the master box and only the rows box.
			waterfallOverTrellisCheckBox.Checked = (plot.WaterfallOver & (WaterfallOver.Rows | WaterfallOver.Columns | WaterfallOver.Pages | WaterfallOver.Panels)) != 0;
			waterfallOverTrellisPanelsCheckBox.Checked = plot.WaterfallOver.HasFlag(WaterfallOver.Panels);
			waterfallOverTrellisPagesCheckBox.Checked = plot.WaterfallOver.HasFlag(WaterfallOver.Pages);
			waterfalloverTrellisColumnsCheckBox.Checked = plot.WaterfallOver.HasFlag(WaterfallOver.Columns);
			waterfallOverTrellisRowsCheckBox.Checked = plot.WaterfallOver.HasFlag(WaterfallOver.Rows);
			useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;

		    // A continuous colour expression disables both per-category options and block sorting.
		    waterfallOverCategoryRadioButton.Enabled = !plot.ColorAxis.PlotExpression.IsContinuous;
		    waterfallOverColorRadioButton.Enabled = !plot.ColorAxis.PlotExpression.IsContinuous;
            sortBlocksCheckBox.Enabled = !plot.ColorAxis.PlotExpression.IsContinuous;
            reverseBlockOrderCheckBox.Enabled = !plot.ColorAxis.PlotExpression.IsContinuous;
            sortingLabel.Enabled = !plot.ColorAxis.PlotExpression.IsContinuous;

		    waterfallOverTrellisCheckBox.Enabled = plot.Trellis.IsTrellising;
		    trellisSettingSectionExpandImageLabel.Enabled = plot.Trellis.IsTrellising;
		    // Trellising was turned off while the section was open, so the section is collapsed to
		    // keep the layout and the flag consistent.
		    if (!plot.Trellis.IsTrellising && trellisSettingsExpanded)
		    {
		        trellisSettingsExpanded = false;
		        UpdateTrellisSettingSectionExpandState();
		    }

            // Both X and Color select the combined option. Otherwise each single radio button
            // follows its own flag, and with neither flag both are cleared.
            if (plot.WaterfallOver.HasFlag(WaterfallOver.X) && plot.WaterfallOver.HasFlag(WaterfallOver.Color))
            {
                waterfallOverCategoryAndColorRadioButton.Checked = true;
            }
            else
            {
                waterfallOverCategoryRadioButton.Checked = plot.WaterfallOver.HasFlag(WaterfallOver.X);
                waterfallOverColorRadioButton.Checked = plot.WaterfallOver.HasFlag(WaterfallOver.Color);
            }
		}

		private static void UpdateLocationY(Control control, int change)
		{
		    control.Location = new System.Drawing.Point(control.Location.X, control.Location.Y + change);
		}

		#region Event handlers

		private void BarsOrientation_CheckedChanged(object sender, EventArgs e)
		{
			// Switching radio buttons raises CheckedChanged twice, once for the button being
			// cleared and once for the one being checked. Only the checked one acts, so the
			// orientation is changed once.
			if (IsUpdating || !((RadioButton)sender).Checked)
			{
				return;
			}

			WaterfallChartOrientation newOrientation = horizontalBarsRadioButton.Checked
				                                           ? WaterfallChartOrientation.Horizontal
				                                           : WaterfallChartOrientation.Vertical;
			plot.ChangeOrientationAndPerformHeuristics(newOrientation);
		}

		private void ReverseBlockOrderCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.ReverseBlockOrder = reverseBlockOrderCheckBox.Checked;
		}

		private void SortBlocksCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.SortBlocksByValue = sortBlocksCheckBox.Checked;
		}

        private void ShowConnectingLinesCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            // Unlike the neighbouring setters, this one is wrapped in an explicit transaction on
            // the plot.
            plot.Transactions.ExecuteTransaction(() => plot.ShowConnectingLines = showConnectingLinesCheckBox.Checked);
        }

        private void ConnectingLinesColorComboBoxColorChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            plot.ConnectingLinesColor = connectingLinesColorComboBox.ColorInfo;
        }

        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
        }

		private void WidthTrackBar_Enter(object sender, EventArgs e)
		{
			stickyGuid = Guid.NewGuid();
		}

		private void WidthTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// The write is skipped when the rounded width already matches the slider. For example,
			// a BarWidth of 50.4 with the slider at 50 starts no transaction.
			if ((int)Math.Round((double)plot.BarWidth) != widthTrackBar.Value)
			{
				// The sticky id from WidthTrackBar_Enter groups repeated scroll writes under one
				// id.
				plot.Transactions.ExecuteStickyTransaction(stickyGuid, () => plot.BarWidth = widthTrackBar.Value);
			}
		}

		private void AxesToIgnoreRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			SetWaterfallOver();
		}

		private void TrellisOverCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			SetWaterfallOver();
		}

		private void SetWaterfallOver()
		{
			// The value is rebuilt from scratch rather than patched, so every current control
			// state counts. For example, the combined radio button plus the rows checkbox gives
			// Color|X|Rows.
			WaterfallOver waterfallOver = WaterfallOver.None;

            if (waterfallOverColorRadioButton.Checked || waterfallOverCategoryAndColorRadioButton.Checked)
            {
                waterfallOver = WaterfallOver.Color;
            }

            if (waterfallOverCategoryRadioButton.Checked || waterfallOverCategoryAndColorRadioButton.Checked)
            {
                waterfallOver |= WaterfallOver.X;
            }

			if (waterfallOverTrellisPanelsCheckBox.Checked)
			{
				waterfallOver |= WaterfallOver.Panels;
			}

			if (waterfallOverTrellisPagesCheckBox.Checked)
			{
				waterfallOver |= WaterfallOver.Pages;
			}

			if (waterfallOverTrellisRowsCheckBox.Checked)
			{
				waterfallOver |= WaterfallOver.Rows;
			}

			if (waterfalloverTrellisColumnsCheckBox.Checked)
			{
				waterfallOver |= WaterfallOver.Columns;
			}

			plot.WaterfallOver = waterfallOver;
		}

	    private void TrellisCheckBox_CheckedChanged(object sender, EventArgs e)
	    {
	        if (IsUpdating)
	        {
	            return;
	        }

	        if (waterfallOverTrellisCheckBox.Checked)
	        {
                // The master box sets or clears all four trellis flags together and leaves X and
                // Color untouched. For example, unchecking it turns X|Panels into X.
                plot.WaterfallOver |= WaterfallOver.Rows | WaterfallOver.Columns | WaterfallOver.Pages | WaterfallOver.Panels;
            }
	        else
	        {
                plot.WaterfallOver &= ~(WaterfallOver.Rows | WaterfallOver.Columns | WaterfallOver.Pages | WaterfallOver.Panels);
	        }
	    }

	    #endregion

        private void TrellisSettingSectionExpandImageLabel_Click(object sender, EventArgs e)
        {
            // Each click flips the flag, and the helper then applies the full 47-pixel move in the
            // matching direction.
            trellisSettingsExpanded = !trellisSettingsExpanded;
            UpdateTrellisSettingSectionExpandState();
        }

	    private void UpdateTrellisSettingSectionExpandState()
	    {
	        int change;
            if (trellisSettingsExpanded)
            {
                // The collapse image is shown while the section is open, so that clicking it again
                // closes the section.
                trellisSettingSectionExpandImageLabel.Image = Properties.Resources.FilterPanelTableCollapse;
                change = HeightChangeOnExpand;
            }
            else
            {
                trellisSettingSectionExpandImageLabel.Image = Properties.Resources.FilterPanelTableExpand;
                change = -HeightChangeOnExpand;
            }
                
            waterfallOverTrellisPagesCheckBox.Visible = trellisSettingsExpanded;
            waterfallOverTrellisPanelsCheckBox.Visible = trellisSettingsExpanded;
            waterfalloverTrellisColumnsCheckBox.Visible = trellisSettingsExpanded;
            waterfallOverTrellisRowsCheckBox.Visible = trellisSettingsExpanded;

            // The same offset is applied to each control below the trellis section, so their
            // spacing relative to each other stays unchanged.
            UpdateLocationY(widthLabel, change);
            UpdateLocationY(widthTrackBar, change);
            UpdateLocationY(transparencyLabel, change);
            UpdateLocationY(transparencyTrackBar, change);
            UpdateLocationY(showConnectingLinesCheckBox, change);
            UpdateLocationY(connectingLinesColorLabel, change);
            UpdateLocationY(connectingLinesColorComboBox, change);
            UpdateLocationY(useSeparateColorForMarkedItems, change);
            UpdateLocationY(sortingLabel, change);
            UpdateLocationY(sortBlocksCheckBox, change);
            UpdateLocationY(reverseBlockOrderCheckBox, change);
            UpdateLocationY(timeSeriesOptionsControl, change);
	    }
	}
}
