/*
 * Keeps the page's controls and a bar chart in step both ways. The constructor registers
 * UpdateControls with the event manager for the chart's listed properties and for AxisMode on any
 * Axis below the chart, and OnUpdateControls copies the chart's state into the controls. The
 * control event handlers write user edits back to the chart, and each returns early while
 * IsUpdating is true, so values pushed in during a refresh are not sent back as edits.
 * Transparency is handed to a synchronizer the page owns and disposes, and time-series options go
 * to a child control set up with the same chart.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Property page for bar chart appearance
	/// </summary>
	[DesignTimeVisible(false)]
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal partial class BarChartAppearancePropertyPage : PropertyPage
	{
		private BarChart plot;
		/// <summary>
		/// Key passed to ExecuteStickyTransaction for width changes. It is renewed each time the
		/// width track bar gets focus, so all scroll steps during one focus share a key.
		/// </summary>
		private Guid stickyGuidBarWidth;
		private readonly IDisposable transparencyHandler;
		
		/// <summary>
		/// Builds the controls only: plot stays null and no triggers are registered.
		/// </summary>
		private BarChartAppearancePropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="BarChartAppearancePropertyPage"/> class.
		/// </summary>
		/// <param name="plot">The plot the property page should be created for</param>
		/// <param name="topicId">The id of the page that should be shown from the context sensitive help button 
		/// in the dialog that contains this property page.</param>
		public BarChartAppearancePropertyPage(BarChart plot, string topicId)
			:base(topicId)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);
			this.plot = plot;
			// Stays Empty until widthTrackBar_Enter assigns a fresh key.
			this.stickyGuidBarWidth = Guid.Empty;

			InitializeComponent();

			// AxisMode is watched because sortBarsCheckBox's enabled state depends on the X axis
			// mode.
			this.EventManager.AddEventHandler(this.UpdateControls, Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this.plot, BarChart.PropertyNames.Orientation, BarChart.PropertyNames.BarWidth, BarChart.PropertyNames.HundredPercentBars, BarChart.PropertyNames.ShowShadowBars, BarChart.PropertyNames.SortedBars, BarChart.PropertyNames.SortSegmentsBySize, BarChart.PropertyNames.ReverseSegmentOrder, Visualization.PropertyNames.UseSeparateColorForMarkedItems),
				Trigger.CreateSubTreeTrigger(this.plot, typeof(Axis), Axis.PropertyNames.AxisMode)));

			this.timeSeriesOptionsControl.Initialize(this.plot);
			this.transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(plot, this.transparencyTrackBar);
			// Fills the controls once from the chart's current state.
			this.UpdateControls();
		}

		/// <summary>
		/// Called when controls should update their values to reflect changes done in another control.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Both orientation buttons are set explicitly, so exactly one ends up checked.
			this.verticalBarsRadioButton.Checked = !this.plot.IsTransposed;
			this.horizontalBarsRadioButton.Checked = this.plot.IsTransposed;
			this.sideBySideRadioButton.Checked = this.plot.StackMode == StackMode.None;
			this.stackedRadioButton.Checked = this.plot.StackMode == StackMode.Stack;
			this.stacked100RadioButton.Checked = this.plot.StackMode == StackMode.Stack100Percent;

			this.widthTrackBar.Enabled = this.plot.SupportsBarWidthWithCurrentSettings;
			this.widthLabel.Enabled = this.widthTrackBar.Enabled;

			// Sorting bars is offered only when the X axis is categorical.
			bool showsIndependentBars = this.plot.XAxis.AxisMode == AxisMode.Categorical;
			this.sortBarsCheckBox.Enabled = showsIndependentBars;
			// The cast truncates, while the Scroll handler rounds: a BarWidth of 49.6 shows as 49
			// here but compares as 50 there.
			this.widthTrackBar.Value = (int)this.plot.BarWidth;
			this.checkBoxShowDeselectedBars.Checked = this.plot.ShowShadowBars;
			this.sortBarsCheckBox.Checked = this.plot.SortedBars;
			// Segment sort and reverse options are enabled only when bars are stacked (Stack or
			// Stack100Percent).
			bool tooltip = this.plot.StackMode != StackMode.None;
			this.sortSegmentsCheckBox.Enabled = tooltip;
			this.sortSegmentsCheckBox.Checked = this.plot.SortSegmentsBySize;
			this.reverseSegmentOrderCheckBox.Enabled = tooltip;
			this.reverseSegmentOrderCheckBox.Checked = this.plot.ReverseSegmentOrder;
			this.useSeparateColorForMarkedItems.Checked = this.plot.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Releases the transparency synchronizer and designer components, then drops the chart
		/// reference.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.transparencyHandler != null)
				{
					this.transparencyHandler.Dispose();
				}
				if (this.components != null)
				{
					this.components.Dispose();
					this.components = null;
				}
				this.plot = null;
			}
			base.Dispose(disposing);
		}
	
		#region Private methods

		private void BarsOrientation_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires on the button being unchecked as well as on the one being
			// checked, so only the checked one acts and the orientation changes once.
			if (IsUpdating || !((RadioButton)sender).Checked)
			{
				return;
			}

			BarChartOrientation orientation = this.horizontalBarsRadioButton.Checked
													? BarChartOrientation.Horizontal
													: BarChartOrientation.Vertical;
			this.plot.ChangeOrientationAndPerformHeuristics(orientation);
		}

		private void widthTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// Skips redundant writes: a BarWidth of 50.4 rounds to 50, so a track bar value of 50
			// starts no transaction.
			if ((int)Math.Round(this.plot.BarWidth) != this.widthTrackBar.Value)
			{
				this.plot.Transactions.ExecuteStickyTransaction(this.stickyGuidBarWidth, delegate
				{
					this.plot.BarWidth = this.widthTrackBar.Value;
				});
			}
		}

		private void widthTrackBar_Enter(object sender, EventArgs e)
		{
			this.stickyGuidBarWidth = Guid.NewGuid();
		}

		private void checkBoxShowDeselectedBars_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			this.plot.ShowShadowBars = this.checkBoxShowDeselectedBars.Checked;
		}

		private void sortBarsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			this.plot.Transactions.ExecuteTransaction(delegate
			{
				// Toggles the chart's current value instead of reading the check box.
				this.plot.SortedBars = !this.plot.SortedBars;
			});
		}

		private void sideBySideRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			SetStackMode(StackMode.None);
		}

		private void stackedRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			SetStackMode(StackMode.Stack);
		}

		private void stacked100RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			SetStackMode(StackMode.Stack100Percent);
		}

		/// <summary>
		/// All three stack-mode radio handlers pass their mode here, and the change runs inside a
		/// transaction.
		/// </summary>
		private void SetStackMode(StackMode stackMode)
		{
			if (IsUpdating)
			{
				return;
			}
			this.plot.Transactions.ExecuteTransaction(delegate
			{
				this.plot.StackMode = stackMode;
			});
		}

		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// Written directly, outside a transaction, like the deselected-bars and segment
			// options.
			this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
		}

		private void SortSegmentsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			this.plot.SortSegmentsBySize = this.sortSegmentsCheckBox.Checked;
		}

		private void ReverseSegmentOrderCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			this.plot.ReverseSegmentOrder = this.reverseSegmentOrderCheckBox.Checked;
		}
		#endregion
	}
}
