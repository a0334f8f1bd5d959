/*
 * Shows and edits the jitter, marked-item colour and transparency settings of a scatter plot.
 * UpdateControls runs once at construction and again whenever the layer's jitter or the plot's
 * marked-item setting changes. It copies the model values into the controls, converting jitter to
 * a track bar position. User input flows back the other way: the scroll handlers convert the track
 * bar position to a jitter value and write it in a sticky transaction, mirroring it onto the other
 * axis while the lock is on. A separate synchronizer keeps the transparency track bar in step with
 * the plot until the page is disposed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Page containing appearance settings for a <see cref="ScatterPlot"/>, such as jittering.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class ScatterPlotAppearancePropertyPage: PropertyPage
	{
		private readonly ScatterLayer layer;
		private readonly ScatterPlot plot;
		private readonly IDisposable transparencyHandler;
		/// <summary>
		/// Jitter value at the right end of either jitter track bar. The designer sets Maximum to
		/// 1000, so each step is 0.0001.
		/// </summary>
		private double maxJitter = 0.1;
		/// <summary>
		/// Kept only by the page and not stored in the layer. After construction, only the checkbox
		/// changes it.
		/// </summary>
		private bool lockXYJittering;

		/// <summary>
		/// Starts empty. Every scroll step made after entering a track bar reuses the same guid, so
		/// those steps share one sticky transaction.
		/// </summary>
		private Guid stickyGuid;

		private IContainer components;
		private System.Windows.Forms.Label label1;
		private CheckBox lockXYJitteringCheckBox;
		private System.Windows.Forms.Label yJitteringLabel;
		private System.Windows.Forms.Label xJitteringLabel;
		private TrackBar yJitteringTrackBar;
		private TrackBar xJitteringTrackBar;
		private System.Windows.Forms.Label transparencyLabel;
		private TrackBar transparencyTrackBar;
		private CheckBox useSeparateColorForMarkedItems;

		// Needed for the designer
		private ScatterPlotAppearancePropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates an instance of ScatterPlotAppearancePropertyPage bound to the given <see cref="ScatterPlot"/>.
		/// </summary>
		/// <param name="plot">The <see cref="ScatterPlot"/> to be bound to.</param>
		/// <param name="topicId">The help topic relevant for this page. May be <c>null</c>.</param>
		public ScatterPlotAppearancePropertyPage(ScatterPlot plot, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;
			this.layer = plot.ScatterLayer;
			stickyGuid = Guid.Empty;
			InitializeComponent();
			// The lock starts on only when both axes are equal: 0.03 and 0.03 lock, while 0.03 and
			// 0.05 do not.
			lockXYJittering = layer.XJitter == layer.YJitter;
			EventManager.AddEventHandler(UpdateControls,
										 Trigger.CreatePropertyTrigger(layer, ScatterLayer.PropertyNames.XJitter,
										                               ScatterLayer.PropertyNames.YJitter),
										 Trigger.CreatePropertyTrigger(this.plot,
										                               Visualization.PropertyNames.UseSeparateColorForMarkedItems));

			// The synchronizer handles the transparency track bar on its own. The field exists
			// only so Dispose can release it.
			transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(layer.Context.GetAncestor<ScatterPlot>(), transparencyTrackBar);
			UpdateControls();
		}

		#region PropertyPage overrides

		/// <inheritdoc/>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			xJitteringTrackBar.Value = JitterValueToTrackBarValue(layer.XJitter, xJitteringTrackBar);
			yJitteringTrackBar.Value = JitterValueToTrackBarValue(layer.YJitter, yJitteringTrackBar);
			lockXYJitteringCheckBox.Checked = lockXYJittering;
			useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;
		}

		#endregion

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(transparencyHandler != null)
				{
					transparencyHandler.Dispose();
				}
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the x jittering, and the y jittering when locked, from the trackbar.
		/// </summary>
		private void xJitteringTrackBar_Scroll(object sender, EventArgs e)
		{
			// Skips input raised while the page is refreshing its controls from the model.
			if (IsUpdating)
				return;
			layer.Transactions.ExecuteStickyTransaction(stickyGuid, delegate
				{
					double newXJitter = TrackBarValueToJitterValue(xJitteringTrackBar);
					layer.XJitter = newXJitter;
					if (lockXYJittering)
						layer.YJitter = newXJitter;
				});
		}

		/// <summary>
		/// Updates the y jittering, and the x jittering when locked, from the trackbar.
		/// </summary>
		private void yJitteringTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;
			layer.Transactions.ExecuteStickyTransaction(stickyGuid, delegate
				{
					double newYJitter = TrackBarValueToJitterValue(yJitteringTrackBar);
					layer.YJitter = newYJitter;
					if (lockXYJittering)
						layer.XJitter = newYJitter;
				});
		}

		/// <summary>
		/// Checkbox that determines if jittering in the x and y direction should be done equally much.
		/// </summary>
		private void lockXYJitteringCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;
			lockXYJittering = lockXYJitteringCheckBox.Checked;
			if (lockXYJittering)
			{
				// Checking the lock copies X onto Y. Unchecking it leaves both values as they are.
				layer.Transactions.ExecuteTransaction(() => layer.YJitter = layer.XJitter);
			}
		}
		/// <remarks>
		/// The trackbar value is calculated based on the following linear equation:
		/// SomeSize / MaxSize = (trackbarVal - trackbarMin)/(trackbarMax - trackbarMin)
		/// </remarks>
		private int JitterValueToTrackBarValue(double size, TrackBar trackBar)
		{
			// With Minimum at its default 0, Maximum 1000 and maxJitter 0.1, a jitter of 0.05
			// gives round(1000 * 0.05 / 0.1) = 500. A jitter of 0.2 gives 2000, which is clamped
			// to 1000.
			return Math.Min(Math.Max((int)Math.Round(((trackBar.Maximum - trackBar.Minimum) * size / maxJitter + trackBar.Minimum)), trackBar.Minimum), trackBar.Maximum);
		}

		private double TrackBarValueToJitterValue(TrackBar trackBar)
		{
			// This is the inverse of the mapping above when Minimum is 0: position 500 gives 500 *
			// 0.1 / 1000 = 0.05.
			return (trackBar.Value * maxJitter / (trackBar.Maximum - trackBar.Minimum));
		}

		private void jitteringTrackBar_Enter(object sender, EventArgs e)
		{
			// Called on entering either jitter track bar, so each visit starts a new sticky
			// transaction.
			stickyGuid = Guid.NewGuid();
		}

		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;
			plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ScatterPlotAppearancePropertyPage));
			this.label1 = new System.Windows.Forms.Label();
			this.lockXYJitteringCheckBox = new CheckBox();
			this.yJitteringLabel = new System.Windows.Forms.Label();
			this.xJitteringLabel = new System.Windows.Forms.Label();
			this.yJitteringTrackBar = new TrackBar();
			this.xJitteringTrackBar = new TrackBar();
			this.transparencyLabel = new System.Windows.Forms.Label();
			this.transparencyTrackBar = new TrackBar();
			this.useSeparateColorForMarkedItems = new CheckBox();
			((ISupportInitialize)(this.yJitteringTrackBar)).BeginInit();
			((ISupportInitialize)(this.xJitteringTrackBar)).BeginInit();
			((ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// lockXYJitteringCheckBox
			// 
			resources.ApplyResources(this.lockXYJitteringCheckBox, "lockXYJitteringCheckBox");
			this.lockXYJitteringCheckBox.Name = "lockXYJitteringCheckBox";
			this.lockXYJitteringCheckBox.UseVisualStyleBackColor = true;
			this.lockXYJitteringCheckBox.CheckedChanged += new EventHandler(this.lockXYJitteringCheckBox_CheckedChanged);
			// 
			// yJitteringLabel
			// 
			resources.ApplyResources(this.yJitteringLabel, "yJitteringLabel");
			this.yJitteringLabel.Name = "yJitteringLabel";
			// 
			// xJitteringLabel
			// 
			resources.ApplyResources(this.xJitteringLabel, "xJitteringLabel");
			this.xJitteringLabel.Name = "xJitteringLabel";
			// 
			// yJitteringTrackBar
			// 
			resources.ApplyResources(this.yJitteringTrackBar, "yJitteringTrackBar");
			this.yJitteringTrackBar.Maximum = 1000;
			this.yJitteringTrackBar.Name = "yJitteringTrackBar";
			this.yJitteringTrackBar.TickStyle = TickStyle.None;
			this.yJitteringTrackBar.Scroll += new EventHandler(this.yJitteringTrackBar_Scroll);
			this.yJitteringTrackBar.Enter += new EventHandler(this.jitteringTrackBar_Enter);
			// 
			// xJitteringTrackBar
			// 
			resources.ApplyResources(this.xJitteringTrackBar, "xJitteringTrackBar");
			this.xJitteringTrackBar.Maximum = 1000;
			this.xJitteringTrackBar.Name = "xJitteringTrackBar";
			this.xJitteringTrackBar.TickStyle = TickStyle.None;
			this.xJitteringTrackBar.Scroll += new EventHandler(this.xJitteringTrackBar_Scroll);
			this.xJitteringTrackBar.Enter += new EventHandler(this.jitteringTrackBar_Enter);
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
			// ScatterPlotAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.transparencyLabel);
			this.Controls.Add(this.transparencyTrackBar);
			this.Controls.Add(this.yJitteringTrackBar);
			this.Controls.Add(this.xJitteringTrackBar);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lockXYJitteringCheckBox);
			this.Controls.Add(this.yJitteringLabel);
			this.Controls.Add(this.xJitteringLabel);
			this.Name = "ScatterPlotAppearancePropertyPage";
			((ISupportInitialize)(this.yJitteringTrackBar)).EndInit();
			((ISupportInitialize)(this.xJitteringTrackBar)).EndInit();
			((ISupportInitialize)(this.transparencyTrackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
