/*
 * Lets the user pick a heat map normalization from a drop-down list and, for the trimmed mean and
 * percentile methods, enter a percentage from 0 to 100. Init loads an existing normalization into
 * the controls while isUpdating keeps SettingsChanged silent. After that, selection changes and
 * validated percentage edits raise the event. The percentage is held in a buffer that only Init
 * and successful validation write, and Normalization builds a new normalization object from the
 * selected item and that buffer on every read.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class HeatMapNormalizationControl : UserControl
	{
		/// <summary>
		/// Notifies that the model data has been changed.
		/// </summary>
		public event EventHandler<EventArgs> SettingsChanged;

		/// <summary>Helper formatter to translate numbers.</summary>
		private readonly RealNumberFormatter formatter;

		/// <summary>
		/// Set to true when we don't want to display data from loaded document in GUI.
		/// That means during initialization.
		/// </summary>
		private bool isUpdating;

		/// <summary>Buffered percentage value for trimmed mean and percentile normalization.</summary>
		private double percentage;

		#region Property normalization

		/// <summary>
		/// Gets normalization option.
		/// </summary>
		internal HeatMapNormalization Normalization
		{
			get
			{
				// Returns null for None and a new object otherwise. TrimmedMean and Percentile
				// take the buffered percentage, so text that has not yet passed validation is not
				// used.
				var heatMapNormalizationType = ((NormalizationMethodWrapper)this.normalizationComboBox.SelectedItem).Value;

				switch (heatMapNormalizationType)
				{
					case HeatMapNormalizationType.None:
						return null;
					case HeatMapNormalizationType.Mean:
						return HeatMapNormalization.CreateMeanNormalization();
					case HeatMapNormalizationType.TrimmedMean:
						return HeatMapNormalization.CreateTrimmedMeanNormalization(percentage);
					case HeatMapNormalizationType.Percentile:
						return HeatMapNormalization.CreatePercentileNormalization(percentage);
					case HeatMapNormalizationType.ScaleBetween0And1:
						return HeatMapNormalization.CreateScaleBetween0And1Normalization();
					case HeatMapNormalizationType.SubtractMean:
						return HeatMapNormalization.CreateSubtractMeanNormalization();
					case HeatMapNormalizationType.SubtractMedian:
						return HeatMapNormalization.CreateSubtractMedianNormalization();
					case HeatMapNormalizationType.ZScoreCalculation:
						return HeatMapNormalization.CreateZScoreCalculationNormalization();
					case HeatMapNormalizationType.StandardDeviation:
						return HeatMapNormalization.CreateStandardDeviationNormalization();
					default:
						// Adding a member to HeatMapNormalizationType also needs a case here, in
						// NormalizationComboBox_SelectedIndexChanged and in SetTextBox.
						throw ExceptionHelper.InvalidOperation("Enum value '{0}' is not implemented.", heatMapNormalizationType);
				}
			}
		}

		#endregion

		public HeatMapNormalizationControl()
		{
			InitializeComponent();
			// Makes the combo box show each wrapper's Text property instead of its ToString.
			this.normalizationComboBox.DisplayMember = "Text";
			// The same formatter both writes the percentage into the text box and parses it back,
			// so displayed text round-trips through validation.
			this.formatter = new RealNumberFormatter();
		}

		internal void Init(HeatMapNormalization normalization)
		{
			// Suppresses NotifySettingsChange for every event raised while the controls are being
			// filled.
			this.isUpdating = true;

			// Rebuilds the list on each call, so Init can be called again with a different
			// normalization.
			InitComboBox();

			var norEnum = ConvertNormalizationToEnum(normalization);
			// A new wrapper selects the existing list item because wrappers compare equal by
			// value. The selection raises SelectedIndexChanged, which fills the text box from the
			// previous buffered percentage.
			normalizationComboBox.SelectedItem = new NormalizationMethodWrapper(norEnum);
			// The buffer is loaded only after selecting, so the handler above still sees the old
			// value.
			if (norEnum == HeatMapNormalizationType.Percentile)
			{
				var normPercentile = (HeatMapNormalizationPercentile)normalization;
				this.percentage = normPercentile.Percentage;
			}
			else if (norEnum == HeatMapNormalizationType.TrimmedMean)
			{
				var normTrimmed = (HeatMapNormalizationTrimmedMean)normalization;
				if (normTrimmed != null)
				{
					this.percentage = normTrimmed.Percentage;
				}
			}

			// Overwrites the text box with the incoming normalization's percentage, replacing what
			// the selection handler wrote from the older buffer.
			SetTextBox(norEnum, normalization);

			// Reset last, so only user edits made after Init raise SettingsChanged.
			this.isUpdating = false;
		}

		#region enums

		/// <summary>
		/// None (-1) is handled separately. Every other value is cast to NormalizationMethods in
		/// Text, so each must equal the member with the same meaning there.
		/// </summary>
		private enum HeatMapNormalizationType
		{
			None = -1,
			Mean = 0,
			TrimmedMean = 2,
			Percentile = 4,
			ScaleBetween0And1 = 6,
			SubtractMean = 7,
			SubtractMedian = 8,
			ZScoreCalculation = 12,
			StandardDeviation = 13
		}

		/// <summary>
		/// Combo box item that pairs a normalization type with its display text.
		/// </summary>
		private class NormalizationMethodWrapper : IComparable
		{
			public NormalizationMethodWrapper(HeatMapNormalizationType value)
			{
				this.value = value;
			}

			public string Text
			{
				get
				{
					// -1 is handled here so that it is never passed to NormalizationMethodName.
					if (this.value == HeatMapNormalizationType.None)
					{
						return Resources.NoneString;
					}

					return NormalizationMethodsInfo.NormalizationMethodName((NormalizationMethods)this.value);
				}
			}

			public HeatMapNormalizationType Value
			{
				get { return value; }
			}

			/// <summary>
			/// Value equality is what lets Init select an item with a freshly created wrapper.
			/// </summary>
			public override bool Equals(object obj)
			{
				var normalizationMethodWrapper = obj as NormalizationMethodWrapper;
				return normalizationMethodWrapper != null && normalizationMethodWrapper.value == this.value;
			}

			public override int GetHashCode()
			{
				return this.value.GetHashCode();
			}

			/// <summary>
			/// Returns 0 for an equal wrapper, 1 for any other wrapper and -1 for anything else.
			/// </summary>
			public int CompareTo(object obj)
			{
				var normalizationMethodWrapper = obj as NormalizationMethodWrapper;
				if (normalizationMethodWrapper != null)
				{
					if (normalizationMethodWrapper.Equals(this))
					{
						return 0;
					}

					return 1;
				}
				return -1;
			}

			private readonly HeatMapNormalizationType value;
		}

		#endregion enums

		#region Internal helpers

		/// <summary>
		/// Maps null to None and each known normalization class to its type. An instance of any
		/// other class throws.
		/// </summary>
		private static HeatMapNormalizationType ConvertNormalizationToEnum(HeatMapNormalization normalization)
		{
			if (normalization == null)
			{
				return HeatMapNormalizationType.None;
			}

			if (normalization is HeatMapNormalizationMean)
			{
				return HeatMapNormalizationType.Mean;
			}

			if (normalization is HeatMapNormalizationPercentile)
			{
				return HeatMapNormalizationType.Percentile;
			}

			if (normalization is HeatMapNormalizationScaleBetween0And1)
			{
				return HeatMapNormalizationType.ScaleBetween0And1;
			}

			if (normalization is HeatMapNormalizationStandardDeviation)
			{
				return HeatMapNormalizationType.StandardDeviation;
			}

			if (normalization is HeatMapNormalizationSubtractMean)
			{
				return HeatMapNormalizationType.SubtractMean;
			}

			if (normalization is HeatMapNormalizationSubtractMedian)
			{
				return HeatMapNormalizationType.SubtractMedian;
			}

			if (normalization is HeatMapNormalizationTrimmedMean)
			{
				return HeatMapNormalizationType.TrimmedMean;
			}

			if (normalization is HeatMapNormalizationZScoreCalculation)
			{
				return HeatMapNormalizationType.ZScoreCalculation;
			}

			throw ExceptionHelper.InvalidOperation("Unrecognized normalization type: '{0}'.", normalization);
		}

		/// <summary>
		/// Enables the text box only for TrimmedMean and Percentile. For those two, normalization
		/// must be an instance of the matching class for the cast to succeed.
		/// </summary>
		private void SetTextBox(HeatMapNormalizationType normEnum, HeatMapNormalization normalization)
		{
			if (normEnum == HeatMapNormalizationType.None
				|| normEnum == HeatMapNormalizationType.Mean
				|| normEnum == HeatMapNormalizationType.ScaleBetween0And1
				|| normEnum == HeatMapNormalizationType.StandardDeviation
				|| normEnum == HeatMapNormalizationType.SubtractMean
				|| normEnum == HeatMapNormalizationType.SubtractMedian
				|| normEnum == HeatMapNormalizationType.ZScoreCalculation)
			{
				this.percentageTextBox.Enabled = false;
				// Clearing the text means a later switch to a percentage method shows the buffer's
				// value rather than stale text.
				this.percentageTextBox.Text = string.Empty;

				return;
			}

			if (normEnum == HeatMapNormalizationType.Percentile)
			{
				this.percentageTextBox.Enabled = true;
				var normTrimmed = (HeatMapNormalizationPercentile)normalization;
				// For example, a percentage of 12.5 is shown as the formatter's text for 12.5,
				// which CheckPercentageTextValidity can parse back.
				this.percentageTextBox.Text = ((DataFormatterBase)this.formatter).Format(normTrimmed.Percentage);
			}
			else if (normEnum == HeatMapNormalizationType.TrimmedMean)
			{
				this.percentageTextBox.Enabled = true;
				var normTrimmed = (HeatMapNormalizationTrimmedMean)normalization;
				this.percentageTextBox.Text = ((DataFormatterBase)this.formatter).Format(normTrimmed.Percentage);
			}
		}

		private void InitComboBox()
		{
			// The order of the Add calls below sets the order shown in the drop-down.
			this.normalizationComboBox.Items.Clear();

			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.None));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.Mean));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.TrimmedMean));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.Percentile));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.ScaleBetween0And1));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.SubtractMean));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.SubtractMedian));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.ZScoreCalculation));
			this.normalizationComboBox.Items.Add(new NormalizationMethodWrapper(HeatMapNormalizationType.StandardDeviation));
		}

		private void NotifySettingsChange()
		{
			// The event is raised only when Init is not running and a handler is attached.
			if (!this.isUpdating && this.SettingsChanged != null)
			{
				this.SettingsChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Refreshes the text box for the new selection, then reports the change. The text box is
		/// refilled from the buffer, not from the text the user last typed.
		/// </summary>
		private void NormalizationComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			var heatMapNormalizationType = ((NormalizationMethodWrapper)normalizationComboBox.SelectedItem).Value;

			switch (heatMapNormalizationType)
			{
				case HeatMapNormalizationType.None:
					SetTextBox(heatMapNormalizationType, null);
					break;
				case HeatMapNormalizationType.Mean:
					SetTextBox(heatMapNormalizationType, null);
					break;
				case HeatMapNormalizationType.TrimmedMean:
					// The text box shows the buffered percentage, which is the value Normalization
					// applies until the text box is validated.
					SetTextBox(heatMapNormalizationType, HeatMapNormalization.CreateTrimmedMeanNormalization(this.percentage));
					break;
				case HeatMapNormalizationType.Percentile:
					// Builds a temporary normalization only to carry the buffered percentage into
					// SetTextBox.
					SetTextBox(heatMapNormalizationType, HeatMapNormalization.CreatePercentileNormalization(this.percentage));
					break;
				case HeatMapNormalizationType.ScaleBetween0And1:
					SetTextBox(heatMapNormalizationType, null);
					break;
				case HeatMapNormalizationType.SubtractMean:
					SetTextBox(heatMapNormalizationType, null);
					break;
				case HeatMapNormalizationType.SubtractMedian:
					SetTextBox(heatMapNormalizationType, null);
					break;
				case HeatMapNormalizationType.ZScoreCalculation:
					SetTextBox(heatMapNormalizationType, null);
					break;
				case HeatMapNormalizationType.StandardDeviation:
					SetTextBox(heatMapNormalizationType, null);
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Enum value '{0}' is not implemented.", heatMapNormalizationType);
			}

			// Runs after the text box is updated, so listeners reading Normalization see the new
			// method with the buffered percentage.
			NotifySettingsChange();
		}

		/// <summary>
		/// WinForms raises Validated only when Validating was not cancelled, so this runs only
		/// after the buffer holds a value that parsed.
		/// </summary>
		private void PercentageTextBox_Validated(object sender, EventArgs e)
		{
			// Removes any error icon left by an earlier failed validation.
			this.errorProvider1.SetError(this.percentageTextBox, string.Empty);
			this.NotifySettingsChange();
		}

		private void PercentageTextBox_Validating(object sender, CancelEventArgs e)
		{
			// Cancelling keeps focus in the text box until the text is valid.
			if (!CheckPercentageTextValidity())
			{
				e.Cancel = true;
				// Selects the whole entry so the user can retype it at once.
				percentageTextBox.Select(0, percentageTextBox.Text.Length);
				this.errorProvider1.SetError(percentageTextBox, Resources.Normalization_Percentage_ParseError);
			}
		}

		/// <summary>
		/// Trims the text, parses it with the formatter and stores it in the buffer only if it lies
		/// within 0 to 100. For example, "12.5" stores 12.5, while "150", "-1", "abc" and
		/// whitespace-only text return false and leave the buffer unchanged.
		/// </summary>
		private bool CheckPercentageTextValidity()
		{
			var maxPercentageString = this.percentageTextBox.Text.Trim();
			if ((maxPercentageString.Length == 0) || !((DataFormatterBase)formatter).TryParse(maxPercentageString, out var percentageObj))
			{
				return false;
			}

			// The bounds are inclusive, so both 0 and 100 are accepted.
			if (((double)percentageObj < 0) || ((double)percentageObj > 100))
			{
				return false;
			}

			// The buffer is written only on success, so a rejected entry keeps the last good
			// value.
			this.percentage = (double)percentageObj;
			return true;
		}

		#endregion Internal helpers

		#region Windows Form Designer generated code - should not be manually edited after here

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container owns errorProvider1, so disposing it releases the error
			// provider too.
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapNormalizationControl));
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(components);
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.percentageLabel = new System.Windows.Forms.Label();
			this.normalizationLLabel = new System.Windows.Forms.Label();
			this.percentageTextBox = new System.Windows.Forms.TextBox();
			this.normalizationComboBox = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.percentageLabel);
			this.groupBox2.Controls.Add(this.normalizationLLabel);
			this.groupBox2.Controls.Add(this.percentageTextBox);
			this.groupBox2.Controls.Add(this.normalizationComboBox);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// percentageLabel
			// 
			resources.ApplyResources(this.percentageLabel, "percentageLabel");
			this.percentageLabel.MaximumSize = new System.Drawing.Size(132, 13);
			this.percentageLabel.MinimumSize = new System.Drawing.Size(132, 13);
			this.percentageLabel.Name = "percentageLabel";
			// 
			// normalizationLLabel
			// 
			resources.ApplyResources(this.normalizationLLabel, "normalizationLLabel");
			this.normalizationLLabel.Name = "normalizationLLabel";
			// 
			// percentageTextBox
			// 
			resources.ApplyResources(this.percentageTextBox, "percentageTextBox");
			this.percentageTextBox.Name = "percentageTextBox";
			this.percentageTextBox.Validated += new System.EventHandler(this.PercentageTextBox_Validated);
			this.percentageTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.PercentageTextBox_Validating);
			// 
			// normalizationComboBox
			// 
			resources.ApplyResources(this.normalizationComboBox, "normalizationComboBox");
			this.normalizationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.normalizationComboBox.FormattingEnabled = true;
			this.normalizationComboBox.Name = "normalizationComboBox";
			this.normalizationComboBox.SelectedIndexChanged += new System.EventHandler(this.NormalizationComboBox_SelectedIndexChanged);
			// 
			// HeatMapNormalizationControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Name = "HeatMapNormalizationControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Designer-created controls. percentageTextBox and normalizationComboBox are wired to the
		/// handlers above in InitializeComponent.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label percentageLabel;
		private System.Windows.Forms.Label normalizationLLabel;
		private System.Windows.Forms.TextBox percentageTextBox;
		private System.Windows.Forms.ComboBox normalizationComboBox;

		#endregion

	}
}
