#pragma warning disable 1591

namespace Elteno.Dxp.Forms.Data.Ncfe {
    
    
    /// <summary>
    /// Dialog to edit all bin groups.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Windows.Forms", "10.0.31315.1000")]
    partial class EditCherryBinningDialog : global::System.Windows.Forms.Form {

        private global::System.ComponentModel.IContainer components;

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(EditCherryBinningDialog));
            this.cancelButton = new global::System.Windows.Forms.Button();
            this.okButton = new global::System.Windows.Forms.Button();
            this.listLabel = new global::System.Windows.Forms.Label();
            this.helpButton = new global::System.Windows.Forms.Button();
            this.otherValuesLabel = new global::System.Windows.Forms.Label();
            this.editCherryBinningControl = new EditCherryBinningControl();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // listLabel
            // 
            resources.ApplyResources(this.listLabel, "listLabel");
            this.listLabel.Name = "listLabel";
            this.helpProvider.SetShowHelp(this.listLabel, ((bool)(resources.GetObject("listLabel.ShowHelp"))));
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new global::System.EventHandler(this.HelpButton_Click);
            // 
            // otherValuesLabel
            // 
            resources.ApplyResources(this.otherValuesLabel, "otherValuesLabel");
            this.otherValuesLabel.Name = "otherValuesLabel";
            this.helpProvider.SetShowHelp(this.otherValuesLabel, ((bool)(resources.GetObject("otherValuesLabel.ShowHelp"))));
            // 
            // editCherryBinningControl
            // 
            resources.ApplyResources(this.editCherryBinningControl, "editCherryBinningControl");
            this.editCherryBinningControl.Name = "editCherryBinningControl";
            this.helpProvider.SetShowHelp(this.editCherryBinningControl, ((bool)(resources.GetObject("editCherryBinningControl.ShowHelp"))));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // EditCherryBinningDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.editCherryBinningControl);
            this.Controls.Add(this.otherValuesLabel);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.listLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((global::System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditCherryBinningDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        private global::System.Windows.Forms.Button cancelButton;
        private global::System.Windows.Forms.Button okButton;
        private global::System.Windows.Forms.Label listLabel;
        private global::System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        private global::System.Windows.Forms.Label otherValuesLabel;
        private global::Elteno.Dxp.Forms.Data.Ncfe.EditCherryBinningControl editCherryBinningControl;
    }
}

#pragma warning restore 1591
