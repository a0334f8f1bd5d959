using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Forms.Data {
    partial class ExpressionDialog {
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpressionDialog));
            this.mainPanel = new System.Windows.Forms.Panel();
            this.expressionControl = new Elteno.Dxp.Forms.Data.ExpressionControl();
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.createButton = new System.Windows.Forms.Button();
            this.tableSelector = new Elteno.Dxp.Forms.Data.TableSelector();
            this.helpProvider = new DxpHelpProvider();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.expressionControl);
            this.mainPanel.Controls.Add(this.helpButton);
            this.mainPanel.Controls.Add(this.cancelButton);
            this.mainPanel.Controls.Add(this.createButton);
            this.mainPanel.Controls.Add(this.tableSelector);
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.Name = "mainPanel";
            this.helpProvider.SetShowHelp(this.mainPanel, ((bool)(resources.GetObject("mainPanel.ShowHelp"))));
            // 
            // expressionControl
            // 
            resources.ApplyResources(this.expressionControl, "expressionControl");
            this.expressionControl.ColumnIncludePredicate = null;
            this.expressionControl.Name = "expressionControl";
            this.expressionControl.ResultColumnName = "New Calculated Column";
            this.helpProvider.SetShowHelp(this.expressionControl, ((bool)(resources.GetObject("expressionControl.ShowHelp"))));
            this.expressionControl.UpdateDisplayName = false;
            this.expressionControl.ExpressionCreated += new System.EventHandler(this.ExpressionControlExpressionCreated);
            this.expressionControl.ExpressionIsValid += new System.EventHandler<Elteno.Dxp.Forms.Data.ExpressionValidEventArgs>(this.ExpressionControlExpressionIsValid);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.ButtonCancelClick);
            // 
            // createButton
            // 
            resources.ApplyResources(this.createButton, "createButton");
            this.createButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.createButton.Name = "createButton";
            this.helpProvider.SetShowHelp(this.createButton, ((bool)(resources.GetObject("createButton.ShowHelp"))));
            this.createButton.UseVisualStyleBackColor = true;
            this.createButton.Click += new System.EventHandler(this.ButtonCreateClick);
            // 
            // tableSelector
            // 
            resources.ApplyResources(this.tableSelector, "tableSelector");
            this.tableSelector.BackColor = System.Drawing.SystemColors.ControlDark;
            this.tableSelector.Name = "tableSelector";
            this.tableSelector.SelectedItem = null;
            this.helpProvider.SetShowHelp(this.tableSelector, ((bool)(resources.GetObject("tableSelector.ShowHelp"))));
            this.tableSelector.SelectedIndexChanged += new System.EventHandler<System.EventArgs>(this.DataTableComboBoxSelectedIndexChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ExpressionDialog
            // 
            this.AcceptButton = this.createButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.mainPanel);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MinimizeBox = false;
            this.Name = "ExpressionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TableSelector tableSelector;
        private DxpHelpProvider helpProvider;
        private Panel mainPanel;
        private Button helpButton;
        private Button cancelButton;
        private Button createButton;
        private ExpressionControl expressionControl;
    }
}
