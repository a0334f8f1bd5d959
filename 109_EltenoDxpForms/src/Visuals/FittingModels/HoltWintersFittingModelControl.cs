/*
 * Edits the settings of a ForecastHoltWintersFittingModel: level, optional trend, optional
 * seasonality with additive or multiplicative type and automatic or expression-based frequency,
 * forecast horizon, confidence level and empty-value replacement. The model constructor copies the
 * model's values into the controls with validation held off, then validates once. Each text or
 * check change re-runs CheckAndPropagateValidity, which parses the inputs, sets error icons and
 * raises SettingsValidChanged only when the overall result flips. ApplyChanges writes the controls
 * back to the model. Validation also writes the frequency and time-points-ahead expressions into
 * the model, so those can change before ApplyChanges is called.
 */
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	[DoNotUseOutsideAssembly]
	internal class HoltWintersFittingModelControl : UserControl, IDxpHelpProvider, ISettingsControl
	{
		/// <summary>
		/// Gives group separators, at least one integer digit and up to 50 optional fractional
		/// digits, so 0.25 shows as "0.25" and 3.0 as "3" with no trailing zeros.
		/// </summary>
		private static readonly string numberFormatString = "#,0." + new string('#', 50);

		/// <summary>
		/// Set only by the model constructor; the parameterless constructor leaves it null, and the
		/// handlers and ApplyChanges read it without a check.
		/// </summary>
		private readonly ForecastHoltWintersFittingModel holtWintersFittingModel;

		/// <summary>
		/// Starts false and changes only through OnSettingsValidChanged, so a first valid check
		/// raises the event.
		/// </summary>
		private bool settingsValid;
		/// <summary>
		/// While true, CheckAndPropagateValidity returns at once, so the many change events raised
		/// while the constructor fills controls do not validate half-loaded state.
		/// </summary>
		private bool isUpdating;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		//controls declared
		private System.Windows.Forms.TextBox textBoxConfidenceLevel;
		private System.Windows.Forms.Label labelConfidenceLevel;
		private System.Windows.Forms.Label labelTimePointsAhead;
		private TextBoxWithUserInstruction frequencyTextBox;
		private System.Windows.Forms.RadioButton radioButtonSpecified;
		private System.Windows.Forms.RadioButton radioButtonAutomaticFromPlot;
		private System.Windows.Forms.Label labelFrequency;
		private System.Windows.Forms.ComboBox seasonalTypeComboBox;
		private System.Windows.Forms.CheckBox checkBoxSeasonal;
		private System.Windows.Forms.CheckBox checkBoxTrend;
		private TextBoxWithUserInstruction textBoxSeasonal;
		private TextBoxWithUserInstruction textBoxTrendBeta;
		private TextBoxWithUserInstruction textBoxLevelAlpha;
		private System.Windows.Forms.Label labelLevelAlpha;
		private System.Windows.Forms.Button editFrequencyButton;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private TextBoxWithUserInstruction textBoxTimePointsAhead;
		private System.Windows.Forms.Button buttonEditTimePointsAhead;
		private System.Windows.Forms.CheckBox allowEmptyValuesCheckBox;

		/// <summary>
		/// Constructor.
		/// </summary>
		public HoltWintersFittingModelControl()
		{
			// Must run first: it creates the controls and wires their change handlers, which the
			// lines below and the model constructor rely on.
			this.InitializeComponent();

			this.textBoxLevelAlpha.SetInstruction(Resources.HoltWintersFittingModelControl_InputInstruction);
			this.textBoxTrendBeta.SetInstruction(Resources.HoltWintersFittingModelControl_InputInstruction);
			this.textBoxSeasonal.SetInstruction(Resources.HoltWintersFittingModelControl_InputInstruction);
		}

		public HoltWintersFittingModelControl(ForecastHoltWintersFittingModel holtWintersFittingModel)
			: this()
		{
			this.holtWintersFittingModel = holtWintersFittingModel;
			
			// The designer adds two items but selects none; index 0 is used as the default before
			// the model's type is applied.
			if (this.seasonalTypeComboBox.SelectedIndex < 0)
				this.seasonalTypeComboBox.SelectedIndex = 0;

			//init UI
			using (new Resetter<HoltWintersFittingModelControl, bool>(this, false, true, (container, value) => container.isUpdating = value))
			{
				// Assignments in this block raise TextChanged and CheckedChanged; the Resetter
				// drives isUpdating through the lambda so validation is skipped here and done once
				// after the block.
				UpdateTextBox(this.textBoxLevelAlpha, this.holtWintersFittingModel.Level);

				this.checkBoxTrend.Checked = this.holtWintersFittingModel.UseTrend;
				UpdateTextBox(this.textBoxTrendBeta, this.holtWintersFittingModel.Trend);

				var useSeasonal = this.holtWintersFittingModel.UseSeasonal;

				this.checkBoxSeasonal.Checked = useSeasonal;
				UpdateTextBox(this.textBoxSeasonal, this.holtWintersFittingModel.Seasonal);

				// Index 0 means Additive and any other type maps to index 1; ApplyChanges uses the
				// same mapping back.
				this.seasonalTypeComboBox.SelectedIndex = this.holtWintersFittingModel.SeasonalModelType == HoltWintersSeasonalModelType.Additive ? 0 : 1;
				this.seasonalTypeComboBox.Enabled = useSeasonal;

				this.radioButtonAutomaticFromPlot.Enabled = useSeasonal;
				this.radioButtonAutomaticFromPlot.Checked = this.holtWintersFittingModel.AutomaticFrequency;

				this.radioButtonSpecified.Checked = !this.holtWintersFittingModel.AutomaticFrequency;
				this.radioButtonSpecified.Enabled = useSeasonal;

				this.frequencyTextBox.Text = this.holtWintersFittingModel.FrequencyExpression;
				// The frequency expression is editable only when seasonality is on and the
				// frequency is specified rather than automatic.
				this.frequencyTextBox.Enabled = useSeasonal && !this.holtWintersFittingModel.AutomaticFrequency;
				this.editFrequencyButton.Enabled = useSeasonal && !this.holtWintersFittingModel.AutomaticFrequency;

				this.textBoxTimePointsAhead.Text = this.holtWintersFittingModel.TimePointsAheadExpression;

				this.textBoxConfidenceLevel.Text = Localization.Format("{0}", this.holtWintersFittingModel.ConfidenceLevel);

				// Overrides the designer default, which starts the box checked.
				allowEmptyValuesCheckBox.Checked = holtWintersFittingModel.AllowEmptyValueReplacement;
			}

			// First real validation; sets settingsValid and raises SettingsValidChanged if the
			// loaded settings are valid.
			CheckAndPropagateValidity();
		}

		public event EventHandler SettingsValidChanged;

		public bool SettingsValid
		{
			get { return this.settingsValid; }
		}

		/// <summary>
		/// Empty or unparseable smoothing text becomes a null parameter. When seasonality is
		/// unchecked, the seasonal type, value and frequency already in the model are left as they
		/// were.
		/// </summary>
		public void ApplyChanges()
		{
			this.holtWintersFittingModel.Level = ReadValue(this.textBoxLevelAlpha);

			this.holtWintersFittingModel.UseTrend = this.checkBoxTrend.Checked;
			this.holtWintersFittingModel.Trend = this.checkBoxTrend.Checked ? ReadValue(this.textBoxTrendBeta) : null;

			// Despite its name, this holds the seasonal check box state.
			var trendChecked = this.checkBoxSeasonal.Checked;
			this.holtWintersFittingModel.UseSeasonal = trendChecked;

			if (trendChecked)
			{
				this.holtWintersFittingModel.SeasonalModelType = this.seasonalTypeComboBox.SelectedIndex == 0 ? HoltWintersSeasonalModelType.Additive : HoltWintersSeasonalModelType.Multiplicative;
				// Inside this branch the seasonal box is checked, so the value is always read from
				// textBoxSeasonal.
				this.holtWintersFittingModel.Seasonal = this.checkBoxSeasonal.Checked ? ReadValue(this.textBoxSeasonal) : null;

				var isAutomaticFrequency = this.radioButtonAutomaticFromPlot.Checked;
				this.holtWintersFittingModel.AutomaticFrequency = isAutomaticFrequency;

				// In automatic mode the stored expression is kept unchanged, so switching back to
				// specified still has it.
				if (!isAutomaticFrequency)
					this.holtWintersFittingModel.FrequencyExpression = this.frequencyTextBox.Text;
			}

			this.holtWintersFittingModel.TimePointsAheadExpression = this.textBoxTimePointsAhead.Text;
			// Value throws InvalidOperationException if the confidence text does not parse, so
			// callers should apply only when SettingsValid is true.
			this.holtWintersFittingModel.ConfidenceLevel = ReadValue(this.textBoxConfidenceLevel).Value;
			this.holtWintersFittingModel.AllowEmptyValueReplacement = allowEmptyValuesCheckBox.Checked;
		}

		/// <summary>
		/// Returns a fixed help keyword for this panel.
		/// </summary>
		public string GetHelpKeyword()
		{
			return "100143";
		}

		/// <summary>
		/// A null value clears the box; otherwise it is formatted with numberFormatString in the
		/// current localization culture.
		/// </summary>
		private static void UpdateTextBox(TextBox textBox, double? value)
		{
			textBox.Text = value.HasValue ? value.Value.ToString(numberFormatString, Localization.CurrentCulture) : string.Empty;
		}

		/// <summary>
		/// Accepts only surrounding whitespace and a decimal point, so "-0.5", "1,000" and "1e-3"
		/// all yield null, as does empty text.
		/// </summary>
		private static double? ReadValue(TextBox textBox)
		{
			double x;
			if (!string.IsNullOrEmpty(textBox.Text) && double.TryParse(textBox.Text, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowDecimalPoint, Localization.CurrentCulture, out x))
				return x;

			return null;
		}

		/// <summary>
		/// Opens the same property picker as the time-points button, with the frequency box as the
		/// target.
		/// </summary>
		private void EditFrequencyButton_Click(object sender, EventArgs e)
		{
			this.ShowEditPropertyDialog(frequencyTextBox);
		}

		private void ButtonEditTimePointsAhead_Click(object sender, EventArgs e)
		{
			this.ShowEditPropertyDialog(textBoxTimePointsAhead);
		}

		/// <summary>
		/// Wired only to the automatic button, but CheckedChanged fires on both checking and
		/// unchecking, so it covers switching to specified mode too.
		/// </summary>
		private void RadioButtonAutomaticFromPlot_CheckedChanged(object sender, EventArgs e)
		{
			bool enabled = this.radioButtonAutomaticFromPlot.Checked == false;
			this.frequencyTextBox.Enabled = enabled;
			this.editFrequencyButton.Enabled = enabled;

			CheckAndPropagateValidity();
		}

		/// <summary>
		/// Turning seasonality off disables every seasonal control; the frequency box and button
		/// stay off unless frequency is also set to specified.
		/// </summary>
		private void CheckBoxSeasonalCheckedChanged(object sender, EventArgs e)
		{
			bool enabled = this.checkBoxSeasonal.Checked;
			this.textBoxSeasonal.Enabled = enabled;
			this.seasonalTypeComboBox.Enabled = enabled;
			this.radioButtonAutomaticFromPlot.Enabled = enabled;
			this.radioButtonSpecified.Enabled = enabled;

			var radioButtonFrequencykEnabled = enabled && !this.radioButtonAutomaticFromPlot.Checked;
			this.frequencyTextBox.Enabled = radioButtonFrequencykEnabled;
			this.editFrequencyButton.Enabled = radioButtonFrequencykEnabled;

			CheckAndPropagateValidity();
		}

		private void CheckBoxTrendCheckedChanged(object sender, EventArgs e)
		{
			// The beta box follows the trend check; validation skips beta while trend is
			// unchecked.
			this.textBoxTrendBeta.Enabled = this.checkBoxTrend.Checked;

			CheckAndPropagateValidity();
		}

		/// <summary>
		/// Builds an integer-property adapter from the model context's DataManager and shows it
		/// modally over MainForm.Current; only OK replaces the box text with the chosen property
		/// expression.
		/// </summary>
		private void ShowEditPropertyDialog(TextBox sourceText)
		{
			var adapter = new SelectSingleIntegerPropertyAdapter(this.holtWintersFittingModel.Context.GetService<DataManager>());
			using (var dialog = new SelectSinglePropertyDialog(adapter))
			{
				if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					sourceText.Text = adapter.PropertyExpression;
					CheckAndPropagateValidity();
				}
			}
		}

		/// <summary>
		/// The optional parameters let it serve as the TextChanged handler and as a plain call.
		/// Rules: alpha empty or in (0, 1]; beta and seasonal empty or in [0, 1]; confidence
		/// required in (0, 1). Alpha "0" gives the zero message, "1.5" the invalid one.
		/// </summary>
		private void CheckAndPropagateValidity(object sender = null, EventArgs e = null)
		{
			if (this.isUpdating)
				return;

			bool valid = true;
			// Clears every icon first, so only errors found on this pass remain shown.
			this.errorProvider.Clear();

			double? value = ReadValue(this.textBoxLevelAlpha);
			var levelAlphaValid = string.IsNullOrEmpty(this.textBoxLevelAlpha.Text) || (value.HasValue && value.Value > 0.0 && value.Value <= 1.0);
			valid &= levelAlphaValid;
			if (!levelAlphaValid)
			{
				// Negative padding draws the icon over the right edge of the box instead of beside
				// it.
				this.errorProvider.SetIconPadding(this.textBoxLevelAlpha, -20);
				var message = value.HasValue && value.Value == 0.0 ? Resources.HoltWintersFittingModelControl_ValidationAlphaZero :
					Resources.HoltWintersFittingModelControl_ValidationAlphaInvalid;
				this.errorProvider.SetError(this.textBoxLevelAlpha, message);
			}

			if (this.checkBoxTrend.Checked)
			{
				value = ReadValue(this.textBoxTrendBeta);
				bool trendBetaValid = string.IsNullOrEmpty(this.textBoxTrendBeta.Text) || (value.HasValue && value.Value >= 0.0 && value.Value <= 1.0);
				valid &= trendBetaValid;
				if (!trendBetaValid)
				{
					this.errorProvider.SetIconPadding(this.textBoxTrendBeta, -20);
					this.errorProvider.SetError(this.textBoxTrendBeta, Resources.HoltWintersFittingModelControl_ValidationBeta);
				}
			}

			if (this.checkBoxSeasonal.Checked)
			{
				value = ReadValue(this.textBoxSeasonal);
				bool seasonalValid = string.IsNullOrEmpty(this.textBoxSeasonal.Text) || (value.HasValue && value.Value >= 0.0 && value.Value <= 1.0);
				valid &= seasonalValid;
				if (!seasonalValid)
				{
					this.errorProvider.SetIconPadding(this.textBoxSeasonal, -20);
					this.errorProvider.SetError(this.textBoxSeasonal, Resources.HoltWintersFittingModelControl_ValidationGamme);
				}

				int? frequency;
				if (this.radioButtonAutomaticFromPlot.Checked)
				{
					// In automatic mode the frequency comes from the model; a null result marks
					// the setting invalid on the radio button.
					frequency = this.holtWintersFittingModel.GetAutomaticFrequency();
					var frequencyValid = frequency.HasValue;
					valid &= frequencyValid;

					if (!frequencyValid)
						this.errorProvider.SetError(this.radioButtonAutomaticFromPlot, Resources.HoltWintersFittingModelControl_ValidationAutoFrequency);
				}
				else
				{
					// The expression is written to the model first because
					// GetPreprocessedFrequency evaluates the model's stored expression.
					this.holtWintersFittingModel.FrequencyExpression = this.frequencyTextBox.Text;
					frequency = this.holtWintersFittingModel.GetPreprocessedFrequency();
					var frequencyValid = frequency.HasValue;
					valid &= frequencyValid;

					if (!frequencyValid)
					{
						this.errorProvider.SetIconPadding(this.frequencyTextBox, -20);
						this.errorProvider.SetError(this.frequencyTextBox, Resources.HoltWintersFittingModelControl_ValidationFrquency);
					}
				}
			}

			// Same pattern: the horizon is stored before GetTimePointsAhead evaluates it, and null
			// means invalid.
			this.holtWintersFittingModel.TimePointsAheadExpression = this.textBoxTimePointsAhead.Text;
			int? timePointsAhead = this.holtWintersFittingModel.GetTimePointsAhead();

			var timePointsAheadValid = timePointsAhead.HasValue;
			valid &= timePointsAheadValid;
			if (!timePointsAheadValid)
			{
				this.errorProvider.SetIconPadding(this.textBoxTimePointsAhead, -20);
				string message = Localization.Format(Resources.HoltWintersFittingModelControl_ValidationTimePointsAhead, 10000000);
				this.errorProvider.SetError(this.textBoxTimePointsAhead, message);
			}

			//confidence level
			value = ReadValue(this.textBoxConfidenceLevel);
			// Unlike the smoothing boxes, an empty confidence box is invalid, and both 0 and 1 are
			// excluded.
			bool confidenceLevelValid = value.HasValue && value.Value > 0.0 && value.Value < 1.0;
			valid &= confidenceLevelValid;
			if (!confidenceLevelValid)
			{
				this.errorProvider.SetIconPadding(this.textBoxConfidenceLevel, -20);
				string message = value.HasValue && (value.Value == 0.0) ?
					Resources.HoltWintersFittingModelControl_ValidationConfidenceZero : Resources.HoltWintersFittingModelControl_ValidationConfidenceInvalid;
				this.errorProvider.SetError(this.textBoxConfidenceLevel, message);
			}

			this.OnSettingsValidChanged(valid);
		}

		/// <summary>
		/// Raises the event only when the result flips, so repeated checks with the same outcome
		/// stay silent.
		/// </summary>
		private void OnSettingsValidChanged(bool valid)
		{
			if (this.settingsValid != valid)
			{
				this.settingsValid = valid;
				if (this.SettingsValidChanged != null)
					this.SettingsValidChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		///     Required method for Designer support - do not modify
		///     the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HoltWintersFittingModelControl));
			this.textBoxConfidenceLevel = new System.Windows.Forms.TextBox();
			this.labelConfidenceLevel = new System.Windows.Forms.Label();
			this.labelTimePointsAhead = new System.Windows.Forms.Label();
			this.radioButtonSpecified = new System.Windows.Forms.RadioButton();
			this.radioButtonAutomaticFromPlot = new System.Windows.Forms.RadioButton();
			this.labelFrequency = new System.Windows.Forms.Label();
			this.seasonalTypeComboBox = new System.Windows.Forms.ComboBox();
			this.checkBoxSeasonal = new System.Windows.Forms.CheckBox();
			this.checkBoxTrend = new System.Windows.Forms.CheckBox();
			this.labelLevelAlpha = new System.Windows.Forms.Label();
			this.editFrequencyButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.buttonEditTimePointsAhead = new System.Windows.Forms.Button();
			this.textBoxTimePointsAhead = new Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction();
			this.frequencyTextBox = new Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction();
			this.textBoxSeasonal = new Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction();
			this.textBoxTrendBeta = new Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction();
			this.textBoxLevelAlpha = new Elteno.Dxp.Forms.Components.TextBoxWithUserInstruction();
			this.allowEmptyValuesCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// textBoxConfidenceLevel
			// 
			resources.ApplyResources(this.textBoxConfidenceLevel, "textBoxConfidenceLevel");
			this.textBoxConfidenceLevel.Name = "textBoxConfidenceLevel";
			this.textBoxConfidenceLevel.TextChanged += new System.EventHandler(this.CheckAndPropagateValidity);
			// 
			// labelConfidenceLevel
			// 
			resources.ApplyResources(this.labelConfidenceLevel, "labelConfidenceLevel");
			this.labelConfidenceLevel.Name = "labelConfidenceLevel";
			// 
			// labelTimePointsAhead
			// 
			resources.ApplyResources(this.labelTimePointsAhead, "labelTimePointsAhead");
			this.labelTimePointsAhead.Name = "labelTimePointsAhead";
			// 
			// radioButtonSpecified
			// 
			resources.ApplyResources(this.radioButtonSpecified, "radioButtonSpecified");
			this.radioButtonSpecified.Name = "radioButtonSpecified";
			this.radioButtonSpecified.TabStop = true;
			this.radioButtonSpecified.UseVisualStyleBackColor = true;
			// 
			// radioButtonAutomaticFromPlot
			// 
			resources.ApplyResources(this.radioButtonAutomaticFromPlot, "radioButtonAutomaticFromPlot");
			this.radioButtonAutomaticFromPlot.Name = "radioButtonAutomaticFromPlot";
			this.radioButtonAutomaticFromPlot.TabStop = true;
			this.radioButtonAutomaticFromPlot.UseVisualStyleBackColor = true;
			this.radioButtonAutomaticFromPlot.CheckedChanged += new System.EventHandler(this.RadioButtonAutomaticFromPlot_CheckedChanged);
			// 
			// labelFrequency
			// 
			resources.ApplyResources(this.labelFrequency, "labelFrequency");
			this.labelFrequency.Name = "labelFrequency";
			// 
			// seasonalTypeComboBox
			// 
			resources.ApplyResources(this.seasonalTypeComboBox, "seasonalTypeComboBox");
			this.seasonalTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.seasonalTypeComboBox.FormattingEnabled = true;
			this.seasonalTypeComboBox.Items.AddRange(new object[] {
            resources.GetString("seasonalTypeComboBox.Items"),
            resources.GetString("seasonalTypeComboBox.Items1")});
			this.seasonalTypeComboBox.Name = "seasonalTypeComboBox";
			// 
			// checkBoxSeasonal
			// 
			resources.ApplyResources(this.checkBoxSeasonal, "checkBoxSeasonal");
			this.checkBoxSeasonal.Name = "checkBoxSeasonal";
			this.checkBoxSeasonal.UseVisualStyleBackColor = true;
			this.checkBoxSeasonal.CheckedChanged += new System.EventHandler(this.CheckBoxSeasonalCheckedChanged);
			// 
			// checkBoxTrend
			// 
			resources.ApplyResources(this.checkBoxTrend, "checkBoxTrend");
			this.checkBoxTrend.Name = "checkBoxTrend";
			this.checkBoxTrend.UseVisualStyleBackColor = true;
			this.checkBoxTrend.CheckedChanged += new System.EventHandler(this.CheckBoxTrendCheckedChanged);
			// 
			// labelLevelAlpha
			// 
			resources.ApplyResources(this.labelLevelAlpha, "labelLevelAlpha");
			this.labelLevelAlpha.Name = "labelLevelAlpha";
			// 
			// editFrequencyButton
			// 
			resources.ApplyResources(this.editFrequencyButton, "editFrequencyButton");
			this.editFrequencyButton.Name = "editFrequencyButton";
			this.editFrequencyButton.UseVisualStyleBackColor = true;
			this.editFrequencyButton.Click += new System.EventHandler(this.EditFrequencyButton_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// buttonEditTimePointsAhead
			// 
			resources.ApplyResources(this.buttonEditTimePointsAhead, "buttonEditTimePointsAhead");
			this.buttonEditTimePointsAhead.Name = "buttonEditTimePointsAhead";
			this.buttonEditTimePointsAhead.UseVisualStyleBackColor = true;
			this.buttonEditTimePointsAhead.Click += new System.EventHandler(this.ButtonEditTimePointsAhead_Click);
			// 
			// textBoxTimePointsAhead
			// 
			resources.ApplyResources(this.textBoxTimePointsAhead, "textBoxTimePointsAhead");
			this.textBoxTimePointsAhead.ForeColor = System.Drawing.Color.Black;
			this.textBoxTimePointsAhead.Name = "textBoxTimePointsAhead";
			this.textBoxTimePointsAhead.TextChanged += new System.EventHandler(this.CheckAndPropagateValidity);
			// 
			// frequencyTextBox
			// 
			resources.ApplyResources(this.frequencyTextBox, "frequencyTextBox");
			this.frequencyTextBox.ForeColor = System.Drawing.Color.Black;
			this.frequencyTextBox.Name = "frequencyTextBox";
			this.frequencyTextBox.TextChanged += new System.EventHandler(this.CheckAndPropagateValidity);
			// 
			// textBoxSeasonal
			// 
			resources.ApplyResources(this.textBoxSeasonal, "textBoxSeasonal");
			this.textBoxSeasonal.ForeColor = System.Drawing.Color.Black;
			this.textBoxSeasonal.Name = "textBoxSeasonal";
			this.textBoxSeasonal.TextChanged += new System.EventHandler(this.CheckAndPropagateValidity);
			// 
			// textBoxTrendBeta
			// 
			resources.ApplyResources(this.textBoxTrendBeta, "textBoxTrendBeta");
			this.textBoxTrendBeta.ForeColor = System.Drawing.Color.Black;
			this.textBoxTrendBeta.Name = "textBoxTrendBeta";
			this.textBoxTrendBeta.TextChanged += new System.EventHandler(this.CheckAndPropagateValidity);
			// 
			// textBoxLevelAlpha
			// 
			resources.ApplyResources(this.textBoxLevelAlpha, "textBoxLevelAlpha");
			this.textBoxLevelAlpha.ForeColor = System.Drawing.Color.Black;
			this.textBoxLevelAlpha.Name = "textBoxLevelAlpha";
			this.textBoxLevelAlpha.TextChanged += new System.EventHandler(this.CheckAndPropagateValidity);
			// 
			// allowEmptyValuesCheckBox
			// 
			resources.ApplyResources(this.allowEmptyValuesCheckBox, "allowEmptyValuesCheckBox");
			this.allowEmptyValuesCheckBox.Checked = true;
			this.allowEmptyValuesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.allowEmptyValuesCheckBox.Name = "allowEmptyValuesCheckBox";
			this.allowEmptyValuesCheckBox.UseVisualStyleBackColor = true;
			// 
			// HoltWintersFittingModelControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.allowEmptyValuesCheckBox);
			this.Controls.Add(this.textBoxTimePointsAhead);
			this.Controls.Add(this.buttonEditTimePointsAhead);
			this.Controls.Add(this.editFrequencyButton);
			this.Controls.Add(this.textBoxConfidenceLevel);
			this.Controls.Add(this.labelConfidenceLevel);
			this.Controls.Add(this.labelTimePointsAhead);
			this.Controls.Add(this.frequencyTextBox);
			this.Controls.Add(this.radioButtonSpecified);
			this.Controls.Add(this.radioButtonAutomaticFromPlot);
			this.Controls.Add(this.labelFrequency);
			this.Controls.Add(this.seasonalTypeComboBox);
			this.Controls.Add(this.checkBoxSeasonal);
			this.Controls.Add(this.checkBoxTrend);
			this.Controls.Add(this.textBoxSeasonal);
			this.Controls.Add(this.textBoxTrendBeta);
			this.Controls.Add(this.textBoxLevelAlpha);
			this.Controls.Add(this.labelLevelAlpha);
			this.Name = "HoltWintersFittingModelControl";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
