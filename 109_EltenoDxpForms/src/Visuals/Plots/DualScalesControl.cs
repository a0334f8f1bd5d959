/*
 * Lets the user configure the near and far scales of a scale axis and switch its manual zoom on or
 * off. Init must run before anything else. It stores the axis and subscribes to changes of the
 * ManualZoom property. It wires the dock control and both scale property panels, then syncs the
 * check box. The check box writes back to the axis inside a transaction, and the
 * isUpdatingControls flag stops that write from firing while the control itself is setting the
 * box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Dual scales control.
	/// </summary>
	[DesignTimeVisible(true)]
	[DoNotUseOutsideAssembly]
	internal class DualScalesControl : UserControl
	{
		/// <summary>
		/// Set by Init, so every handler that reads it needs Init to have run first.
		/// </summary>
		private ScaleAxis axis;
		private ColorAxis colorAxis;
		/// <summary>
		/// Holds the ManualZoom subscription and is disposed in Dispose so the axis stops calling
		/// back into this control.
		/// </summary>
		private ExternalEventManager eventManager;

		private System.ComponentModel.IContainer components;
		private ScaleDockControl scaleDockControl;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private ScalePropertiesControl nearScalePropertiesControl;
		private ScalePropertiesControl farScalePropertiesControl;
		private System.Windows.Forms.GroupBox scaleSettingGroupBox;
		private System.Windows.Forms.GroupBox zoomGroupBox;
		private System.Windows.Forms.CheckBox zoomSliderCheckBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="DualScalesControl"/> class.
		/// </summary>
		public DualScalesControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// True only while UpdateControls is pushing axis state into the check box.
		/// </summary>
		private bool isUpdatingControls;
		private bool IsUpdating { get { return this.isUpdatingControls; } }

		public void Init(ScaleAxis axis, ColorAxis colorAxis)
		{
			// Only the scale axis is checked for null; colorAxis is passed on as given.
			Robustness.ValidateArgumentNotNull("axis", axis);
			this.axis = axis;

			this.colorAxis = colorAxis;

			// Any later ManualZoom change on the axis, including one made elsewhere, reruns
			// UpdateControls so the check box follows it.
			Trigger trigger = Trigger.CreatePropertyTrigger(this.axis, ScaleAxisBase.PropertyNames.ManualZoom);
			this.eventManager = new ExternalEventManager();
			this.eventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls), trigger);

			this.scaleDockControl.Initialize(this.colorAxis, this.axis);

			// Each panel gets a calculator bound to its own dock, so near and far ranges are
			// computed on their own.
			Func<CategoryKey, AxisRange> nearScaleAxisRangeCalculator = this.CreateAxisRangeComputer(ScaleDock.Near);
			this.nearScalePropertiesControl.Initialize(this.axis, ScaleDock.Near, nearScaleAxisRangeCalculator);

			Func<CategoryKey, AxisRange> farScaleAxisRangeCalculator = this.CreateAxisRangeComputer(ScaleDock.Far);
			this.farScalePropertiesControl.Initialize(this.axis, ScaleDock.Far, farScaleAxisRangeCalculator);

			this.UpdateControls();
		}

		/// <summary>
		/// The returned closure reads scaleDockControl.Result each time it is called, not when it
		/// is created. It falls back to AxisRange.DefaultRange while Result or its Value is null,
		/// and otherwise reads the range from the current snapshot.
		/// </summary>
		private Func<CategoryKey, AxisRange> CreateAxisRangeComputer(ScaleDock dock)
		{
			return key =>
			{
				AxisRange axisRange = AxisRange.DefaultRange;

				var values = this.scaleDockControl.Result;

				if (values == null)
				{
					return axisRange;
				}

				if (values.Value == null)
				{
					return axisRange;
				}

				values.CurrentSnapshot.Read(scaleAxis =>
				{
					axisRange = scaleAxis.CalculateAxisRangeForDualScale(dock);
				});

				return axisRange;
			};
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					this.eventManager = null;
				}
			}

			base.Dispose(disposing);
		}

		private void OnUpdateControls()
		{
			this.zoomSliderCheckBox.Checked = this.axis.ManualZoom;
		}

		/// <summary>
		/// Setting Checked raises CheckedChanged. The flag makes that handler return early, and
		/// finally clears the flag even if the update throws.
		/// </summary>
		private void UpdateControls()
		{
			try
			{
				this.isUpdatingControls = true;
				this.OnUpdateControls();
			}
			finally
			{
				this.isUpdatingControls = false;
			}
		}

		private void ZoomSliderCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Flips the axis value instead of copying Checked. The transaction's ManualZoom change
			// then triggers UpdateControls, which sets the box to the axis value.
			this.axis.Scale.Transactions.ExecuteTransaction(() =>
			{
				this.axis.ManualZoom = !this.axis.ManualZoom;
			});
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DualScalesControl));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.farScalePropertiesControl = new ScalePropertiesControl();
			this.nearScalePropertiesControl = new ScalePropertiesControl();
			this.scaleSettingGroupBox = new System.Windows.Forms.GroupBox();
			this.scaleDockControl = new ScaleDockControl();
			this.zoomGroupBox = new System.Windows.Forms.GroupBox();
			this.zoomSliderCheckBox = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.scaleSettingGroupBox.SuspendLayout();
			this.zoomGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.farScalePropertiesControl, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.nearScalePropertiesControl, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// farScalePropertiesControl
			// 
			resources.ApplyResources(this.farScalePropertiesControl, "farScalePropertiesControl");
			this.farScalePropertiesControl.Name = "farScalePropertiesControl";
			// 
			// nearScalePropertiesControl
			// 
			resources.ApplyResources(this.nearScalePropertiesControl, "nearScalePropertiesControl");
			this.nearScalePropertiesControl.Name = "nearScalePropertiesControl";
			// 
			// scaleSettingGroupBox
			// 
			resources.ApplyResources(this.scaleSettingGroupBox, "scaleSettingGroupBox");
			this.scaleSettingGroupBox.Controls.Add(this.tableLayoutPanel1);
			this.scaleSettingGroupBox.Controls.Add(this.scaleDockControl);
			this.scaleSettingGroupBox.Name = "scaleSettingGroupBox";
			this.scaleSettingGroupBox.TabStop = false;
			// 
			// scaleDockControl
			// 
			resources.ApplyResources(this.scaleDockControl, "scaleDockControl");
			this.scaleDockControl.Name = "scaleDockControl";
			// 
			// zoomGroupBox
			// 
			resources.ApplyResources(this.zoomGroupBox, "zoomGroupBox");
			this.zoomGroupBox.Controls.Add(this.zoomSliderCheckBox);
			this.zoomGroupBox.Name = "zoomGroupBox";
			this.zoomGroupBox.TabStop = false;
			// 
			// zoomSliderCheckBox
			// 
			resources.ApplyResources(this.zoomSliderCheckBox, "zoomSliderCheckBox");
			this.zoomSliderCheckBox.Name = "zoomSliderCheckBox";
			this.zoomSliderCheckBox.UseVisualStyleBackColor = true;
			this.zoomSliderCheckBox.CheckedChanged += new System.EventHandler(this.ZoomSliderCheckBoxCheckedChanged);
			// 
			// DualScalesControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.zoomGroupBox);
			this.Controls.Add(this.scaleSettingGroupBox);
			this.Name = "DualScalesControl";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.scaleSettingGroupBox.ResumeLayout(false);
			this.zoomGroupBox.ResumeLayout(false);
			this.zoomGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
