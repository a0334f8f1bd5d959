/*
 * Provides a dialog where the user chooses how an on-demand parameter gets its input. It picks
 * among typed values, a typed range, values from a column, or a range from a column. The
 * constructor initializes the controls and lists the applicable ones in inputSourceComboBox, whose
 * selected item is the current input control. The selection handler shows only that control.
 * ParameterValue reads from the current control; setting it offers the value to each listed
 * control in order. OK validates the current control before closing.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	[DoNotUseOutsideAssembly]
	internal class OnDemandDefineInputDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private Button okButton;
		private Button cancelButton;
		private Label selectedParameterLabel;
		private TextBox selectedParameterTextBox;
		private Label inputSourceLabel;
		private ComboBox inputSourceComboBox;
		private OnDemandColumnInputControl valuesFromColumnInputControl;
		private DxpHelpProvider helpProvider;
		private Button helpButton;
		private OnDemandColumnInputControl rangeFromColumnInputControl;
		private OnDemandValueInputControl valueInputControl;
		private OnDemandRangeInputControl rangeInputControl;
		private Panel inputControlPanel;

		/// <summary>
		/// Visual Studio Designer use
		/// </summary>
		private OnDemandDefineInputDialog()
		{
			InitializeComponent();
		}

		public OnDemandDefineInputDialog(DataManager dataManager, string displayName, InputControlSettings settings)
		{
			InitializeComponent();
			// Shows the display name followed by the parameter's data type in parentheses.
			this.selectedParameterTextBox.Text = Localization.FormatInvariant("{0} ({1})", displayName, settings.Parameter.DataType);
			// The column-based controls are initialized only when a usable table exists; otherwise
			// they are never added to the list.
			if (CanShowColumnControls(dataManager, settings.ActiveDataTable))
			{
				this.valuesFromColumnInputControl.Initialize(dataManager, false, settings);
				this.rangeFromColumnInputControl.Initialize(dataManager, true, settings);
			}
			this.valueInputControl.Initialize(dataManager, settings);
			this.rangeInputControl.Initialize(dataManager, settings);
			this.inputSourceComboBox.Items.Clear();
			// Filter parameters get all sources, with column-based ones first when allowed.
			// Selecting index 0 fires the handler that makes that entry visible.
			if (settings.Parameter is DataOnDemandFilterParameter)
			{
				if (CanShowColumnControls(dataManager, settings.ActiveDataTable))
				{
					this.inputSourceComboBox.Items.Add(this.valuesFromColumnInputControl);
					this.inputSourceComboBox.Items.Add(this.rangeFromColumnInputControl);
				}
				this.inputSourceComboBox.Items.Add(this.valueInputControl);
				this.inputSourceComboBox.Items.Add(this.rangeInputControl);
				this.inputSourceComboBox.SelectedIndex = 0; // Trigger SelectedIndexChanged
			}
			else
			{
				// Other parameters get at most values-from-column plus typed values. The list is
				// disabled when only typed values remain, and typed values are preselected.
				if (CanShowColumnControls(dataManager, settings.ActiveDataTable))
				{
					this.inputSourceComboBox.Items.Add(this.valuesFromColumnInputControl);
				}
				this.inputSourceComboBox.Items.Add(this.valueInputControl);
				this.inputSourceComboBox.Enabled = this.inputSourceComboBox.Items.Count > 1;
				this.inputSourceComboBox.SelectedItem = this.valueInputControl;
			}
		}

		public DataOnDemandParameterValue ParameterValue
		{
			get
			{
				if (this.CurrentInputControl == null)
				{
					return null;
				}
				return this.CurrentInputControl.ParameterValue;
			}
			set
			{
				// List order sets priority, so column controls try the value before typed ones. If
				// no control accepts it, the selection stays as it was.
				foreach (IOnDemandInputControl control in this.inputSourceComboBox.Items)
				{
					if (control.TrySetParameterValue(value))
					{
						this.CurrentInputControl = control;
						return;
					}
				}
			}
		}

		public IOnDemandInputControl CurrentInputControl
		{
			get
			{
				return this.inputSourceComboBox.SelectedItem as IOnDemandInputControl;
			}
			private set
			{
				this.inputSourceComboBox.SelectedItem = value;
			}
		}

		/// <summary>
		/// Returns false with no DataManager or no tables. It also returns false when there is a
		/// single table and an active table is given. For example, one table with ActiveDataTable
		/// set gives false; one table without it gives true.
		/// </summary>
		private static bool CanShowColumnControls(DataManager dataManager, DataTable dataTableReference)
		{
			if (dataManager == null)
			{
				return false;
			}
			if (dataManager.Tables.Count == 0)
			{
				return false;
			}
			if (dataManager.Tables.Count == 1 && dataTableReference != null)
			{
				// Dependent single table
				return false;
			}
			return true;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			string error = this.CurrentInputControl.ValidateInput();
			if (!string.IsNullOrEmpty(error))
			{
				// None keeps the dialog open even though okButton carries DialogResult.OK.
				this.DialogResult = DialogResult.None;
				MessageBoxUtilities.ShowMessage(this, error);
				return;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void InputSourceComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Every listed control is hidden first, so only the selected one ends up visible.
			foreach (IOnDemandInputControl control in this.inputSourceComboBox.Items)
			{
				control.Visible = false;
			}
			this.CurrentInputControl.Visible = true;
		}

		private void OnDemandDefineInputDialog_Load(object sender, EventArgs e)
		{
			// Falls back to values-from-column when nothing was selected, as with the
			// parameterless constructor.
			if (this.CurrentInputControl == null)
			{
				this.CurrentInputControl = this.valuesFromColumnInputControl;
			}
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandDefineInputDialog));
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.selectedParameterLabel = new Label();
			this.selectedParameterTextBox = new TextBox();
			this.inputSourceLabel = new Label();
			this.inputSourceComboBox = new ComboBox();
			this.helpButton = new Button();
			this.inputControlPanel = new Panel();
			this.rangeInputControl = new OnDemandRangeInputControl();
			this.valueInputControl = new OnDemandValueInputControl();
			this.valuesFromColumnInputControl = new OnDemandColumnInputControl();
			this.rangeFromColumnInputControl = new OnDemandColumnInputControl();
			this.helpProvider = new DxpHelpProvider();
			this.inputControlPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// selectedParameterLabel
			// 
			resources.ApplyResources(this.selectedParameterLabel, "selectedParameterLabel");
			this.selectedParameterLabel.Name = "selectedParameterLabel";
			this.helpProvider.SetShowHelp(this.selectedParameterLabel, ((bool)(resources.GetObject("selectedParameterLabel.ShowHelp"))));
			// 
			// selectedParameterTextBox
			// 
			resources.ApplyResources(this.selectedParameterTextBox, "selectedParameterTextBox");
			this.selectedParameterTextBox.Name = "selectedParameterTextBox";
			this.helpProvider.SetShowHelp(this.selectedParameterTextBox, ((bool)(resources.GetObject("selectedParameterTextBox.ShowHelp"))));
			// 
			// inputSourceLabel
			// 
			resources.ApplyResources(this.inputSourceLabel, "inputSourceLabel");
			this.inputSourceLabel.Name = "inputSourceLabel";
			this.helpProvider.SetShowHelp(this.inputSourceLabel, ((bool)(resources.GetObject("inputSourceLabel.ShowHelp"))));
			// 
			// inputSourceComboBox
			// 
			resources.ApplyResources(this.inputSourceComboBox, "inputSourceComboBox");
			this.inputSourceComboBox.DisplayMember = "DisplayName";
			this.inputSourceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.inputSourceComboBox.FormattingEnabled = true;
			this.inputSourceComboBox.Name = "inputSourceComboBox";
			this.helpProvider.SetShowHelp(this.inputSourceComboBox, ((bool)(resources.GetObject("inputSourceComboBox.ShowHelp"))));
			this.inputSourceComboBox.SelectedIndexChanged += new EventHandler(this.InputSourceComboBox_SelectedIndexChanged);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButton_Click);
			// 
			// inputControlPanel
			// 
			resources.ApplyResources(this.inputControlPanel, "inputControlPanel");
			this.inputControlPanel.Controls.Add(this.rangeInputControl);
			this.inputControlPanel.Controls.Add(this.valueInputControl);
			this.inputControlPanel.Controls.Add(this.valuesFromColumnInputControl);
			this.inputControlPanel.Controls.Add(this.rangeFromColumnInputControl);
			this.inputControlPanel.Name = "inputControlPanel";
			this.helpProvider.SetShowHelp(this.inputControlPanel, ((bool)(resources.GetObject("inputControlPanel.ShowHelp"))));
			// 
			// rangeInputControl
			// 
			resources.ApplyResources(this.rangeInputControl, "rangeInputControl");
			this.rangeInputControl.Name = "rangeInputControl";
			this.helpProvider.SetShowHelp(this.rangeInputControl, ((bool)(resources.GetObject("rangeInputControl.ShowHelp"))));
			// 
			// valueInputControl
			// 
			resources.ApplyResources(this.valueInputControl, "valueInputControl");
			this.valueInputControl.Name = "valueInputControl";
			this.helpProvider.SetShowHelp(this.valueInputControl, ((bool)(resources.GetObject("valueInputControl.ShowHelp"))));
			// 
			// valuesFromColumnInputControl
			// 
			resources.ApplyResources(this.valuesFromColumnInputControl, "valuesFromColumnInputControl");
			this.valuesFromColumnInputControl.Name = "valuesFromColumnInputControl";
			this.helpProvider.SetShowHelp(this.valuesFromColumnInputControl, ((bool)(resources.GetObject("valuesFromColumnInputControl.ShowHelp"))));
			// 
			// rangeFromColumnInputControl
			// 
			resources.ApplyResources(this.rangeFromColumnInputControl, "rangeFromColumnInputControl");
			this.rangeFromColumnInputControl.Name = "rangeFromColumnInputControl";
			this.helpProvider.SetShowHelp(this.rangeFromColumnInputControl, ((bool)(resources.GetObject("rangeFromColumnInputControl.ShowHelp"))));
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// OnDemandDefineInputDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.inputControlPanel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.inputSourceComboBox);
			this.Controls.Add(this.inputSourceLabel);
			this.Controls.Add(this.selectedParameterTextBox);
			this.Controls.Add(this.selectedParameterLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OnDemandDefineInputDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Load += new EventHandler(this.OnDemandDefineInputDialog_Load);
			this.inputControlPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
