/*
 * Ties the three scales of a parallel coordinate plot (left, right and the bottom column scale) to
 * the checkboxes, radio buttons and spinners built in InitializeComponent. Model changes flow one
 * way: property triggers registered in the constructor call UpdateControls, which runs
 * OnUpdateControls to copy each scale's values into its controls. User edits flow the other way,
 * through CheckedChanged and ValueChanged handlers. Each handler returns early while IsUpdating is
 * set, so a refresh does not write back into the scales. Left and right label and orientation
 * edits, and left gridline edits, go through transaction helpers; tick counts, the right label
 * layout and every bottom setting are assigned directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	[DesignTimeVisible(false), DoNotUseOutsideAssembly]
	internal partial class ParallelCoordinatePlotYAxisPropertyPage : PropertyPage {
		#region Private member fields
		/// <summary>
		/// The scales this page edits. They are assigned only by the public constructor and set
		/// back to null in Dispose.
		/// </summary>
		private Scale left;
		private Scale right;
		private ParallelCoordinatePlotColumnScale bottom;
		#endregion

		#region Constructors / destructors
		/// <summary>
		/// For internal use only. For serialization purposes only.
		/// </summary>
		private ParallelCoordinatePlotYAxisPropertyPage() : base() {
			InitializeComponent();
		}

		public ParallelCoordinatePlotYAxisPropertyPage(Scale left, Scale right, ParallelCoordinatePlotColumnScale bottom, string topicId) : base(topicId) {
			Robustness.ValidateArgumentNotNull("leftProperties", left);
			Robustness.ValidateArgumentNotNull("rightProperties", right);
			Robustness.ValidateArgumentNotNull("bottomProperties", bottom);

			this.left = left;
			this.right = right;
			this.bottom = bottom;

			// Must run before the triggers are registered and before UpdateControls, because
			// OnUpdateControls writes into the controls created here.
			InitializeComponent();
			// Any change to one of the listed properties refreshes every control on the page, not
			// only this scale's controls.
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.left,
				ScaleBase.PropertyNames.LabelOrientation, ScaleBase.PropertyNames.ShowLabels, ScaleBase.PropertyNames.MaximumNumberOfTicks, ScaleBase.PropertyNames.ShowGridlines));
			// The right scale also watches LabelLayout, because that property decides whether the
			// right checkbox is checked and whether the right spinner is enabled.
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.right,
				ScaleBase.PropertyNames.LabelOrientation, ScaleBase.PropertyNames.ShowLabels, ScaleBase.PropertyNames.MaximumNumberOfTicks, ScaleBase.PropertyNames.ShowGridlines, Elteno.Dxp.Application.Visuals.Scale.PropertyNames.LabelLayout));
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.bottom,
				ParallelCoordinatePlotColumnScale.PropertyNames.LabelOrientation, ParallelCoordinatePlotColumnScale.PropertyNames.ShowLabels, ParallelCoordinatePlotColumnScale.PropertyNames.MaximumNumberOfTicks, ParallelCoordinatePlotColumnScale.PropertyNames.ShowGridlines));
			// Initial sync, so the controls show the scales' current values rather than the
			// designer defaults (horizontal orientation checked, spinner value 2).
			UpdateControls();
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Disposes the designer components and drops the references to the scales.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (this.components != null) {
					this.components.Dispose();
				}
				this.left = null;
				this.right = null;
				this.bottom = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Copies model state into the controls. Only one radio button of each pair is set to true;
		/// the RadioButton in the same panel then unchecks its sibling automatically. The
		/// orientation buttons, the spinner and its caption are enabled only while labels are
		/// shown, but the gridline checkbox stays enabled.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			if (this.left.LabelOrientation == LabelOrientation.Horizontal) {
				this.labelOrientationHorizontalLeft.Checked = true;
			} else {
				this.labelOrientationVerticalLeft.Checked = true;
			}
			this.displayLabelsLeft.Checked = this.left.ShowLabels;
			this.labelOrientationHorizontalLeft.Enabled = this.displayLabelsLeft.Checked;
			this.labelOrientationVerticalLeft.Enabled = this.displayLabelsLeft.Checked;
			// NumericUpDown.Value throws ArgumentOutOfRangeException outside the designer range of
			// 2..1000, so MaximumNumberOfTicks must lie in that range.
			this.maxLabelsNumericUpDownLeft.Value = this.left.MaximumNumberOfTicks;
			this.maxLabelsNumericUpDownLeft.Enabled = this.displayLabelsLeft.Checked;
			this.labelMaximumNumberOfTicksLeft.Enabled = this.displayLabelsLeft.Checked;
			this.displayGridlinesLeft.Checked = this.left.ShowGridlines;
			
			if (this.right.LabelOrientation == LabelOrientation.Horizontal) {
				this.labelOrientationHorizontalRight.Checked = true;
			} else {
				this.labelOrientationVerticalRight.Checked = true;
			}
			this.displayLabelsRight.Checked = this.right.ShowLabels;
			this.labelOrientationHorizontalRight.Enabled = this.displayLabelsRight.Checked;
			this.labelOrientationVerticalRight.Enabled = this.displayLabelsRight.Checked;
			this.maxLabelsNumericUpDownRight.Value = this.right.MaximumNumberOfTicks;
			// Example: ShowLabels true and LabelLayout MaximumNumberOfTicks leave the checkbox
			// unchecked and the spinner disabled. Only Automatic together with shown labels
			// enables the spinner.
			bool decluttered = this.right.LabelLayout == ScaleLabelLayout.Automatic;
			this.maximumNumberOfTicksCheckBoxRight.Checked = decluttered;
			this.maximumNumberOfTicksCheckBoxRight.Enabled = this.displayLabelsRight.Checked;
			this.maxLabelsNumericUpDownRight.Enabled = this.displayLabelsRight.Checked && decluttered;

			if (this.bottom.LabelOrientation == LabelOrientation.Horizontal) {
				this.labelOrientationHorizontalBottom.Checked = true;
			} else {
				this.labelOrientationVerticalBottom.Checked = true;
			}

			this.displayLabelsBottom.Checked = this.bottom.ShowLabels;
			this.labelOrientationHorizontalBottom.Enabled = this.displayLabelsBottom.Checked;
			this.labelOrientationVerticalBottom.Enabled = this.displayLabelsBottom.Checked;
			this.maxLabelsNumericUpDownBottom.Value = this.bottom.MaximumNumberOfTicks;
			this.maxLabelsNumericUpDownBottom.Enabled = this.displayLabelsBottom.Checked;
			this.labelMaximumNumberOfTicksBottom.Enabled = this.displayLabelsBottom.Checked;
			this.displayGridLinesBottom.Checked = this.bottom.ShowGridlines;
		}
		#endregion

		/// <summary>
		/// Each helper wraps a single property assignment in the scale's transaction.
		/// </summary>
		private static void SetLabelOrientation(Scale scale, LabelOrientation orientation) {
			scale.Transactions.ExecuteTransaction(
				() =>
				scale.LabelOrientation = orientation
				);
		}

		private static void SetRenderLabels(Scale scale, bool render) {
			scale.Transactions.ExecuteTransaction(
				() =>
				scale.ShowLabels = render
				);
		}


		private static void SetMaximumNumberOfTicks(Scale scale, int maximum) {
			scale.Transactions.ExecuteTransaction(
				() =>
				scale.MaximumNumberOfTicks = maximum
				);
		}

		private static void SetDisplayGridlines(Scale scale, bool displayGridlines) {
			scale.Transactions.ExecuteTransaction(
				() =>
				scale.ShowGridlines = displayGridlines
				);
		}

		#region Event handling (UI changes)
		/// <summary>
		/// IsUpdating is true while OnUpdateControls sets the controls; the guard stops those
		/// programmatic changes from being written back to the model.
		/// </summary>
		private void displayLabelsLeft_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;
			SetRenderLabels(this.left, this.displayLabelsLeft.Checked);
		}

		private void labelOrientationHorizontalLeft_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			// Checking one radio button raises CheckedChanged on both the newly checked button and
			// the newly unchecked one. Acting only on the checked one keeps it to a single write.
			if (!((RadioButton)sender).Checked) {
				return;
			}
			SetLabelOrientation(this.left, LabelOrientation.Horizontal);
		}

		private void labelOrientationVerticalLeft_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			if (!((RadioButton)sender).Checked) {
				return;
			}
			SetLabelOrientation(this.left, LabelOrientation.Vertical);
		}

		private void displayGridlinesLeft_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			SetDisplayGridlines(this.left, this.displayGridlinesLeft.Checked);
		}

		private void displayLabelsRight_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;
			SetRenderLabels(this.right, this.displayLabelsRight.Checked);
		}

		private void labelOrientationHorizontalRight_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			if (!((RadioButton)sender).Checked) {
				return;
			}
			SetLabelOrientation(this.right, LabelOrientation.Horizontal);
		}

		private void labelOrientationVerticalRight_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			if (!((RadioButton)sender).Checked) {
				return;
			}
			SetLabelOrientation(this.right, LabelOrientation.Vertical);
		}

		private void displayLabelsBottom_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			// The property is compared first, so a checkbox event that matches the model does not
			// assign it again.
			if (this.bottom.ShowLabels != this.displayLabelsBottom.Checked) {
				this.bottom.ShowLabels = this.displayLabelsBottom.Checked;
			}
		}

		private void displayGridLinesBottom_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			if (this.bottom.ShowGridlines != this.displayGridLinesBottom.Checked) {
				this.bottom.ShowGridlines = this.displayGridLinesBottom.Checked;
			}
		}

		private void maxLabelsNumericUpDownLeft_ValueChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			// The designer limits the value to 2..1000, so the cast from decimal stays within int
			// range.
			this.left.MaximumNumberOfTicks = (int)this.maxLabelsNumericUpDownLeft.Value;
		}

		private void maximumNumberOfTicksCheckBoxRight_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			// The new layout fires the LabelLayout trigger registered in the constructor.
			// OnUpdateControls then enables or disables the right spinner to match.
			if (this.maximumNumberOfTicksCheckBoxRight.Checked) {
				this.right.LabelLayout = ScaleLabelLayout.Automatic;
			} else {
				this.right.LabelLayout = ScaleLabelLayout.MaximumNumberOfTicks;
			}
		}

		private void maxLabelsNumericUpDownRight_ValueChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			this.right.MaximumNumberOfTicks = (int)this.maxLabelsNumericUpDownRight.Value;
		}

		private void maxLabelsNumericUpDownBottom_ValueChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			this.bottom.MaximumNumberOfTicks = (int)this.maxLabelsNumericUpDownBottom.Value;
		}

		
		/// <summary>
		/// These bottom handlers react to both checking and unchecking. Clicking Vertical runs this
		/// handler with Horizontal unchecked, which writes Vertical; the vertical handler then
		/// writes Vertical again. Both handlers end on the same orientation.
		/// </summary>
		private void labelOrientationHorizontalBottom_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;
			if (this.labelOrientationHorizontalBottom.Checked) {
				this.bottom.LabelOrientation = LabelOrientation.Horizontal;
			}
			else {
				this.bottom.LabelOrientation = LabelOrientation.Vertical;
			}
		}

		private void labelOrientationVerticalBottom_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;
			if (this.labelOrientationVerticalBottom.Checked) {
				this.bottom.LabelOrientation = LabelOrientation.Vertical;
			} else {
				this.bottom.LabelOrientation = LabelOrientation.Horizontal;
			}
		}
		#endregion
	}
}
