using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Range = Elteno.Dxp.Data.Range;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Used to edit map position settings for a map chart
	/// </summary>
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class PositionSettingsDialog : Form
	{
		/// <summary>
		/// Stores the current or default X axis range.
		/// </summary>
		public Range XRange;
		/// <summary>
		/// Stores the current or default Y axis range.
		/// </summary>
		public Range YRange;

		/// <summary>
		/// Stores the X axis range used for imageDefaultButton_Click.
		/// </summary>
		public Range DefaultXRange;
		/// <summary>
		/// Stores the Y axis range used for imageDefaultButton_Click.
		/// </summary>
		public Range DefaultYRange;


		/// <summary>
		/// Indicates whether the current values of the X and Y Axis should be locked so they are not affected by
		/// the default X and Y ranges. The current values are locked if true; otherwise the default values are used.
		/// </summary>
		public bool LockPositionSettings;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private DxpHelpProvider helpProvider1;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private Button imageDefaultButton;
		private Panel imagePanel;
		private Label positionLabel;
		private TextBox yLowTextBox;
		private TextBox xLowTextBox;
		private TextBox xHighTextBox;
		private TextBox yHighTextBox;
		private Label yHighLabel;
		private Label yLowLabel;
		private Label xLowLabel;
		private Label xHighLabel;
		private ErrorProvider errorProvider1;
		private CheckBox lockCheckBox;

		/// <summary>
		/// Creates a new PositionSettingsDialog instance.
		/// </summary>
		public PositionSettingsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new PositionSettingsDialog instance.
		/// </summary>
		/// <param name="xExtent">The X axis range to be displayed</param>
		/// <param name="yExtent">The Y axis range to be displayed</param>
		/// <param name="defaultRanges">The default X and Y ranges</param>
		/// <param name="lockPositionSettings">
		/// Whether current values of X and Y axis should be locked so the are not affected by default ranges.
		/// </param>
		public PositionSettingsDialog(Range xExtent, Range yExtent, List<Range> defaultRanges, bool lockPositionSettings)
		{
			InitializeComponent();

			XRange = xExtent;
			YRange = yExtent;

			// Only a list of exactly two ranges is read, X first and Y second; any other count,
			// including an empty list, leaves both defaults invalid so the reset button changes
			// nothing.
			if (defaultRanges.Count == 2)
			{
				DefaultXRange = defaultRanges[0];
				DefaultYRange = defaultRanges[1];
			}
			else
			{
				DefaultXRange = Range.InvalidRange;
				DefaultYRange = Range.InvalidRange;
			}

			LockPositionSettings = lockPositionSettings;

			// Must run after the ranges and lock flag are assigned, since it copies those fields
			// into the controls.
			UpdateControls();
		}

		/// <summary>
		/// Initializes the controls to their current values.
		/// </summary>
		private void UpdateControls()
		{
			// Initialize X and Y axis text boxes with current range.
			if (XRange.IsValidRange)
			{
				// Invariant culture matches the parsing in okButton_Click, so a value shown here
				// reads back as the same number whatever the user's locale.
				xHighTextBox.Text = XRange.High.ToString(CultureInfo.InvariantCulture);
				xLowTextBox.Text = XRange.Low.ToString(CultureInfo.InvariantCulture);
			}

			if (YRange.IsValidRange)
			{
				yHighTextBox.Text = YRange.High.ToString(CultureInfo.InvariantCulture);
				yLowTextBox.Text = YRange.Low.ToString(CultureInfo.InvariantCulture);
			}

			// Initialize lock checkbox
			lockCheckBox.Checked = LockPositionSettings;
		}


		/// <summary>
		/// Pops up the correct help topic.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">EventArgs</param>
		private void helpButton_Click(object sender, EventArgs e)
		{
			// Show help
			Help.ShowHelp(this, helpProvider1.HelpNamespace, HelpNavigator.TopicId, helpProvider1.GetHelpKeyword(this));
		}

		/// <summary>
		/// Verifies whether the user has typed correct values.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">EventArgs</param>
		private void okButton_Click(object sender, EventArgs e)
		{
			// Validate the values given
			try
			{
				// Get values and set the position.
				var xRangeLow = double.Parse(xLowTextBox.Text, CultureInfo.InvariantCulture);
				// Any failed parse jumps to the catch blocks before XRange or YRange is touched,
				// so the previous ranges survive a bad entry.
				var xRangeHigh = double.Parse(xHighTextBox.Text, CultureInfo.InvariantCulture);
				var yRangeLow = double.Parse(yLowTextBox.Text, CultureInfo.InvariantCulture);
				var yRangeHigh = double.Parse(yHighTextBox.Text, CultureInfo.InvariantCulture);

				// Validates axis values.
				XRange = new Range(xRangeLow, xRangeHigh);
				// Range construction may throw ArgumentException, which is caught below; XRange
				// may already hold the new value when YRange fails.
				YRange = new Range(yRangeLow, yRangeHigh);

				// Set dialog result
				DialogResult = DialogResult.OK;
			}
			catch (ArgumentException)
			{
				// The OK button carries DialogResult.OK, so each failure path must clear it to
				// keep the dialog open.
				ShowNumberMessage();
			}
			catch (FormatException)
			{
				ShowNumberMessage();
			}
			catch (OverflowException)
			{
				ShowNumberMessage();
			}
		}

		/// <summary>
		/// Helper method for popping up a message box about number entering.
		/// </summary>
		private void ShowNumberMessage()
		{
			// Show MessageBox
			MessageBoxUtilities.ShowLocalizedError(this, Resources.PleaseEnterANumber);

			// Reset the dialog result
			DialogResult = DialogResult.None;
		}

		/// <summary>
		/// Reset the position to the default.
		/// </summary>
		/// <param name="sender">
		/// Source of the event.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void imageDefaultButton_Click(object sender, EventArgs e)
		{
			// Initialize X and Y axis text boxes with default range.
			if (DefaultXRange.IsValidRange)
			{
				// An invalid default leaves that axis's text boxes as they are, so the user's
				// entries for it are kept.
				xHighTextBox.Text = DefaultXRange.High.ToString(CultureInfo.InvariantCulture);
				xLowTextBox.Text = DefaultXRange.Low.ToString(CultureInfo.InvariantCulture);
			}
			if (DefaultYRange.IsValidRange)
			{
				yHighTextBox.Text = DefaultYRange.High.ToString(CultureInfo.InvariantCulture);
				yLowTextBox.Text = DefaultYRange.Low.ToString(CultureInfo.InvariantCulture);
			}

			// Clears any error marks set on the text boxes, since they now hold default values.
			errorProvider1.Clear();
		}


		/// <summary>
		/// Changes current setting boolean value.
		/// </summary>
		/// <param name="sender">
		/// Source of the event.
		/// </param>
		/// <param name="e">
		/// Event arguments.
		/// </param>
		private void lockCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The flag follows the check box at once, so Cancel does not undo a change to it;
			// callers should read it only after OK.
			LockPositionSettings = lockCheckBox.Checked;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Only managed components are freed here; components is null when the parameterless
			// path has not built them.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PositionSettingsDialog));
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.helpButton = new Button();
			this.imageDefaultButton = new Button();
			this.imagePanel = new Panel();
			this.positionLabel = new Label();
			this.yLowTextBox = new TextBox();
			this.xLowTextBox = new TextBox();
			this.xHighTextBox = new TextBox();
			this.yHighTextBox = new TextBox();
			this.yHighLabel = new Label();
			this.yLowLabel = new Label();
			this.xLowLabel = new Label();
			this.xHighLabel = new Label();
			this.errorProvider1 = new ErrorProvider(this.components);
			this.helpProvider1 = new DxpHelpProvider();
			this.lockCheckBox = new CheckBox();
			((ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpProvider1.SetHelpKeyword(this.helpButton, Resources.EmptyCellText);
			this.helpButton.Name = "helpButton";
			this.helpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.helpButton_Click);
			// 
			// imageDefaultButton
			// 
			resources.ApplyResources(this.imageDefaultButton, "imageDefaultButton");
			this.imageDefaultButton.Name = "imageDefaultButton";
			this.helpProvider1.SetShowHelp(this.imageDefaultButton, ((bool)(resources.GetObject("imageDefaultButton.ShowHelp"))));
			this.imageDefaultButton.UseVisualStyleBackColor = true;
			this.imageDefaultButton.Click += new EventHandler(this.imageDefaultButton_Click);
			// 
			// imagePanel
			// 
			this.imagePanel.BackgroundImage = Resources.MapImageBackground;
			resources.ApplyResources(this.imagePanel, "imagePanel");
			this.imagePanel.Name = "imagePanel";
			this.helpProvider1.SetShowHelp(this.imagePanel, ((bool)(resources.GetObject("imagePanel.ShowHelp"))));
			// 
			// positionLabel
			// 
			resources.ApplyResources(this.positionLabel, "positionLabel");
			this.positionLabel.Name = "positionLabel";
			this.helpProvider1.SetShowHelp(this.positionLabel, ((bool)(resources.GetObject("positionLabel.ShowHelp"))));
			// 
			// yLowTextBox
			// 
			resources.ApplyResources(this.yLowTextBox, "yLowTextBox");
			this.yLowTextBox.Name = "yLowTextBox";
			this.helpProvider1.SetShowHelp(this.yLowTextBox, ((bool)(resources.GetObject("yLowTextBox.ShowHelp"))));
			// 
			// xLowTextBox
			// 
			resources.ApplyResources(this.xLowTextBox, "xLowTextBox");
			this.xLowTextBox.Name = "xLowTextBox";
			this.helpProvider1.SetShowHelp(this.xLowTextBox, ((bool)(resources.GetObject("xLowTextBox.ShowHelp"))));
			// 
			// xHighTextBox
			// 
			resources.ApplyResources(this.xHighTextBox, "xHighTextBox");
			this.xHighTextBox.Name = "xHighTextBox";
			this.helpProvider1.SetShowHelp(this.xHighTextBox, ((bool)(resources.GetObject("xHighTextBox.ShowHelp"))));
			// 
			// yHighTextBox
			// 
			resources.ApplyResources(this.yHighTextBox, "yHighTextBox");
			this.yHighTextBox.Name = "yHighTextBox";
			this.helpProvider1.SetShowHelp(this.yHighTextBox, ((bool)(resources.GetObject("yHighTextBox.ShowHelp"))));
			// 
			// yHighLabel
			// 
			resources.ApplyResources(this.yHighLabel, "yHighLabel");
			this.yHighLabel.Name = "yHighLabel";
			this.helpProvider1.SetShowHelp(this.yHighLabel, ((bool)(resources.GetObject("yHighLabel.ShowHelp"))));
			// 
			// yLowLabel
			// 
			resources.ApplyResources(this.yLowLabel, "yLowLabel");
			this.yLowLabel.Name = "yLowLabel";
			this.helpProvider1.SetShowHelp(this.yLowLabel, ((bool)(resources.GetObject("yLowLabel.ShowHelp"))));
			// 
			// xLowLabel
			// 
			resources.ApplyResources(this.xLowLabel, "xLowLabel");
			this.xLowLabel.Name = "xLowLabel";
			this.helpProvider1.SetShowHelp(this.xLowLabel, ((bool)(resources.GetObject("xLowLabel.ShowHelp"))));
			// 
			// xHighLabel
			// 
			resources.ApplyResources(this.xHighLabel, "xHighLabel");
			this.xHighLabel.Name = "xHighLabel";
			this.helpProvider1.SetShowHelp(this.xHighLabel, ((bool)(resources.GetObject("xHighLabel.ShowHelp"))));
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// lockCheckBox
			// 
			resources.ApplyResources(this.lockCheckBox, "lockCheckBox");
			this.lockCheckBox.Name = "lockCheckBox";
			this.lockCheckBox.UseVisualStyleBackColor = true;
			this.lockCheckBox.CheckedChanged += new EventHandler(this.lockCheckBox_CheckedChanged);
			// 
			// PositionSettingsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.lockCheckBox);
			this.Controls.Add(this.imageDefaultButton);
			this.Controls.Add(this.imagePanel);
			this.Controls.Add(this.positionLabel);
			this.Controls.Add(this.yLowTextBox);
			this.Controls.Add(this.xLowTextBox);
			this.Controls.Add(this.xHighTextBox);
			this.Controls.Add(this.yHighTextBox);
			this.Controls.Add(this.yHighLabel);
			this.Controls.Add(this.yLowLabel);
			this.Controls.Add(this.xLowLabel);
			this.Controls.Add(this.xHighLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PositionSettingsDialog";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowInTaskbar = false;
			((ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
