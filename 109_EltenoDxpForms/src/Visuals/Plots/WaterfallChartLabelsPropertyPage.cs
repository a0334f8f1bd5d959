/*
 * Keeps the waterfall chart's label settings and a set of WinForms controls in step in both
 * directions. The constructor subscribes UpdateControls to changes in five label properties of the
 * plot and then fills the controls once. OnUpdateControls copies each property into its control
 * and disables the orientation, label-type and maximum-count areas while None is selected. Each
 * change handler writes the control's value back to the plot, but only when IsUpdating is not set
 * and the value actually differs. That way, values the page itself just copied from the plot are
 * not set on the plot again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A Windows Forms property page for the label properties of a waterfall chart.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class WaterfallChartLabelsPropertyPage : PropertyPage
	{
		#region Instance fields and properties

		/// <summary>
		/// The chart whose label properties are shown and edited; the public constructor sets it
		/// once and Dispose clears it.
		/// </summary>
		private WaterfallChart plot;
		#endregion

		#region Constructors and destructor
		/// <summary>
		/// Builds the controls only: no plot is assigned and no trigger is registered.
		/// </summary>
		private WaterfallChartLabelsPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WaterfallChartLabelsPropertyPage"/> class for the specified plot.
		/// </summary>
		/// <param name="plot">The plot to display properties for.</param>
		/// <param name="topicId">The ID of the topic providing help for the user interface area presented
		/// by the property page.</param>
		public WaterfallChartLabelsPropertyPage(WaterfallChart plot, string topicId)
			: base(topicId)
		{
			// Rejects a null plot before anything is stored or subscribed.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;
			this.InitializeComponent();

			// A change to any of these five properties of this plot fires the trigger, which
			// reruns UpdateControls so the page shows edits made elsewhere.
			Trigger labelTrigger =
				Trigger.CreatePropertyTrigger(
					plot,
					WaterfallChart.PropertyNames.LabelVisibility,
					WaterfallChart.PropertyNames.LabelOrientation,
					WaterfallChart.PropertyNames.MaxNumberOfLabels,
					WaterfallChart.PropertyNames.LabelRunningTotals,
					WaterfallChart.PropertyNames.LabelBlocks);
			EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls), labelTrigger);

			// Fills the controls from the plot's current values, since the trigger fires only on
			// later changes.
			this.UpdateControls();
		}

		/// <summary>
		/// Frees, releases, or resets managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
					this.components = null;
				}

				// Drops the page's reference to the chart once managed resources are released.
				this.plot = null;
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Updates the appearance of the <see cref="PropertyPage"/>'s user interface.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Each radio is set from its own comparison, so exactly one is checked whenever the
			// plot holds one of these three values.
			radioButtonNone.Checked = this.plot.LabelVisibility == LabelVisibility.None;
			radioButtonMarked.Checked = this.plot.LabelVisibility == LabelVisibility.Marked;
			radioButtonAll.Checked = this.plot.LabelVisibility == LabelVisibility.All;

			radioButtonHorizontal.Checked = this.plot.LabelOrientation == LabelOrientation.Horizontal;
			radioButtonVertical.Checked = this.plot.LabelOrientation == LabelOrientation.Vertical;

			// NumericUpDown.Value throws if the number lies outside the control's Minimum to
			// Maximum range, and Maximum is 200 here, so MaxNumberOfLabels has to stay within that
			// range.
			this.numericUpDownMaxLabels.Value = this.plot.MaxNumberOfLabels;

			this.checkBoxRunningTotals.Checked = this.plot.LabelRunningTotals;
			this.checkBoxBlocks.Checked = this.plot.LabelBlocks;

			// These three areas follow the None radio just set from the plot: they are disabled
			// while labels are hidden and enabled otherwise.
			this.groupBoxLabelOrientation.Enabled = !this.radioButtonNone.Checked;
			this.groupBoxLabelTypes.Enabled = !this.radioButtonNone.Checked;
			this.panelLabelProperties.Enabled = !this.radioButtonNone.Checked;

		}


		private void CheckBoxBlocksCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			// Writes only on a real difference, so a Checked value that already matches the plot
			// causes no property set.
			if (plot.LabelBlocks != checkBoxBlocks.Checked)
			{
				plot.LabelBlocks = checkBoxBlocks.Checked;
			}
		}

		private void CheckBoxRunningTotalsCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			if (plot.LabelRunningTotals != checkBoxRunningTotals.Checked)
			{
				plot.LabelRunningTotals = checkBoxRunningTotals.Checked;
			}
		}

		private void NumericUpDownMaxLabelsValueChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			// The control's decimal value is cast to int, which drops any fraction (12.0 becomes
			// 12), and the plot is written only when that int differs from the current value.
			if (plot.MaxNumberOfLabels != (int)numericUpDownMaxLabels.Value)
			{
				plot.MaxNumberOfLabels = (int)numericUpDownMaxLabels.Value;
			}

		}


		private void RadioButtonAllCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			if (plot.LabelVisibility != LabelVisibility.All)
			{
				plot.LabelVisibility = LabelVisibility.All;
			}
		}

		private void RadioButtonHorizontalCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			if (plot.LabelOrientation != LabelOrientation.Horizontal)
			{
				plot.LabelOrientation = LabelOrientation.Horizontal;
			}
		}

		private void RadioButtonMarkedCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			if (plot.LabelVisibility != LabelVisibility.Marked)
			{
				plot.LabelVisibility = LabelVisibility.Marked;
			}
		}

		private void RadioButtonNoneCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			if (plot.LabelVisibility != LabelVisibility.None)
			{
				plot.LabelVisibility = LabelVisibility.None;
			}
		}

		private void RadioButtonVerticalCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;
			if (plot.LabelOrientation != LabelOrientation.Vertical)
			{
				plot.LabelOrientation = LabelOrientation.Vertical;
			}
		}

		#endregion
	}
}
