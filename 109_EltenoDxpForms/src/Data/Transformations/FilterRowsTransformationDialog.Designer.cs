using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Forms.Data.Transformations
{
  internal partial class FilterRowsTransformationDialog
  {
    private IContainer components;
    private Button cancelButton;
    private Button okButton;
    private Button helpButton;
    private ExpressionControl expressionControl;
    private DxpHelpProvider helpProvider;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(FilterRowsTransformationDialog));
      cancelButton = new Button();
      okButton = new Button();
      helpButton = new Button();
      expressionControl = new ExpressionControl();
      helpProvider = new DxpHelpProvider();
      SuspendLayout();
      resources.ApplyResources(cancelButton, "cancelButton");
      cancelButton.DialogResult = DialogResult.Cancel;
      cancelButton.Name = "cancelButton";
      cancelButton.UseVisualStyleBackColor = true;
      cancelButton.Click += new EventHandler(CancelButtonClick);
      resources.ApplyResources(okButton, "okButton");
      okButton.DialogResult = DialogResult.OK;
      okButton.Name = "okButton";
      okButton.UseVisualStyleBackColor = true;
      okButton.Click += new EventHandler(OkButtonClick);
      resources.ApplyResources(helpButton, "helpButton");
      helpButton.Name = "helpButton";
      helpButton.UseVisualStyleBackColor = true;
      helpButton.Click += new EventHandler(HelpButtonClick);
      resources.ApplyResources(expressionControl, "expressionControl");
      expressionControl.ColumnIncludePredicate = null;
      expressionControl.Name = "expressionControl";
      expressionControl.ResultColumnName = "New Calculated Column";
      expressionControl.UpdateDisplayName = false;
      expressionControl.ExpressionCreated += new EventHandler(ExpressionControlExpressionCreated);
      resources.ApplyResources(helpProvider, "helpProvider");
      AcceptButton = okButton;
      resources.ApplyResources(this, "$this");
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = cancelButton;
      Controls.Add(expressionControl);
      Controls.Add(helpButton);
      Controls.Add(okButton);
      Controls.Add(cancelButton);
      helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
      helpProvider.SetHelpNavigator(this, (HelpNavigator) resources.GetObject("$this.HelpNavigator"));
      MinimizeBox = false;
      Name = "FilterRowsTransformationDialog";
      helpProvider.SetShowHelp(this, (bool) resources.GetObject("$this.ShowHelp"));
      ShowIcon = false;
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      ResumeLayout(false);
    }
  }
}
