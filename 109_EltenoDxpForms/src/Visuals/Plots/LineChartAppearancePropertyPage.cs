using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A property page for a line chart(time series) document.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class LineChartAppearancePropertyPage : PropertyPage
	{
		private readonly LineChart plot;
		private readonly IDisposable transparencyHandler;
		/// <summary>
		/// Shared by every Scroll step between two Enter events, so one drag counts as a single
		/// sticky transaction.
		/// </summary>
		private Guid stickyGuid;

		private IContainer components = null;
		private Label lineWidthLabel;
		private CheckBox showMarkersCheckBox;
		private CheckBox breakOnEmptyCheckBox;
		private TrackBar markerSizeTrackBar;
		private NumericUpDown lineWidthNumericUpDown;
		private Label markerSizeLabel;
		private TimeSeriesOptionsControl timeSeriesOptionsControl;
		private CheckBox steppedLinesCheckBox;
		private Label transparencyLabel;
		private TrackBar transparencyTrackBar;
		private CheckBox useSeparateColorForMarkedItems;

		private LineChartAppearancePropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LineChartAppearancePropertyPage"/> class.
		/// </summary>
		/// <param name="plot">The line chart (time series) that this property page should be associated with.</param>
		/// <param name="topicId">A topic id that will be used when the Help button is pressed or F1 is pressed when the page is active.</param>
		[SuppressMessage("Reliability", "RE0001:DisposableFieldsShouldBeDisposed", Justification = "Property page is disposed by its container.")]
		public LineChartAppearancePropertyPage(LineChart plot, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;
			this.stickyGuid = Guid.Empty;

			this.InitializeComponent();

			// Transparency isn't listed here; its track bar is kept in sync by
			// transparencyHandler.
			List<Trigger> triggers = new List<Trigger>
				{
					Trigger.CreatePropertyTrigger(this.plot, LineChart.PropertyNames.LineWidth, LineChart.PropertyNames.ShowMarkers, LineChart.PropertyNames.BreakOnEmpty, LineChart.PropertyNames.MarkerSize, Visualization.PropertyNames.UseSeparateColorForMarkedItems, LineChart.PropertyNames.SteppedLines)
				};

			EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls), triggers.ToArray());

			// The time series options control is initialized and kept in sync on its own, not from
			// OnUpdateControls.
			this.timeSeriesOptionsControl.Initialize(this.plot);

			// Owned by this page and disposed in Dispose; created after InitializeComponent
			// because it needs the track bar.
			this.transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(plot, this.transparencyTrackBar);

			// Fills the controls now rather than waiting for the first document event.
			UpdateControls();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:LineChartAppearancePropertyPage"/>:
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; False to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				if (this.transparencyHandler != null)
				{
					this.transparencyHandler.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates controls to match the underlying document.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// NumericUpDown throws if LineWidth is outside the designer range of 1..10.
			this.lineWidthNumericUpDown.Value = this.plot.LineWidth;
			this.showMarkersCheckBox.Checked = this.plot.ShowMarkers;
			this.breakOnEmptyCheckBox.Checked = this.plot.BreakOnEmpty;
			// MarkerSize is truncated to int; the track bar throws for values outside 1..100.
			this.markerSizeTrackBar.Value = (int)this.plot.MarkerSize;
			this.steppedLinesCheckBox.Checked = this.plot.SteppedLines;
			this.useSeparateColorForMarkedItems.Checked = this.plot.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Handles the CheckedChanged event of the showMarkers checkbox.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void showMarkersCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Writes only on a real difference, so a check state that already matches the plot
			// adds no document change.
			if (this.plot.ShowMarkers != this.showMarkersCheckBox.Checked)
			{
				this.plot.ShowMarkers = this.showMarkersCheckBox.Checked;
			}
		}

		/// <summary>
		/// Handles the CheckedChanged event of the breakOnEmpty checkbox.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void breakOnEmptyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.BreakOnEmpty != this.breakOnEmptyCheckBox.Checked)
			{
				this.plot.BreakOnEmpty = this.breakOnEmptyCheckBox.Checked;
			}
		}

		/// <summary>
		/// Handles the Scroll event of the markerSizeTrackBar control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void markerSizeTrackBar_Scroll(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.MarkerSize != this.markerSizeTrackBar.Value)
			{
				// Steps with the same guid are combined into one sticky transaction. Until the
				// first Enter the guid is Guid.Empty.
				this.plot.Transactions.ExecuteStickyTransaction(this.stickyGuid, () =>
				{
					this.plot.MarkerSize = this.markerSizeTrackBar.Value;
				});
			}
		}

		/// <summary>
		/// Handles the Enter event of the markerSizeTrackBar control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void markerSizeTrackBar_Enter(object sender, EventArgs e)
		{
			// A new guid on each focus starts a new sticky transaction, so separate drags stay
			// separate changes.
			this.stickyGuid = Guid.NewGuid();
		}

		/// <summary>
		/// Handles the ValueChanged event of the lineWidthNumericUpDown control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void lineWidthNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			this.plot.LineWidth = (int) this.lineWidthNumericUpDown.Value;
		}

		/// <summary>
		/// Handles the CheckedChanged event of the steppedLinesCheckBox control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void steppedLinesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			this.plot.SteppedLines = this.steppedLinesCheckBox.Checked;
		}

		/// <summary>
		/// Handles the Click event of the use separate colors for marked items control.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event data.</param>
		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
		}

		/// <summary>
		/// Creates and lays out the controls of this page.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LineChartAppearancePropertyPage));
			this.lineWidthLabel = new Label();
			this.showMarkersCheckBox = new CheckBox();
			this.breakOnEmptyCheckBox = new CheckBox();
			this.markerSizeTrackBar = new TrackBar();
			this.lineWidthNumericUpDown = new NumericUpDown();
			this.markerSizeLabel = new Label();
			this.timeSeriesOptionsControl = new TimeSeriesOptionsControl();
			this.steppedLinesCheckBox = new CheckBox();
			this.transparencyLabel = new Label();
			this.transparencyTrackBar = new TrackBar();
			this.useSeparateColorForMarkedItems = new CheckBox();
			((ISupportInitialize)this.markerSizeTrackBar).BeginInit();
			((ISupportInitialize)this.lineWidthNumericUpDown).BeginInit();
			((ISupportInitialize)this.transparencyTrackBar).BeginInit();
			this.SuspendLayout();
			// 
			// lineWidthLabel
			// 
			resources.ApplyResources(this.lineWidthLabel, "lineWidthLabel");
			this.lineWidthLabel.Name = "lineWidthLabel";
			// 
			// showMarkersCheckBox
			// 
			resources.ApplyResources(this.showMarkersCheckBox, "showMarkersCheckBox");
			this.showMarkersCheckBox.Name = "showMarkersCheckBox";
			this.showMarkersCheckBox.UseVisualStyleBackColor = true;
			this.showMarkersCheckBox.CheckedChanged += new EventHandler(this.showMarkersCheckBox_CheckedChanged);
			// 
			// breakOnEmptyCheckBox
			// 
			resources.ApplyResources(this.breakOnEmptyCheckBox, "breakOnEmptyCheckBox");
			this.breakOnEmptyCheckBox.Name = "breakOnEmptyCheckBox";
			this.breakOnEmptyCheckBox.UseVisualStyleBackColor = true;
			this.breakOnEmptyCheckBox.CheckedChanged += new EventHandler(this.breakOnEmptyCheckBox_CheckedChanged);
			// 
			// markerSizeTrackBar
			// 
			resources.ApplyResources(this.markerSizeTrackBar, "markerSizeTrackBar");
			this.markerSizeTrackBar.LargeChange = 10;
			this.markerSizeTrackBar.Maximum = 100;
			this.markerSizeTrackBar.Minimum = 1;
			this.markerSizeTrackBar.Name = "markerSizeTrackBar";
			this.markerSizeTrackBar.TickFrequency = 100;
			this.markerSizeTrackBar.TickStyle = TickStyle.None;
			this.markerSizeTrackBar.Value = 50;
			this.markerSizeTrackBar.Scroll += new EventHandler(this.markerSizeTrackBar_Scroll);
			this.markerSizeTrackBar.Enter += new EventHandler(this.markerSizeTrackBar_Enter);
			// 
			// lineWidthNumericUpDown
			// 
			resources.ApplyResources(this.lineWidthNumericUpDown, "lineWidthNumericUpDown");
			this.lineWidthNumericUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.lineWidthNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.lineWidthNumericUpDown.Name = "lineWidthNumericUpDown";
			this.lineWidthNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.lineWidthNumericUpDown.ValueChanged += new EventHandler(this.lineWidthNumericUpDown_ValueChanged);
			// 
			// markerSizeLabel
			// 
			resources.ApplyResources(this.markerSizeLabel, "markerSizeLabel");
			this.markerSizeLabel.Name = "markerSizeLabel";
			// 
			// timeSeriesOptionsControl
			// 
			resources.ApplyResources(this.timeSeriesOptionsControl, "timeSeriesOptionsControl");
			this.timeSeriesOptionsControl.Name = "timeSeriesOptionsControl";
			// 
			// steppedLinesCheckBox
			// 
			resources.ApplyResources(this.steppedLinesCheckBox, "steppedLinesCheckBox");
			this.steppedLinesCheckBox.Name = "steppedLinesCheckBox";
			this.steppedLinesCheckBox.UseVisualStyleBackColor = true;
			this.steppedLinesCheckBox.CheckedChanged += new EventHandler(this.steppedLinesCheckBox_CheckedChanged);
			// 
			// transparencyLabel
			// 
			resources.ApplyResources(this.transparencyLabel, "transparencyLabel");
			this.transparencyLabel.Name = "transparencyLabel";
			// 
			// transparencyTrackBar
			// 
			resources.ApplyResources(this.transparencyTrackBar, "transparencyTrackBar");
			this.transparencyTrackBar.LargeChange = 10;
			this.transparencyTrackBar.Maximum = 100;
			this.transparencyTrackBar.Name = "transparencyTrackBar";
			this.transparencyTrackBar.TickFrequency = 10;
			this.transparencyTrackBar.TickStyle = TickStyle.None;
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			this.useSeparateColorForMarkedItems.CheckedChanged += new EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
			// 
			// LineChartAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.transparencyLabel);
			this.Controls.Add(this.transparencyTrackBar);
			this.Controls.Add(this.steppedLinesCheckBox);
			this.Controls.Add(this.timeSeriesOptionsControl);
			this.Controls.Add(this.markerSizeLabel);
			this.Controls.Add(this.lineWidthNumericUpDown);
			this.Controls.Add(this.markerSizeTrackBar);
			this.Controls.Add(this.breakOnEmptyCheckBox);
			this.Controls.Add(this.showMarkersCheckBox);
			this.Controls.Add(this.lineWidthLabel);
			this.Name = "LineChartAppearancePropertyPage";
			((ISupportInitialize)this.markerSizeTrackBar).EndInit();
			((ISupportInitialize)this.lineWidthNumericUpDown).EndInit();
			((ISupportInitialize)this.transparencyTrackBar).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
