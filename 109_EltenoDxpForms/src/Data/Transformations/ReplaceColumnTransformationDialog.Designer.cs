namespace Elteno.Dxp.Forms.Data.Transformations
{
	partial class ReplaceColumnTransformationDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceColumnTransformationDialog));
			this.columnToReplaceLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.expressionControl = new ExpressionControl();
			this.columnSelectorComboBox = new ColumnSelectorComboBox();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// columnToReplaceLabel
			// 
			resources.ApplyResources(this.columnToReplaceLabel, "columnToReplaceLabel");
			this.columnToReplaceLabel.Name = "columnToReplaceLabel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// expressionControl
			// 
			resources.ApplyResources(this.expressionControl, "expressionControl");
			this.expressionControl.ColumnIncludePredicate = null;
			this.expressionControl.Name = "expressionControl";
			this.expressionControl.ResultColumnName = "New Calculated Column";
			this.expressionControl.ExpressionCreated += new System.EventHandler(this.expressionControl_ExpressionCreated);
			this.expressionControl.ExpressionIsValid += new System.EventHandler<ExpressionValidEventArgs>(this.expressionControl_ExpressionIsValid);
			// 
			// columnSelectorComboBox
			// 
			resources.ApplyResources(this.columnSelectorComboBox, "columnSelectorComboBox");
			this.columnSelectorComboBox.DataTable = null;
			this.columnSelectorComboBox.Name = "columnSelectorComboBox";
			this.columnSelectorComboBox.SelectedColumnChanged += new System.EventHandler(this.columnSelectorComboBox_SelectedColumnChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ReplaceColumnTransformationDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.expressionControl);
			this.Controls.Add(this.columnSelectorComboBox);
			this.Controls.Add(this.columnToReplaceLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MinimizeBox = false;
			this.Name = "ReplaceColumnTransformationDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ReplaceColumnTransformationDialog_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label columnToReplaceLabel;
		private ColumnSelectorComboBox columnSelectorComboBox;
		private ExpressionControl expressionControl;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private DxpHelpProvider helpProvider;
	}
}
