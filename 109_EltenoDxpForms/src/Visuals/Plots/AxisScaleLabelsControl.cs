/*
 * A WinForms user control that edits how a scale draws its labels: whether labels show, whether
 * they run horizontally or vertically, and whether the tick count is automatic or capped. Init
 * stores the scale and a category key, then subscribes UpdateControls to changes in four of the
 * scale's properties and runs it once. UpdateControls copies the model's values for that key into
 * the controls. Each control's change handler writes a single value back through the scale's
 * setter for the same key. Init must run first, because every other path reads the model.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Contains controls for setting horizontal and vertical scale labels.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AxisScaleLabelsControl : UserControl
	{
		private Scale model;
		/// <summary>
		/// Raised while UpdateControls sets control values, so the change handlers ignore those
		/// programmatic changes instead of writing them back to the model.
		/// </summary>
		private bool updatingControls;
		/// <summary>
		/// When set, this value is shown in place of the model's orientation and both radio buttons
		/// stay disabled; null lets the model's value show and the buttons be used.
		/// </summary>
		private LabelOrientation? fixedLabelOrientation;
		private CategoryKey indexedPropertyKey;
		private ExternalEventManager eventManager;
		private IContainer components;
		private CheckBox maximumNumberOfTicksCheckBox;
		private NumericUpDown maximumNumberOfTicksUpDown;
		private CheckBox displayLabels;
		private RadioButton horizontallyRadioButton;
		private RadioButton verticallyRadioButton;

		/// <summary>
		/// Constructor. Initializes control.
		/// </summary>
		public AxisScaleLabelsControl()
		{
			this.InitializeComponent();
			// Init builds its event manager on this container, so it must exist even when the
			// designer code creates none.
			if (this.components == null)
			{
				this.components = new Container();
			}
		}

		/// <summary>
		/// Initialize bindings with the axis scale
		/// </summary>
		/// <param name="scale">The axis scale.</param>
		public void Init(Scale scale)
		{
			Init(scale, CategoryKey.Empty);
		}

		/// <summary>
		/// Initialize bindings with the axis scale
		/// </summary>
		/// <param name="scale">The axis scale.</param>
		/// <param name="indexedPropertyKey">The key of the indexed properties to edit.</param>
		public void Init(Scale scale, CategoryKey indexedPropertyKey)
		{
			this.model = scale;
			this.indexedPropertyKey = indexedPropertyKey;

			// Each call to Init creates a new manager on the shared container, and disposing the
			// control also disposes that container.
			this.eventManager = new ExternalEventManager(this.components);

			var trigger = Trigger.CreateCompositeTrigger(new[]
				{
					Trigger.CreatePropertyTrigger(scale, ScaleBase.PropertyNames.ShowLabels),
					Trigger.CreatePropertyTrigger(scale, ScaleBase.PropertyNames.MaximumNumberOfTicks),
					Trigger.CreatePropertyTrigger(scale, ScaleBase.PropertyNames.LabelOrientation),
					Trigger.CreatePropertyTrigger(scale, Elteno.Dxp.Application.Visuals.Scale.PropertyNames.LabelLayout)
				});
			eventManager.AddEventHandler(UpdateControls, trigger);
			// Fills the controls right away rather than waiting for the first property change on
			// the scale.
			UpdateControls();
		}

		/// <summary>
		/// Enables the label orientation buttons.
		/// </summary>
		public void EnableLabelOrientationButtons()
		{
			this.fixedLabelOrientation = null;
			UpdateControls();
		}

		/// <summary>
		/// Disables the label orientation buttons.
		/// </summary>
		/// <param name="labelOrientation">The orientation to show while the buttons are disabled.</param>
		public void DisableLabelOrientationButtons(LabelOrientation labelOrientation)
		{
			this.fixedLabelOrientation = labelOrientation;
			UpdateControls();
		}

		/// <summary>
		/// Releases resources.
		/// </summary>
		/// <param name="disposing">True to release managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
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

		private void DisplayLabelsCheckedChanged(object sender, EventArgs e)
		{
			if (this.updatingControls)
			{
				return;
			}

			this.model.SetShowLabels(this.indexedPropertyKey, this.displayLabels.Checked);
		}

		private void LabelorientationRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (this.updatingControls) return;
			// Both radio buttons route here, and the value is read from the horizontal button
			// alone, so horizontal unchecked means Vertical.
			this.model.SetLabelOrientation(this.indexedPropertyKey, this.horizontallyRadioButton.Checked ? LabelOrientation.Horizontal : LabelOrientation.Vertical);
		}

		private void MaximumNumberOfTicksCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (this.updatingControls)
			{
				return;
			}

			// A checked box stores Automatic, and an unchecked box stores the MaximumNumberOfTicks
			// layout.
			model.SetScaleLabelLayout(this.indexedPropertyKey,
									this.maximumNumberOfTicksCheckBox.Checked
										? ScaleLabelLayout.Automatic
										: ScaleLabelLayout.MaximumNumberOfTicks);
		}

		private void MaximumNumberOfTicksUpDownValueChanged(object sender, EventArgs e)
		{
			if (this.updatingControls)
			{
				return;
			}

			// Valid values run from 2 to 1000, the range set in InitializeComponent.
			this.model.SetMaximumNumberOfTicks(this.indexedPropertyKey, (int)this.maximumNumberOfTicksUpDown.Value);
		}

		private void UpdateControls()
		{
			// While the scale is detached, the controls keep whatever values they last showed.
			if (this.model.IsAttached == false)
			{
				return;
			}

			this.updatingControls = true;

			bool showLabels = this.model.IndexedShowLabels[this.indexedPropertyKey];
			this.displayLabels.Checked = showLabels;

			LabelOrientation labelOrientation = this.fixedLabelOrientation ?? this.model.IndexedLabelOrientation[this.indexedPropertyKey];
			this.horizontallyRadioButton.Checked = (labelOrientation == LabelOrientation.Horizontal);
			this.verticallyRadioButton.Checked = (labelOrientation == LabelOrientation.Vertical);

			// With labels shown and no fixed orientation, the buttons are enabled; hiding labels
			// or fixing the orientation disables both.
			bool enableLabelOrientationButtons = showLabels && fixedLabelOrientation == null;
			this.horizontallyRadioButton.Enabled = enableLabelOrientationButtons;
			this.verticallyRadioButton.Enabled = enableLabelOrientationButtons;

			this.maximumNumberOfTicksCheckBox.Checked = this.model.IndexedScaleLabelLayout[this.indexedPropertyKey] == ScaleLabelLayout.Automatic;
			this.maximumNumberOfTicksCheckBox.Enabled = showLabels;
			// NumericUpDown throws if given a value outside its 2 to 1000 range, so the model's
			// tick count must stay within those bounds.
			this.maximumNumberOfTicksUpDown.Value = this.model.IndexedMaximumNumberOfTicks[this.indexedPropertyKey];
			// Enabled only while labels show and the box is checked, which is when the stored
			// layout is Automatic.
			this.maximumNumberOfTicksUpDown.Enabled = showLabels && this.maximumNumberOfTicksCheckBox.Checked;

			this.updatingControls = false;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AxisScaleLabelsControl));
			this.maximumNumberOfTicksCheckBox = new CheckBox();
			this.maximumNumberOfTicksUpDown = new NumericUpDown();
			this.displayLabels = new CheckBox();
			this.horizontallyRadioButton = new RadioButton();
			this.verticallyRadioButton = new RadioButton();
			((ISupportInitialize)this.maximumNumberOfTicksUpDown).BeginInit();
			this.SuspendLayout();
			// 
			// maximumNumberOfTicksCheckBox
			// 
			resources.ApplyResources(this.maximumNumberOfTicksCheckBox, "maximumNumberOfTicksCheckBox");
			this.maximumNumberOfTicksCheckBox.Name = "maximumNumberOfTicksCheckBox";
			this.maximumNumberOfTicksCheckBox.UseVisualStyleBackColor = true;
			this.maximumNumberOfTicksCheckBox.CheckedChanged += new EventHandler(this.MaximumNumberOfTicksCheckBoxCheckedChanged);
			// 
			// maximumNumberOfTicksUpDown
			// 
			resources.ApplyResources(this.maximumNumberOfTicksUpDown, "maximumNumberOfTicksUpDown");
			this.maximumNumberOfTicksUpDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.maximumNumberOfTicksUpDown.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
			this.maximumNumberOfTicksUpDown.Name = "maximumNumberOfTicksUpDown";
			this.maximumNumberOfTicksUpDown.Value = new decimal(new int[] { 2, 0, 0, 0 });
			this.maximumNumberOfTicksUpDown.ValueChanged += new EventHandler(this.MaximumNumberOfTicksUpDownValueChanged);
			// 
			// displayLabels
			// 
			resources.ApplyResources(this.displayLabels, "displayLabels");
			this.displayLabels.Name = "displayLabels";
			this.displayLabels.UseVisualStyleBackColor = true;
			this.displayLabels.CheckedChanged += new EventHandler(this.DisplayLabelsCheckedChanged);
			// 
			// horizontallyRadioButton
			// 
			resources.ApplyResources(this.horizontallyRadioButton, "horizontallyRadioButton");
			this.horizontallyRadioButton.Checked = true;
			this.horizontallyRadioButton.Name = "horizontallyRadioButton";
			this.horizontallyRadioButton.TabStop = true;
			this.horizontallyRadioButton.UseVisualStyleBackColor = true;
			this.horizontallyRadioButton.CheckedChanged += new EventHandler(this.LabelorientationRadioButtonCheckedChanged);
			// 
			// verticallyRadioButton
			// 
			resources.ApplyResources(this.verticallyRadioButton, "verticallyRadioButton");
			this.verticallyRadioButton.Name = "verticallyRadioButton";
			this.verticallyRadioButton.UseVisualStyleBackColor = true;
			this.verticallyRadioButton.CheckedChanged += new EventHandler(this.LabelorientationRadioButtonCheckedChanged);
			// 
			// AxisScaleLabelsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.maximumNumberOfTicksCheckBox);
			this.Controls.Add(this.maximumNumberOfTicksUpDown);
			this.Controls.Add(this.displayLabels);
			this.Controls.Add(this.horizontallyRadioButton);
			this.Controls.Add(this.verticallyRadioButton);
			this.Name = "AxisScaleLabelsControl";
			((ISupportInitialize)this.maximumNumberOfTicksUpDown).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
