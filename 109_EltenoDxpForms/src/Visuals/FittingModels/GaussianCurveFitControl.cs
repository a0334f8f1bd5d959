/*
 * Edits the three parameters of a Gaussian fitting model (position, width and amplitude), each
 * either fixed to a typed number or left computed. A computed parameter shows a grayed placeholder
 * resource string. The model constructor copies the model's values into private fields and fills
 * each text box. WinForms Validating events parse the text back into those fields and set one
 * validity flag per parameter. PropagateValidity combines the flags and raises
 * SettingsValidChanged when the result flips. The model changes only when the host calls
 * ApplyChanges.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	/// <summary>
	/// A Gaussian curve-fitting settings control. It allows the user to configure
	/// the Gaussian settings.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GaussianCurveFitControl : UserControl, IDxpHelpProvider, ISettingsControl
	{
		/// <summary>
		/// Set only by the model constructor; read by Load and ApplyChanges.
		/// </summary>
		private readonly GaussianFittingModel model;
		private readonly RealNumberFormatter formatter;
		/// <summary>
		/// Cached AND of the three per-parameter flags; starts true to match them, so the first
		/// event can only report a change to false.
		/// </summary>
		private bool settingsValid = true;
		/// <summary>
		/// Set by Load when some parameter is fixed, and by the first placeholder entry into the
		/// position box; decides whether entering that box selects or clears the placeholder.
		/// </summary>
		private bool foundFocus = false;
		/// <summary>
		/// Working values, overwritten only by a successful parse, so an invalid entry leaves the
		/// last accepted number in place.
		/// </summary>
		private double position;
		private double width = 1.0;
		private double amplitude = 1.0;
		/// <summary>
		/// One flag per box, combined by PropagateValidity.
		/// </summary>
		private bool positionIsValid = true;
		private bool widthIsValid = true;
		private bool amplitudeIsValid = true;

		private IContainer components;
		private Label amplitudeVariableLabel;
		private TextBox amplitudeValueTextBox;
		private Label widthVariableLabel;
		private TextBox widthValueTextBox;
		private Label positionVariableLabel;
		private TextBox positionValueTextBox;
		private Label fixedParametersHeadingLabel;
		private ErrorProvider errorProvider1;
		private DxpHelpProvider helpProvider;
		private ToolTip toolTip1;

		/// <summary>
		/// Initializes a new UI for a Gaussian curve fit settings editor.
		/// </summary>
		public GaussianCurveFitControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new UI based on the given settings for a Gaussian fit.
		/// </summary>
		/// <param name="model">The Gaussian model settings.</param>
		public GaussianCurveFitControl(GaussianFittingModel model)
			: this()
		{
			this.formatter = new RealNumberFormatter();

			this.model = model;
			// Copies are edited instead of the model, so cancelling without ApplyChanges leaves
			// the model untouched.
			this.position = this.model.Position;
			this.width = this.model.Width;
			this.amplitude = this.model.Amplitude;

			if (this.model.PositionIsFixed)
			{
				this.positionValueTextBox.Text = this.formatter.Format(this.position);
			}
			else
			{
				// The placeholder text itself marks a computed parameter, since ApplyChanges
				// compares each box's text against this same string.
				this.positionValueTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
				this.positionValueTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			}

			if (this.model.WidthIsFixed)
			{
				this.widthValueTextBox.Text = this.formatter.Format(this.width);
			}
			else
			{
				this.widthValueTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
				this.widthValueTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			}

			if (this.model.AmplitudeIsFixed)
			{
				this.amplitudeValueTextBox.Text = this.formatter.Format(this.amplitude);
			}
			else
			{
				this.amplitudeValueTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
				this.amplitudeValueTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			}
		}

		/// <summary>
		/// Occurs if settings validity has changed.
		/// </summary>
		public event EventHandler SettingsValidChanged;

		/// <summary>
		/// Gets whether the currently entered user data is valid.
		/// </summary>
		public bool SettingsValid
		{
			get
			{ return this.settingsValid; }
		}

		/// <summary>
		/// Applies any changes to the model.
		/// </summary>
		public void ApplyChanges()
		{
			// A parameter counts as fixed exactly when its text differs from the placeholder;
			// Validated turns blank text back into the placeholder, so clearing a box makes the
			// parameter computed.
			this.model.PositionIsFixed = this.positionValueTextBox.Text != Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			this.model.WidthIsFixed = this.widthValueTextBox.Text != Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			this.model.AmplitudeIsFixed = this.amplitudeValueTextBox.Text != Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;

			// Values of computed parameters are left as they are in the model.
			if (this.model.PositionIsFixed)
			{
				this.model.Position = this.position;
			}

			if (this.model.WidthIsFixed)
			{
				this.model.Width = this.width;
			}

			if (this.model.AmplitudeIsFixed)
			{
				this.model.Amplitude = this.amplitude;
			}
		}

		/// <summary>
		/// Gets the help keyword for this control.
		/// </summary>
		/// <returns>A help keyword.</returns>
		public string GetHelpKeyword()
		{
			return this.helpProvider.GetHelpKeyword(this);
		}

		#region Event handlers
		/// <summary>
		/// Chooses the first fixed parameter in position, width, amplitude order. Position gets no
		/// ActiveControl here, only the flag. If none is fixed, foundFocus stays false.
		/// </summary>
		private void GaussianCurveFitControl_Load(object sender, EventArgs e)
		{
			if (this.model.PositionIsFixed)
			{
				this.foundFocus = true;
			}
			else if (this.model.WidthIsFixed)
			{
				this.ActiveControl = this.widthValueTextBox;
				this.foundFocus = true;
			}
			else if (this.model.AmplitudeIsFixed)
			{
				this.ActiveControl = this.amplitudeValueTextBox;
				this.foundFocus = true;
			}
		}

		private void PositionValueTextBox_Enter(object sender, EventArgs e)
		{
			// Entering switches the text from the gray placeholder color to normal.
			this.positionValueTextBox.ForeColor = System.Drawing.SystemColors.WindowText;

			if (this.positionValueTextBox.Text == Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable)
			{
				// The first time the placeholder is entered with no fixed box focused, it is
				// selected so typing replaces it; on later entries it is cleared.
				if (!this.foundFocus)
				{
					this.positionValueTextBox.SelectAll();
					this.foundFocus = true;
				}
				else
				{
					this.positionValueTextBox.Text = string.Empty;
				}
			}
		}

		private void PositionValueTextBox_TextChanged(object sender, EventArgs e)
		{
			// Re-checks while typing only when an error is already shown, so an error clears as
			// soon as the text becomes valid but no new error appears mid-typing.
			if (!string.IsNullOrEmpty(this.errorProvider1.GetError(this.positionValueTextBox)))
			{
				this.CheckPositionTextValidity();
			}
		}

		/// <summary>
		/// e.Cancel is never set, so focus can leave an invalid box; the error icon and
		/// SettingsValid report the problem instead.
		/// </summary>
		private void PositionValueTextBox_Validating(object sender, CancelEventArgs e)
		{
			this.CheckPositionTextValidity();
		}

		private void PositionValueTextBox_Validated(object sender, EventArgs e)
		{
			// Empty or whitespace-only text goes back to the gray placeholder, meaning computed.
			if (this.positionValueTextBox.Text.Trim().Length == 0)
			{
				this.positionValueTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
				this.positionValueTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			}
		}

		private void WidthValueTextBox_Enter(object sender, EventArgs e)
		{
			this.widthValueTextBox.ForeColor = System.Drawing.SystemColors.WindowText;

			if (this.widthValueTextBox.Text == Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable)
			{
				// Unlike position, width clears the placeholder on every entry, with no selection
				// step.
				this.widthValueTextBox.Text = string.Empty;
			}
		}

		private void WidthValueTextBox_TextChanged(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(this.errorProvider1.GetError(this.widthValueTextBox)))
			{
				this.CheckWidthTextValidity();
			}
		}

		private void WidthValueTextBox_Validating(object sender, CancelEventArgs e)
		{
			this.CheckWidthTextValidity();
		}

		private void WidthValueTextBox_Validated(object sender, EventArgs e)
		{
			if (this.widthValueTextBox.Text.Trim().Length == 0)
			{
				this.widthValueTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
				this.widthValueTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			}
		}

		private void AmplitueValueTextBox_Enter(object sender, EventArgs e)
		{
			this.amplitudeValueTextBox.ForeColor = System.Drawing.SystemColors.WindowText;

			if (this.amplitudeValueTextBox.Text == Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable)
			{
				this.amplitudeValueTextBox.Text = string.Empty;
			}
		}

		private void AmplitueValueTextBox_TextChanged(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(this.errorProvider1.GetError(this.amplitudeValueTextBox)))
			{
				this.CheckAmplitudeTextValidity();
			}
		}

		private void AmplitueValueTextBox_Validating(object sender, CancelEventArgs e)
		{
			this.CheckAmplitudeTextValidity();
		}

		private void AmplitueValueTextBox_Validated(object sender, EventArgs e)
		{
			if (this.amplitudeValueTextBox.Text.Trim().Length == 0)
			{
				this.amplitudeValueTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
				this.amplitudeValueTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable;
			}
		}
		#endregion

		/// <summary>
		/// Clears any old error first, so only the current text decides the icon. Empty or
		/// placeholder text is valid because it means computed; any parsed number is accepted for
		/// position.
		/// </summary>
		private void CheckPositionTextValidity()
		{
			errorProvider1.SetError(positionValueTextBox, string.Empty);
			string stringValue = this.positionValueTextBox.Text.Trim();

			if ((stringValue.Length == 0) ||
				(stringValue == Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable))
			{
				this.positionIsValid = true;
			}
			else
			{
				object test;

				if (!this.formatter.TryParse(stringValue, out test))
				{
					this.positionIsValid = false;
				}
				else
				{
					// The cast relies on the formatter yielding a boxed double.
					this.position = (double)test;
					this.positionIsValid = true;
				}
			}

			if (!this.positionIsValid)
			{
				errorProvider1.SetError(positionValueTextBox, Elteno.Dxp.Forms.Properties.Resources.GaussianPositionParseError);
			}

			this.PropagateValidity();
		}

		private void CheckWidthTextValidity()
		{
			errorProvider1.SetError(widthValueTextBox, string.Empty);
			string stringValue = this.widthValueTextBox.Text.Trim();

			if ((stringValue.Length == 0) ||
				(stringValue == Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable))
			{
				this.widthIsValid = true;
			}
			else
			{
				object test;

				if (!this.formatter.TryParse(stringValue, out test))
				{
					this.widthIsValid = false;
				}
				else
				{
					// Width must be strictly positive: "0" and "-1" are rejected, and "0.5" is
					// stored.
					if ((double)test <= 0.0)
					{
						this.widthIsValid = false;
					}
					else
					{
						this.width = (double)test;
						this.widthIsValid = true;
					}
				}
			}

			if (!this.widthIsValid)
			{
				errorProvider1.SetError(widthValueTextBox, Elteno.Dxp.Forms.Properties.Resources.GaussianWidthParseError);
			}

			this.PropagateValidity();
		}

		private void CheckAmplitudeTextValidity()
		{
			errorProvider1.SetError(amplitudeValueTextBox, string.Empty);
			string stringValue = this.amplitudeValueTextBox.Text.Trim();

			if ((stringValue.Length == 0) ||
				(stringValue == Elteno.Dxp.Forms.Properties.Resources.GaussianComputedVariable))
			{
				this.amplitudeIsValid = true;
			}
			else
			{
				object test;

				if (!this.formatter.TryParse(stringValue, out test))
				{
					this.amplitudeIsValid = false;
				}
				else
				{
					// Amplitude may be negative but not zero: "-3" is stored, and "0" is rejected.
					if ((double)test == 0.0)
					{
						this.amplitudeIsValid = false;
					}
					else
					{
						this.amplitude = (double)test;
						this.amplitudeIsValid = true;
					}
				}
			}

			if (!this.amplitudeIsValid)
			{
				errorProvider1.SetError(amplitudeValueTextBox, Elteno.Dxp.Forms.Properties.Resources.GaussianAmplitudeParseError);
			}

			this.PropagateValidity();
		}

		/// <summary>
		/// Raises the event only on transitions. Example: a bad width makes the result false and
		/// fires once; a bad amplitude after that keeps it false and fires nothing; fixing both
		/// returns it to true and fires again.
		/// </summary>
		private void PropagateValidity()
		{
			bool newValidity = this.positionIsValid && this.widthIsValid && this.amplitudeIsValid;

			if (this.settingsValid != newValidity)
			{
				this.settingsValid = newValidity;

				if (this.SettingsValidChanged != null)
				{
					this.SettingsValidChanged(this, EventArgs.Empty);
				}
			}
		}

		private void GaussianCurveFitControl_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			// Opens the help file named by the help provider, at the topic given by this control's
			// keyword.
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components owns errorProvider1 and toolTip1, so disposing it releases both.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Creates the child controls, applies localized resources and wires the Enter,
		/// TextChanged, Validating and Validated handlers for each box plus Load and HelpRequested.
		/// The model constructor runs after this, so the text boxes already exist when it fills
		/// them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GaussianCurveFitControl));
			this.amplitudeVariableLabel = new System.Windows.Forms.Label();
			this.amplitudeValueTextBox = new System.Windows.Forms.TextBox();
			this.widthVariableLabel = new System.Windows.Forms.Label();
			this.widthValueTextBox = new System.Windows.Forms.TextBox();
			this.positionVariableLabel = new System.Windows.Forms.Label();
			this.positionValueTextBox = new System.Windows.Forms.TextBox();
			this.fixedParametersHeadingLabel = new System.Windows.Forms.Label();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.helpProvider = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			//
			// amplitudeVariableLabel
			//
			resources.ApplyResources(this.amplitudeVariableLabel, "amplitudeVariableLabel");
			this.amplitudeVariableLabel.Name = "amplitudeVariableLabel";
			this.helpProvider.SetShowHelp(this.amplitudeVariableLabel, ((bool)(resources.GetObject("amplitudeVariableLabel.ShowHelp"))));
			//
			// amplitudeValueTextBox
			//
			resources.ApplyResources(this.amplitudeValueTextBox, "amplitudeValueTextBox");
			this.errorProvider1.SetIconPadding(this.amplitudeValueTextBox, ((int)(resources.GetObject("amplitudeValueTextBox.IconPadding"))));
			this.amplitudeValueTextBox.Name = "amplitudeValueTextBox";
			this.helpProvider.SetShowHelp(this.amplitudeValueTextBox, ((bool)(resources.GetObject("amplitudeValueTextBox.ShowHelp"))));
			this.toolTip1.SetToolTip(this.amplitudeValueTextBox, resources.GetString("amplitudeValueTextBox.ToolTip"));
			this.amplitudeValueTextBox.TextChanged += new System.EventHandler(this.AmplitueValueTextBox_TextChanged);
			this.amplitudeValueTextBox.Validated += new System.EventHandler(this.AmplitueValueTextBox_Validated);
			this.amplitudeValueTextBox.Enter += new System.EventHandler(this.AmplitueValueTextBox_Enter);
			this.amplitudeValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.AmplitueValueTextBox_Validating);
			//
			// widthVariableLabel
			//
			resources.ApplyResources(this.widthVariableLabel, "widthVariableLabel");
			this.widthVariableLabel.Name = "widthVariableLabel";
			this.helpProvider.SetShowHelp(this.widthVariableLabel, ((bool)(resources.GetObject("widthVariableLabel.ShowHelp"))));
			//
			// widthValueTextBox
			//
			resources.ApplyResources(this.widthValueTextBox, "widthValueTextBox");
			this.errorProvider1.SetIconPadding(this.widthValueTextBox, ((int)(resources.GetObject("widthValueTextBox.IconPadding"))));
			this.widthValueTextBox.Name = "widthValueTextBox";
			this.helpProvider.SetShowHelp(this.widthValueTextBox, ((bool)(resources.GetObject("widthValueTextBox.ShowHelp"))));
			this.toolTip1.SetToolTip(this.widthValueTextBox, resources.GetString("widthValueTextBox.ToolTip"));
			this.widthValueTextBox.TextChanged += new System.EventHandler(this.WidthValueTextBox_TextChanged);
			this.widthValueTextBox.Validated += new System.EventHandler(this.WidthValueTextBox_Validated);
			this.widthValueTextBox.Enter += new System.EventHandler(this.WidthValueTextBox_Enter);
			this.widthValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.WidthValueTextBox_Validating);
			//
			// positionVariableLabel
			//
			resources.ApplyResources(this.positionVariableLabel, "positionVariableLabel");
			this.positionVariableLabel.Name = "positionVariableLabel";
			this.helpProvider.SetShowHelp(this.positionVariableLabel, ((bool)(resources.GetObject("positionVariableLabel.ShowHelp"))));
			//
			// positionValueTextBox
			//
			resources.ApplyResources(this.positionValueTextBox, "positionValueTextBox");
			this.errorProvider1.SetIconPadding(this.positionValueTextBox, ((int)(resources.GetObject("positionValueTextBox.IconPadding"))));
			this.positionValueTextBox.Name = "positionValueTextBox";
			this.helpProvider.SetShowHelp(this.positionValueTextBox, ((bool)(resources.GetObject("positionValueTextBox.ShowHelp"))));
			this.toolTip1.SetToolTip(this.positionValueTextBox, resources.GetString("positionValueTextBox.ToolTip"));
			this.positionValueTextBox.TextChanged += new System.EventHandler(this.PositionValueTextBox_TextChanged);
			this.positionValueTextBox.Validated += new System.EventHandler(this.PositionValueTextBox_Validated);
			this.positionValueTextBox.Enter += new System.EventHandler(this.PositionValueTextBox_Enter);
			this.positionValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.PositionValueTextBox_Validating);
			//
			// fixedParametersHeadingLabel
			//
			resources.ApplyResources(this.fixedParametersHeadingLabel, "fixedParametersHeadingLabel");
			this.fixedParametersHeadingLabel.Name = "fixedParametersHeadingLabel";
			this.helpProvider.SetShowHelp(this.fixedParametersHeadingLabel, ((bool)(resources.GetObject("fixedParametersHeadingLabel.ShowHelp"))));
			//
			// errorProvider1
			//
			this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			//
			// toolTip1
			//
			this.toolTip1.AutoPopDelay = 10000;
			this.toolTip1.InitialDelay = 500;
			this.toolTip1.ReshowDelay = 100;
			//
			// helpProvider
			//
			resources.ApplyResources(this.helpProvider, "helpProvider");
			//
			// GaussianCurveFitControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.fixedParametersHeadingLabel);
			this.Controls.Add(this.amplitudeVariableLabel);
			this.Controls.Add(this.amplitudeValueTextBox);
			this.Controls.Add(this.widthVariableLabel);
			this.Controls.Add(this.widthValueTextBox);
			this.Controls.Add(this.positionVariableLabel);
			this.Controls.Add(this.positionValueTextBox);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Name = "GaussianCurveFitControl";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.Load += new System.EventHandler(this.GaussianCurveFitControl_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.GaussianCurveFitControl_HelpRequested);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
