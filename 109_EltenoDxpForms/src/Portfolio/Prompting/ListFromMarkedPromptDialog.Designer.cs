namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
  partial class ListFromMarkedPromptDialog
  {
    /// <summary>Required designer variable.</summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListFromMarkedPromptDialog));
      this.okButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.helpButton = new System.Windows.Forms.Button();
      this.groupByLabel = new System.Windows.Forms.Label();
      this.groupByComboBox = new Elteno.Dxp.Forms.Data.ColumnSelectorComboBox();
      this.listNameLabel = new System.Windows.Forms.Label();
      this.listNameTextBox = new System.Windows.Forms.TextBox();
      this.helpProvider = new DxpHelpProvider();
      this.SuspendLayout();
      // 
      // okButton
      // 
      resources.ApplyResources(this.okButton, "okButton");
      this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.okButton.Name = "okButton";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new System.EventHandler(this.OkButton_Click);
      // 
      // cancelButton
      // 
      resources.ApplyResources(this.cancelButton, "cancelButton");
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.UseVisualStyleBackColor = true;
      // 
      // helpButton
      // 
      resources.ApplyResources(this.helpButton, "helpButton");
      this.helpButton.Name = "helpButton";
      this.helpButton.UseVisualStyleBackColor = true;
      this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
      // 
      // groupByLabel
      // 
      resources.ApplyResources(this.groupByLabel, "groupByLabel");
      this.groupByLabel.Name = "groupByLabel";
      // 
      // groupByComboBox
      // 
      this.groupByComboBox.AllowNoneSelection = true;
      resources.ApplyResources(this.groupByComboBox, "groupByComboBox");
      this.groupByComboBox.ColumnIncludePredicate = null;
      this.groupByComboBox.Name = "groupByComboBox";
      this.groupByComboBox.SelectedColumnChanged += new System.EventHandler(this.GroupByComboBox_SelectedColumnChanged);
      // 
      // listNameLabel
      // 
      resources.ApplyResources(this.listNameLabel, "listNameLabel");
      this.listNameLabel.Name = "listNameLabel";
      // 
      // listNameTextBox
      // 
      resources.ApplyResources(this.listNameTextBox, "listNameTextBox");
      this.listNameTextBox.Name = "listNameTextBox";
      this.listNameTextBox.TextChanged += new System.EventHandler(this.ListNameTextBox_TextChanged);
      this.listNameTextBox.Leave += new System.EventHandler(this.ListNameTextBox_Leave);
      this.listNameTextBox.Enter += new System.EventHandler(this.ListNameTextBox_Enter);
      // 
      // helpProvider
      // 
      resources.ApplyResources(this.helpProvider, "helpProvider");
      // 
      // ListFromMarkedPromptDialog
      // 
      this.AcceptButton = this.okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.Controls.Add(this.groupByLabel);
      this.Controls.Add(this.groupByComboBox);
      this.Controls.Add(this.listNameTextBox);
      this.Controls.Add(this.listNameLabel);
      this.Controls.Add(this.helpButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      this.helpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator")));
      this.helpProvider.SetHelpString(this, Elteno.Dxp.Forms.Properties.Resources.EmptyCellText);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ListFromMarkedPromptDialog";
      this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ListFromMarkedPromptDialog_HelpRequested);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button helpButton;
    private System.Windows.Forms.Label groupByLabel;
    private Elteno.Dxp.Forms.Data.ColumnSelectorComboBox groupByComboBox;
    private System.Windows.Forms.Label listNameLabel;
    private System.Windows.Forms.TextBox listNameTextBox;

    private DxpHelpProvider helpProvider;
  }
}
