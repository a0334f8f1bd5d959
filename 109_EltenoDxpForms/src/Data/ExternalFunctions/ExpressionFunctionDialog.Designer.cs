namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    partial class ExpressionFunctionDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpressionFunctionDialog));
            this.OkButton = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonHelp = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ReturnTypeComboBox = new System.Windows.Forms.ComboBox();
            this.NameTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SectionComboBox = new System.Windows.Forms.ComboBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.DescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.ScriptTextBox = new Elteno.Dxp.Forms.Scintilla.ScintillaTextBox();
            this.helpProvider = new DxpHelpProvider();
            this.MethodTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // OkButton
            // 
            resources.ApplyResources(this.OkButton, "OkButton");
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Name = "OkButton";
            this.helpProvider.SetShowHelp(this.OkButton, ((bool)(resources.GetObject("OkButton.ShowHelp"))));
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // ButtonCancel
            // 
            resources.ApplyResources(this.ButtonCancel, "ButtonCancel");
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Name = "ButtonCancel";
            this.helpProvider.SetShowHelp(this.ButtonCancel, ((bool)(resources.GetObject("ButtonCancel.ShowHelp"))));
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // ButtonHelp
            // 
            resources.ApplyResources(this.ButtonHelp, "ButtonHelp");
            this.helpProvider.SetHelpKeyword(this.ButtonHelp, resources.GetString("ButtonHelp.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ButtonHelp, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("ButtonHelp.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.ButtonHelp, resources.GetString("ButtonHelp.HelpString"));
            this.ButtonHelp.Name = "ButtonHelp";
            this.helpProvider.SetShowHelp(this.ButtonHelp, ((bool)(resources.GetObject("ButtonHelp.ShowHelp"))));
            this.ButtonHelp.UseVisualStyleBackColor = true;
            this.ButtonHelp.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.helpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            // 
            // ReturnTypeComboBox
            // 
            this.ReturnTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ReturnTypeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ReturnTypeComboBox, "ReturnTypeComboBox");
            this.ReturnTypeComboBox.Name = "ReturnTypeComboBox";
            this.helpProvider.SetShowHelp(this.ReturnTypeComboBox, ((bool)(resources.GetObject("ReturnTypeComboBox.ShowHelp"))));
            // 
            // NameTextBox
            // 
            resources.ApplyResources(this.NameTextBox, "NameTextBox");
            this.NameTextBox.Name = "NameTextBox";
            this.helpProvider.SetShowHelp(this.NameTextBox, ((bool)(resources.GetObject("NameTextBox.ShowHelp"))));
            this.NameTextBox.TextChanged += new System.EventHandler(this.NameTextBox_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.helpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // SectionComboBox
            // 
            this.SectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SectionComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.SectionComboBox, "SectionComboBox");
            this.SectionComboBox.Name = "SectionComboBox";
            this.helpProvider.SetShowHelp(this.SectionComboBox, ((bool)(resources.GetObject("SectionComboBox.ShowHelp"))));
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // DescriptionTextBox
            // 
            this.DescriptionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.DescriptionTextBox, "DescriptionTextBox");
            this.DescriptionTextBox.Name = "DescriptionTextBox";
            this.helpProvider.SetShowHelp(this.DescriptionTextBox, ((bool)(resources.GetObject("DescriptionTextBox.ShowHelp"))));
            // 
            // ScriptTextBox
            // 
            this.ScriptTextBox.AcceptsReturn = true;
            this.ScriptTextBox.AcceptsTab = true;
            resources.ApplyResources(this.ScriptTextBox, "ScriptTextBox");
            this.ScriptTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.ScriptTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ScriptTextBox.CurrentPos = 0;
            this.ScriptTextBox.HideSelection = false;
            this.ScriptTextBox.Name = "ScriptTextBox";
            this.ScriptTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.ScriptTextBox.SelectionBackColor = System.Drawing.Color.Empty;
            this.ScriptTextBox.SelectionForeColor = System.Drawing.Color.Empty;
            this.ScriptTextBox.SelectionLength = 0;
            this.ScriptTextBox.SelectionStart = 0;
            this.ScriptTextBox.ShowFoldMargin = false;
            this.helpProvider.SetShowHelp(this.ScriptTextBox, ((bool)(resources.GetObject("ScriptTextBox.ShowHelp"))));
            this.ScriptTextBox.ShowLineNumbers = false;
            this.ScriptTextBox.ShowMarkerMargin = false;
            this.ScriptTextBox.SyntaxHighlightLanguage = Elteno.Dxp.Forms.Scintilla.ScintillaTextBox.Language.None;
            this.ScriptTextBox.WordWrap = false;
            this.ScriptTextBox.TextChanged += new System.EventHandler(this.ScriptTextBox_TextChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // MethodTypeComboBox
            // 
            this.MethodTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.MethodTypeComboBox.FormattingEnabled = true;
            this.MethodTypeComboBox.Items.AddRange(new object[] {
            resources.GetString("MethodTypeComboBox.Items"),
            resources.GetString("MethodTypeComboBox.Items1")});
            resources.ApplyResources(this.MethodTypeComboBox, "MethodTypeComboBox");
            this.MethodTypeComboBox.Name = "MethodTypeComboBox";
            this.helpProvider.SetShowHelp(this.MethodTypeComboBox, ((bool)(resources.GetObject("MethodTypeComboBox.ShowHelp"))));
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ExpressionFunctionDialog
            // 
            this.AcceptButton = this.OkButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.Controls.Add(this.MethodTypeComboBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ReturnTypeComboBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.SectionComboBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.DescriptionTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ScriptTextBox);
            this.Controls.Add(this.ButtonHelp);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.ButtonCancel);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExpressionFunctionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonHelp;
        private DxpHelpProvider helpProvider;
        private Elteno.Dxp.Forms.Scintilla.ScintillaTextBox ScriptTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox NameTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox SectionComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox ReturnTypeComboBox;
        private Elteno.Dxp.Forms.Application.MultilineTextbox DescriptionTextBox;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.ComboBox MethodTypeComboBox;
        private System.Windows.Forms.Label label6;
    }
}
