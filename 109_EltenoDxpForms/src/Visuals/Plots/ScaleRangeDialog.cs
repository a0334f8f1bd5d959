/*
 * Edits an axis's low and high range bounds and its include-origin flag, either for one selected
 * category key or, when the key is null, for every category at once. Each text box writes its
 * parsed value straight into the axis's indexed settings through the AxisRange property as soon as
 * it passes validation. A null bound is shown as a gray "automatic" placeholder that is cleared
 * when the box gains focus. OK re-runs both validations and closes the dialog only if neither box
 * reports an error. The range button replaces the range with whatever the supplied delegate
 * computes for the selected key.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A modal dialog for configuring the complete range of an axis.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal class ScaleRangeDialog : Form
	{
		private readonly Func<CategoryKey, AxisRange> axisRangeComputer;
		private readonly ScaleAxis axis;
		private readonly CategoryKey selectedScaleCategoryKey;
		private readonly ValueParser valueParser;

		private IContainer components;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private ErrorProvider errorProvider;
		private DxpHelpProvider helpProvider;
		private TextBox maxTextBox;
		private TextBox minTextBox;
		private Label maxLabel;
		private Label minLabel;
		private Button rangeButton;
		private CheckBox includeOriginCheckBox;
		private ToolTip toolTip1;

		public ScaleRangeDialog()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Creates a modal dialog for configuring the complete (global) range of an axis.
		/// </summary>
		public ScaleRangeDialog(ScaleAxis axis, CategoryKey selectedScaleCategoryKey, Func<CategoryKey, AxisRange> axisRangeComputer)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);

			this.axisRangeComputer = axisRangeComputer;
			this.axis = axis;
			this.selectedScaleCategoryKey = selectedScaleCategoryKey;
			valueParser = new ValueParser(axis);

			InitializeComponent();

			// These run after InitializeComponent because they write into the text boxes and check
			// box, which must already exist.
			UpdateValues();
			UpdateIncludeOrigin();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Events

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// The OK button's DialogResult is OK, so without this reset a click would close the
			// dialog even when a value fails to validate.
			DialogResult = DialogResult.None;
			ValidateMinRangeValue();
			ValidateMaxRangeValue();

			// Both validations have already stored any valid value in the axis, so this check only
			// decides whether the dialog closes.
			if (errorProvider.GetError(minTextBox).Length == 0 &&
				errorProvider.GetError(maxTextBox).Length == 0)
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void includeOriginCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The setter returns early when the value is unchanged, so updates made from
			// UpdateIncludeOrigin do not clear per-category entries needlessly.
			IncludeZeroInAutoZoom = includeOriginCheckBox.Checked;
		}

		private void minTextBox_Validating(object sender, CancelEventArgs e)
		{
			ValidateMinRangeValue();
			// Validation runs first and treats empty text as "automatic", and only then is the
			// placeholder put back into the empty box.
			UpdateEmptyMinText();
		}

		private void maxTextBox_Validating(object sender, CancelEventArgs e)
		{
			ValidateMaxRangeValue();
			UpdateEmptyMaxText();
		}

		private void minTextBox_Enter(object sender, EventArgs e)
		{
			minTextBox.ForeColor = SystemColors.WindowText;
			// The placeholder is cleared only for a null bound, so the user types into an empty
			// box, while a real value is left in place to edit.
			if (AxisRange.Low == null)
			{
				minTextBox.Text = string.Empty;
			}
		}

		private void maxTextBox_Enter(object sender, EventArgs e)
		{
			maxTextBox.ForeColor = SystemColors.WindowText;
			if (AxisRange.High == null)
			{
				maxTextBox.Text = string.Empty;
			}
		}

		private void minTextBox_TextChanged(object sender, EventArgs e)
		{
			// Any edit removes the old error and re-enables OK. Setting Text from UpdateValues
			// also fires this handler.
			errorProvider.SetError(minTextBox, string.Empty);
			okButton.Enabled = true;
		}

		private void maxTextBox_TextChanged(object sender, EventArgs e)
		{
			errorProvider.SetError(maxTextBox, string.Empty);
			okButton.Enabled = true;
		}

		private void rangeButton_Click(object sender, EventArgs e)
		{
			// The button is enabled only when the key is not null (see UpdateValues), so the
			// delegate never receives a null key.
			AxisRange = axisRangeComputer(selectedScaleCategoryKey);
			UpdateValues();
			UpdateIncludeOrigin();
		}

		#endregion

		#region Private methods

		private void UpdateIncludeOrigin()
		{
			// With no key, the check box shows Indeterminate when the per-category flags differ,
			// rather than showing only the root value.
			if (selectedScaleCategoryKey == null && !axis.IndexedIncludeZeroInAutoZoom.ContainsSameValue())
			{
				includeOriginCheckBox.CheckState = CheckState.Indeterminate;
			}
			else
			{
				includeOriginCheckBox.Checked = IncludeZeroInAutoZoom;
			}
		}

		private void UpdateValues()
		{
			rangeButton.Enabled = (selectedScaleCategoryKey != null);
			var range = AxisRange;

			if (range.Low == null)
			{
				minTextBox.ForeColor = SystemColors.GrayText;
				minTextBox.Text = Resources.AxisRangeValueAutomatic;
			}
			else
			{
				minTextBox.ForeColor = SystemColors.WindowText;
				minTextBox.Text = valueParser.Format(range.Low);
			}

			if (range.High == null)
			{
				maxTextBox.ForeColor = SystemColors.GrayText;
				maxTextBox.Text = Resources.AxisRangeValueAutomatic;
			}
			else
			{
				maxTextBox.ForeColor = SystemColors.WindowText;
				maxTextBox.Text = valueParser.Format(range.High);
			}
		}

		public void UpdateEmptyMinText()
		{
			if (minTextBox.Text.Length == 0)
			{
				minTextBox.ForeColor = SystemColors.GrayText;
				minTextBox.Text = Resources.AxisRangeValueAutomatic;
			}
		}

		public void UpdateEmptyMaxText()
		{
			if (maxTextBox.Text.Length == 0)
			{
				maxTextBox.ForeColor = SystemColors.GrayText;
				maxTextBox.Text = Resources.AxisRangeValueAutomatic;
			}
		}

		/// <summary>
		/// Returns true only when both bounds are present and low is greater than high numerically.
		/// For example, low 10 and high 5 gives true. If low does not convert to a number, both
		/// doubles stay 0 and the result is false.
		/// </summary>
		private static bool IsNegativeRange(object low, object high)
		{
			if (low != null && high != null)
			{
				double d1 = 0;
				double d2 = 0;
				if (DataType.TryConvertToNumeric(low, out d1))
				{
					DataType.TryConvertToNumeric(high, out d2);
				}
				return d1 > d2;
			}
			return false;
		}

		#endregion

		#region Properties

		private AxisRange AxisRange
		{
			get
			{
				// A null key reads the entry stored under CategoryKey.Empty.
				return axis.IndexedRange[selectedScaleCategoryKey ?? CategoryKey.Empty];
			}
			set
			{
				// When the value is equal to the current one, nothing is written, so existing
				// per-category overrides are kept.
				if (value == AxisRange) return;

				if (selectedScaleCategoryKey == null)
				{
					// With no key, every per-category override is removed first, so the new root
					// value applies to all categories.
					axis.IndexedRange.Clear();
					axis.IndexedRange.RootValue = value;
				}
				else
				{
					axis.IndexedRange[selectedScaleCategoryKey ?? CategoryKey.Empty] = value;
				}
			}
		}

		private bool IncludeZeroInAutoZoom
		{
			get
			{
				return axis.IndexedIncludeZeroInAutoZoom[selectedScaleCategoryKey ?? CategoryKey.Empty];
			}
			set
			{
				if (value == IncludeZeroInAutoZoom) return;

				if (selectedScaleCategoryKey == null)
				{
					axis.IndexedIncludeZeroInAutoZoom.Clear();
					axis.IndexedIncludeZeroInAutoZoom.RootValue = value;
				}
				else
				{
					axis.IndexedIncludeZeroInAutoZoom[selectedScaleCategoryKey] = value;
				}
			}
		}

		private bool LogScale
		{
			get
			{
				return axis.IndexedTransformType[selectedScaleCategoryKey ?? CategoryKey.Empty] == AxisTransformType.Log10;
			}
		}

		#endregion

		#region Validation

		private void ValidateMinRangeValue()
		{
			var parser = new ValueParser(axis);
			var minString = minTextBox.Text.Trim();

			// OK stays disabled unless one of the success branches below re-enables it, so an
			// error keeps it off until the text changes.
			okButton.Enabled = false;
			if (minString.Length == 0 ||
				minString == Elteno.Dxp.Forms.Properties.Resources.AxisRangeValueAutomatic)
			{
				// Empty or placeholder text means an automatic low bound. The current high bound
				// is kept.
				AxisRange = new AxisRange(null, AxisRange.High);
				errorProvider.SetError(minTextBox, string.Empty);
				okButton.Enabled = true;
			}
			else
			{
				object minValue;
				// The checks run in this order: parse, then log-scale sign, then ordering. For
				// example, "-1" on a Log10 axis gets the log error, and "10" against a high bound
				// of 5 gets the negative-range error.
				if (!parser.TryParseValue(minString, out minValue))
				{
					errorProvider.SetError(minTextBox, Elteno.Dxp.Forms.Properties.Resources.AxisRangeParseError);
				}
				else if (LogScale && Convert.ToDouble(minValue, Localization.CurrentCulture) < 0.0)
				{
					errorProvider.SetError(minTextBox, Elteno.Dxp.Forms.Properties.Resources.AxisRangeNegativeValueForLog);
				}
				else if (IsNegativeRange(minValue, AxisRange.High))
				{
					errorProvider.SetError(minTextBox, Elteno.Dxp.Forms.Properties.Resources.AxisRangeNegative);
				}
				else
				{
					// This writes to the axis immediately, through the AxisRange setter.
					AxisRange = new AxisRange(minValue, AxisRange.High);
					errorProvider.SetError(minTextBox, string.Empty);
					okButton.Enabled = true;
				}
			}
		}

		private void ValidateMaxRangeValue()
		{
			// This mirrors ValidateMinRangeValue with the bounds swapped, comparing the current
			// low bound against the new high value.
			var parser = new ValueParser(axis);
			var maxString = maxTextBox.Text.Trim();

			okButton.Enabled = false;
			if (maxString.Length == 0 ||
				maxString == Elteno.Dxp.Forms.Properties.Resources.AxisRangeValueAutomatic)
			{
				AxisRange = new AxisRange(AxisRange.Low, null);
				errorProvider.SetError(maxTextBox, string.Empty);
				okButton.Enabled = true;
			}
			else
			{
				object maxValue;
				if (!parser.TryParseValue(maxString, out maxValue))
				{
					errorProvider.SetError(maxTextBox, Elteno.Dxp.Forms.Properties.Resources.AxisRangeParseError);
				}
				else if (LogScale && Convert.ToDouble(maxValue, Localization.CurrentCulture) < 0.0)
				{
					errorProvider.SetError(maxTextBox, Elteno.Dxp.Forms.Properties.Resources.AxisRangeNegativeValueForLog);
				}
				else if (IsNegativeRange(AxisRange.Low, maxValue))
				{
					errorProvider.SetError(maxTextBox, Elteno.Dxp.Forms.Properties.Resources.AxisRangeNegative);
				}
				else
				{
					AxisRange = new AxisRange(AxisRange.Low, maxValue);
					errorProvider.SetError(maxTextBox, string.Empty);
					okButton.Enabled = true;
				}
			}
		}

		#endregion

		#region Designer code

		/// <summary>
		/// AcceptButton is the OK button, so pressing Enter runs okButton_Click and its validation.
		/// Cancel closes the dialog through its own DialogResult.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ScaleRangeDialog));
			helpButton = new Button();
			okButton = new Button();
			cancelButton = new Button();
			minTextBox = new TextBox();
			errorProvider = new ErrorProvider(components);
			maxTextBox = new TextBox();
			maxLabel = new Label();
			minLabel = new Label();
			rangeButton = new Button();
			includeOriginCheckBox = new CheckBox();
			toolTip1 = new ToolTip(components);
			helpProvider = new DxpHelpProvider();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			//
			// helpButton
			//
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += helpButton_Click;
			//
			// okButton
			//
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += okButton_Click;
			//
			// cancelButton
			//
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			//
			// minTextBox
			//
			resources.ApplyResources(minTextBox, "minTextBox");
			minTextBox.Name = "minTextBox";
			toolTip1.SetToolTip(minTextBox, resources.GetString("minTextBox.ToolTip"));
			minTextBox.TextChanged += minTextBox_TextChanged;
			minTextBox.Enter += minTextBox_Enter;
			minTextBox.Validating += minTextBox_Validating;
			//
			// errorProvider
			//
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			//
			// maxTextBox
			//
			resources.ApplyResources(maxTextBox, "maxTextBox");
			maxTextBox.Name = "maxTextBox";
			toolTip1.SetToolTip(maxTextBox, resources.GetString("maxTextBox.ToolTip"));
			maxTextBox.TextChanged += maxTextBox_TextChanged;
			maxTextBox.Enter += maxTextBox_Enter;
			maxTextBox.Validating += maxTextBox_Validating;
			//
			// maxLabel
			//
			resources.ApplyResources(maxLabel, "maxLabel");
			maxLabel.Name = "maxLabel";
			//
			// minLabel
			//
			resources.ApplyResources(minLabel, "minLabel");
			minLabel.Name = "minLabel";
			//
			// rangeButton
			//
			resources.ApplyResources(rangeButton, "rangeButton");
			rangeButton.Name = "rangeButton";
			rangeButton.UseVisualStyleBackColor = true;
			rangeButton.Click += rangeButton_Click;
			//
			// includeOriginCheckBox
			//
			resources.ApplyResources(includeOriginCheckBox, "includeOriginCheckBox");
			includeOriginCheckBox.Name = "includeOriginCheckBox";
			includeOriginCheckBox.UseVisualStyleBackColor = true;
			includeOriginCheckBox.CheckedChanged += includeOriginCheckBox_CheckedChanged;
			//
			// helpProvider
			//
			resources.ApplyResources(helpProvider, "helpProvider");
			//
			// ScaleRangeDialog
			//
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(maxTextBox);
			Controls.Add(minTextBox);
			Controls.Add(maxLabel);
			Controls.Add(minLabel);
			Controls.Add(rangeButton);
			Controls.Add(includeOriginCheckBox);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(helpButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ScaleRangeDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowInTaskbar = false;
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
