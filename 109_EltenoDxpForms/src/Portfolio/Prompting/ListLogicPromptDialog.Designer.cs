using Elteno.Dxp.Forms.Portfolio.Properties;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
  partial class ListLogicPromptDialog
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListLogicPromptDialog));
      this.helpButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.okButton = new System.Windows.Forms.Button();
      this.listNameTextBox = new System.Windows.Forms.TextBox();
      this.listNameLabel = new System.Windows.Forms.Label();
      this.listsToUseLabel = new System.Windows.Forms.Label();
      this.logicOperationPanel = new System.Windows.Forms.Panel();
      this.onlyListComboBox = new System.Windows.Forms.ComboBox();
      this.onlyRadioButton = new System.Windows.Forms.RadioButton();
      this.orRadioButton = new System.Windows.Forms.RadioButton();
      this.andRadioButton = new System.Windows.Forms.RadioButton();
      this.portfolioTreeViewControl = new PortfolioTreeViewControl();
      this.includeItemsAppearingLabel = new System.Windows.Forms.Label();
      this.helpProvider = new DxpHelpProvider();
      this.logicOperationPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // helpButton
      // 
      resources.ApplyResources(this.helpButton, "helpButton");
      this.helpButton.Name = "helpButton";
      this.helpButton.UseVisualStyleBackColor = true;
      this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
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
      this.okButton.Click += new System.EventHandler(this.OkButton_Click);
      // 
      // listNameTextBox
      // 
      resources.ApplyResources(this.listNameTextBox, "listNameTextBox");
      this.listNameTextBox.Name = "listNameTextBox";
      this.listNameTextBox.TextChanged += new System.EventHandler(this.ListNameTextBox_TextChanged);
      // 
      // listNameLabel
      // 
      resources.ApplyResources(this.listNameLabel, "listNameLabel");
      this.listNameLabel.Name = "listNameLabel";
      // 
      // listsToUseLabel
      // 
      resources.ApplyResources(this.listsToUseLabel, "listsToUseLabel");
      this.listsToUseLabel.Name = "listsToUseLabel";
      // 
      // logicOperationPanel
      // 
      resources.ApplyResources(this.logicOperationPanel, "logicOperationPanel");
      this.logicOperationPanel.Controls.Add(this.onlyListComboBox);
      this.logicOperationPanel.Controls.Add(this.onlyRadioButton);
      this.logicOperationPanel.Controls.Add(this.orRadioButton);
      this.logicOperationPanel.Controls.Add(this.andRadioButton);
      this.logicOperationPanel.Name = "logicOperationPanel";
      // 
      // onlyListComboBox
      // 
      resources.ApplyResources(this.onlyListComboBox, "onlyListComboBox");
      this.onlyListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.onlyListComboBox.FormattingEnabled = true;
      this.onlyListComboBox.Name = "onlyListComboBox";
      this.onlyListComboBox.SelectedIndexChanged += new System.EventHandler(this.OnlyListComboBox_SelectedIndexChanged);
      // 
      // onlyRadioButton
      // 
      resources.ApplyResources(this.onlyRadioButton, "onlyRadioButton");
      this.onlyRadioButton.Name = "onlyRadioButton";
      this.onlyRadioButton.TabStop = true;
      this.onlyRadioButton.UseVisualStyleBackColor = true;
      // 
      // orRadioButton
      // 
      resources.ApplyResources(this.orRadioButton, "orRadioButton");
      this.orRadioButton.Name = "orRadioButton";
      this.orRadioButton.TabStop = true;
      this.orRadioButton.UseVisualStyleBackColor = true;
      // 
      // andRadioButton
      // 
      resources.ApplyResources(this.andRadioButton, "andRadioButton");
      this.andRadioButton.Name = "andRadioButton";
      this.andRadioButton.TabStop = true;
      this.andRadioButton.UseVisualStyleBackColor = true;
      // 
      // portfolioTreeViewControl
      // 
      resources.ApplyResources(this.portfolioTreeViewControl, "portfolioTreeViewControl");
      this.portfolioTreeViewControl.CheckBoxes = true;
      this.portfolioTreeViewControl.FullRowSelect = true;
      this.portfolioTreeViewControl.Name = "portfolioTreeViewControl";
      this.portfolioTreeViewControl.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("portfolioTreeViewControl.Nodes")))});
      this.portfolioTreeViewControl.ShowLines = false;
      this.portfolioTreeViewControl.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.PortfolioTreeViewControl_AfterCheck);
      // 
      // includeItemsAppearingLabel
      // 
      resources.ApplyResources(this.includeItemsAppearingLabel, "includeItemsAppearingLabel");
      this.includeItemsAppearingLabel.Name = "includeItemsAppearingLabel";
      // 
      // helpProvider
      // 
      resources.ApplyResources(this.helpProvider, "helpProvider");
      // 
      // ListLogicPromptDialog
      // 
      this.AcceptButton = this.okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.Controls.Add(this.includeItemsAppearingLabel);
      this.Controls.Add(this.portfolioTreeViewControl);
      this.Controls.Add(this.listsToUseLabel);
      this.Controls.Add(this.listNameTextBox);
      this.Controls.Add(this.listNameLabel);
      this.Controls.Add(this.helpButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.logicOperationPanel);
      this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ListLogicPromptDialog";
      this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ListLogicPromptDialog_HelpRequested);
      this.logicOperationPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button helpButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Label listNameLabel;
    private System.Windows.Forms.Label listsToUseLabel;
    private System.Windows.Forms.Panel logicOperationPanel;
    #region Outputs
    /// <summary>
    /// OK button.
    /// <para>DoNotUse</para>
    /// </summary>
    protected System.Windows.Forms.Button okButton;

    /// <summary>
    /// Name for the new list.
    /// <para>DoNotUse</para>
    /// </summary>
    protected System.Windows.Forms.TextBox listNameTextBox;

    /// <summary>
    /// Radiobutton that indicates intersect on lists.
    /// <para>DoNotUse</para>
    /// </summary>
    protected System.Windows.Forms.RadioButton andRadioButton;

    /// <summary>
    /// Combo box for selecting list when only a sinle one of lists should be used.
    /// <para>DoNotUse</para>
    /// </summary>
    protected System.Windows.Forms.ComboBox onlyListComboBox;

    /// <summary>
    /// Radiobutton that indicates that only a single list should be kept.
    /// <para>DoNotUse</para>
    /// </summary>
    protected System.Windows.Forms.RadioButton onlyRadioButton;

    /// <summary>
    /// Radiobutton that indicates union on lists.
    /// <para>DoNotUse</para>
    /// </summary>
    protected System.Windows.Forms.RadioButton orRadioButton;

    /// <summary>
    /// Tree view for showing lists with optional checkboxes.
    /// <para>DoNotUse</para>
    /// </summary>
    protected PortfolioTreeViewControl portfolioTreeViewControl;

    #endregion

    private System.Windows.Forms.Label includeItemsAppearingLabel;

    private DxpHelpProvider helpProvider;

    }
}
