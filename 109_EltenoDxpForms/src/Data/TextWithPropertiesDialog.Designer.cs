namespace Elteno.Dxp.Forms.Data
{
    partial class TextWithPropertiesDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextWithPropertiesDialog));
            this.availablePropertiesLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.titleTextBox = new System.Windows.Forms.TextBox();
            this.titleLabel = new System.Windows.Forms.Label();
            this.insertPropertyButton = new System.Windows.Forms.Button();
            this.propertySelectorControl = new Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport.PropertySelectorControl();
            this.dxpHelpProvider1 = new DxpHelpProvider();
            this.setAsDefaultTitleButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // availablePropertiesLabel
            // 
            resources.ApplyResources(this.availablePropertiesLabel, "availablePropertiesLabel");
            this.availablePropertiesLabel.Name = "availablePropertiesLabel";
            this.dxpHelpProvider1.SetShowHelp(this.availablePropertiesLabel, ((bool)(resources.GetObject("availablePropertiesLabel.ShowHelp"))));
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.dxpHelpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.dxpHelpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.dxpHelpProvider1.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
            this.dxpHelpProvider1.SetHelpNavigator(this.helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
            this.helpButton.Name = "helpButton";
            this.dxpHelpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // titleTextBox
            // 
            resources.ApplyResources(this.titleTextBox, "titleTextBox");
            this.titleTextBox.Name = "titleTextBox";
            this.dxpHelpProvider1.SetShowHelp(this.titleTextBox, ((bool)(resources.GetObject("titleTextBox.ShowHelp"))));
            this.titleTextBox.TextChanged += new System.EventHandler(this.TitleTextBox_TextChanged);
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.Name = "titleLabel";
            this.dxpHelpProvider1.SetShowHelp(this.titleLabel, ((bool)(resources.GetObject("titleLabel.ShowHelp"))));
            // 
            // insertPropertyButton
            // 
            resources.ApplyResources(this.insertPropertyButton, "insertPropertyButton");
            this.insertPropertyButton.Name = "insertPropertyButton";
            this.dxpHelpProvider1.SetShowHelp(this.insertPropertyButton, ((bool)(resources.GetObject("insertPropertyButton.ShowHelp"))));
            this.insertPropertyButton.UseVisualStyleBackColor = true;
            this.insertPropertyButton.Click += new System.EventHandler(this.InsertPropertyButton_Click);
            // 
            // propertySelectorControl
            // 
            resources.ApplyResources(this.propertySelectorControl, "propertySelectorControl");
            this.propertySelectorControl.Name = "propertySelectorControl";
            this.dxpHelpProvider1.SetShowHelp(this.propertySelectorControl, ((bool)(resources.GetObject("propertySelectorControl.ShowHelp"))));
            this.propertySelectorControl.SelectionChanged += new System.EventHandler<System.EventArgs>(this.PropertySelectorControl_SelectionChanged);
            // 
            // dxpHelpProvider1
            // 
            resources.ApplyResources(this.dxpHelpProvider1, "dxpHelpProvider1");
            // 
            // setAsDefaultTitleButton
            // 
            resources.ApplyResources(this.setAsDefaultTitleButton, "setAsDefaultTitleButton");
            this.setAsDefaultTitleButton.Name = "setAsDefaultTitleButton";
            this.setAsDefaultTitleButton.UseVisualStyleBackColor = true;
            this.setAsDefaultTitleButton.Click += new System.EventHandler(this.SetAsDefaultTitleButtonClick);
            // 
            // TextWithPropertiesDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.setAsDefaultTitleButton);
            this.Controls.Add(this.insertPropertyButton);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.titleTextBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.propertySelectorControl);
            this.Controls.Add(this.availablePropertiesLabel);
            this.dxpHelpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.dxpHelpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextWithPropertiesDialog";
            this.dxpHelpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label availablePropertiesLabel;
        private Visuals.HtmlTextAreaSupport.PropertySelectorControl propertySelectorControl;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.TextBox titleTextBox;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Button insertPropertyButton;
        private DxpHelpProvider dxpHelpProvider1;
        private System.Windows.Forms.Button setAsDefaultTitleButton;
    }
}
