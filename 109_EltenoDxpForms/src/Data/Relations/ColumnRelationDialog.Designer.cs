namespace Elteno.Dxp.Forms.Data.Relations
{
    sealed partial class ColumnRelationDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label rightTableLabel;
        private System.Windows.Forms.ComboBox rightTableComboBox;
        private System.Windows.Forms.Label rightColumnLabel;
        private System.Windows.Forms.Label leftTableLabel;
        private System.Windows.Forms.ComboBox leftTableComboBox;
        private System.Windows.Forms.Label leftColumnLabel;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.TextBox leftSampleTextBox;
        private System.Windows.Forms.Label leftSampleLabel;
        private System.Windows.Forms.Label rightSampleLabel;
        private System.Windows.Forms.TextBox rightSampleTextBox;
        private Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl rightExpressionTrayControl;
        private Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl leftExpressionTrayControl;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl leftTransformTrayControl;
        private System.Windows.Forms.Label leftTransformSampleLabel;
        private System.Windows.Forms.TextBox leftTransformSampleTextBox;
        private System.Windows.Forms.Label leftTransformLabel;
        private Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl rightTransformTrayControl;
        private System.Windows.Forms.Label rightTransformSampleLabel;
        private System.Windows.Forms.TextBox rightTransformSampleTextBox;
        private System.Windows.Forms.Label rightTransformLabel;
        private System.Windows.Forms.Button previewButton;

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnRelationDialog));
            this.rightTableLabel = new System.Windows.Forms.Label();
            this.rightTableComboBox = new System.Windows.Forms.ComboBox();
            this.rightColumnLabel = new System.Windows.Forms.Label();
            this.leftTableLabel = new System.Windows.Forms.Label();
            this.leftTableComboBox = new System.Windows.Forms.ComboBox();
            this.leftColumnLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.rightSampleLabel = new System.Windows.Forms.Label();
            this.rightSampleTextBox = new System.Windows.Forms.TextBox();
            this.leftSampleLabel = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.leftSampleTextBox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.leftTransformTrayControl = new Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl();
            this.leftTransformSampleLabel = new System.Windows.Forms.Label();
            this.leftTransformSampleTextBox = new System.Windows.Forms.TextBox();
            this.leftTransformLabel = new System.Windows.Forms.Label();
            this.leftExpressionTrayControl = new Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rightTransformTrayControl = new Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl();
            this.rightTransformSampleLabel = new System.Windows.Forms.Label();
            this.rightTransformSampleTextBox = new System.Windows.Forms.TextBox();
            this.rightTransformLabel = new System.Windows.Forms.Label();
            this.rightExpressionTrayControl = new Elteno.Dxp.Forms.Data.Transformations.ExpressionTrayControl();
            this.previewButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rightTableLabel
            // 
            resources.ApplyResources(this.rightTableLabel, "rightTableLabel");
            this.rightTableLabel.Name = "rightTableLabel";
            // 
            // rightTableComboBox
            // 
            resources.ApplyResources(this.rightTableComboBox, "rightTableComboBox");
            this.rightTableComboBox.BackColor = System.Drawing.Color.White;
            this.rightTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rightTableComboBox.FormattingEnabled = true;
            this.rightTableComboBox.Name = "rightTableComboBox";
            this.rightTableComboBox.SelectedIndexChanged += new System.EventHandler(this.RightTableComboBoxSelectedIndexChanged);
            // 
            // rightColumnLabel
            // 
            resources.ApplyResources(this.rightColumnLabel, "rightColumnLabel");
            this.rightColumnLabel.Name = "rightColumnLabel";
            // 
            // leftTableLabel
            // 
            resources.ApplyResources(this.leftTableLabel, "leftTableLabel");
            this.leftTableLabel.Name = "leftTableLabel";
            // 
            // leftTableComboBox
            // 
            resources.ApplyResources(this.leftTableComboBox, "leftTableComboBox");
            this.leftTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.leftTableComboBox.FormattingEnabled = true;
            this.leftTableComboBox.Name = "leftTableComboBox";
            this.leftTableComboBox.SelectedIndexChanged += new System.EventHandler(this.LeftTableComboBoxSelectedIndexChanged);
            // 
            // leftColumnLabel
            // 
            resources.ApplyResources(this.leftColumnLabel, "leftColumnLabel");
            this.leftColumnLabel.Name = "leftColumnLabel";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // rightSampleLabel
            // 
            resources.ApplyResources(this.rightSampleLabel, "rightSampleLabel");
            this.rightSampleLabel.Name = "rightSampleLabel";
            // 
            // rightSampleTextBox
            // 
            resources.ApplyResources(this.rightSampleTextBox, "rightSampleTextBox");
            this.rightSampleTextBox.Name = "rightSampleTextBox";
            this.rightSampleTextBox.ReadOnly = true;
            this.rightSampleTextBox.TabStop = false;
            // 
            // leftSampleLabel
            // 
            resources.ApplyResources(this.leftSampleLabel, "leftSampleLabel");
            this.leftSampleLabel.Name = "leftSampleLabel";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // leftSampleTextBox
            // 
            resources.ApplyResources(this.leftSampleTextBox, "leftSampleTextBox");
            this.leftSampleTextBox.Name = "leftSampleTextBox";
            this.leftSampleTextBox.ReadOnly = true;
            this.leftSampleTextBox.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.leftTransformTrayControl);
            this.panel1.Controls.Add(this.leftTransformSampleLabel);
            this.panel1.Controls.Add(this.leftTransformSampleTextBox);
            this.panel1.Controls.Add(this.leftTransformLabel);
            this.panel1.Controls.Add(this.leftExpressionTrayControl);
            this.panel1.Controls.Add(this.leftSampleLabel);
            this.panel1.Controls.Add(this.leftSampleTextBox);
            this.panel1.Controls.Add(this.leftTableLabel);
            this.panel1.Controls.Add(this.leftTableComboBox);
            this.panel1.Controls.Add(this.leftColumnLabel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // leftTransformTrayControl
            // 
            this.leftTransformTrayControl.AllowDrop = true;
            resources.ApplyResources(this.leftTransformTrayControl, "leftTransformTrayControl");
            this.leftTransformTrayControl.BackColor = System.Drawing.Color.White;
            this.leftTransformTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.leftTransformTrayControl.Centered = false;
            this.leftTransformTrayControl.Name = "leftTransformTrayControl";
            this.leftTransformTrayControl.PreventDrag = true;
            this.leftTransformTrayControl.ShowBorder = true;
            this.leftTransformTrayControl.Vertical = false;
            // 
            // leftTransformSampleLabel
            // 
            resources.ApplyResources(this.leftTransformSampleLabel, "leftTransformSampleLabel");
            this.leftTransformSampleLabel.Name = "leftTransformSampleLabel";
            // 
            // leftTransformSampleTextBox
            // 
            resources.ApplyResources(this.leftTransformSampleTextBox, "leftTransformSampleTextBox");
            this.leftTransformSampleTextBox.Name = "leftTransformSampleTextBox";
            this.leftTransformSampleTextBox.ReadOnly = true;
            this.leftTransformSampleTextBox.TabStop = false;
            // 
            // leftTransformLabel
            // 
            resources.ApplyResources(this.leftTransformLabel, "leftTransformLabel");
            this.leftTransformLabel.Name = "leftTransformLabel";
            // 
            // leftExpressionTrayControl
            // 
            this.leftExpressionTrayControl.AllowDrop = true;
            resources.ApplyResources(this.leftExpressionTrayControl, "leftExpressionTrayControl");
            this.leftExpressionTrayControl.BackColor = System.Drawing.Color.White;
            this.leftExpressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.leftExpressionTrayControl.Centered = false;
            this.leftExpressionTrayControl.Name = "leftExpressionTrayControl";
            this.leftExpressionTrayControl.PreventDrag = true;
            this.leftExpressionTrayControl.ShowBorder = true;
            this.leftExpressionTrayControl.Vertical = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rightTransformTrayControl);
            this.panel2.Controls.Add(this.rightTransformSampleLabel);
            this.panel2.Controls.Add(this.rightTransformSampleTextBox);
            this.panel2.Controls.Add(this.rightTransformLabel);
            this.panel2.Controls.Add(this.rightExpressionTrayControl);
            this.panel2.Controls.Add(this.rightSampleLabel);
            this.panel2.Controls.Add(this.rightSampleTextBox);
            this.panel2.Controls.Add(this.rightTableLabel);
            this.panel2.Controls.Add(this.rightTableComboBox);
            this.panel2.Controls.Add(this.rightColumnLabel);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // rightTransformTrayControl
            // 
            this.rightTransformTrayControl.AllowDrop = true;
            resources.ApplyResources(this.rightTransformTrayControl, "rightTransformTrayControl");
            this.rightTransformTrayControl.BackColor = System.Drawing.Color.White;
            this.rightTransformTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.rightTransformTrayControl.Centered = false;
            this.rightTransformTrayControl.Name = "rightTransformTrayControl";
            this.rightTransformTrayControl.PreventDrag = true;
            this.rightTransformTrayControl.ShowBorder = true;
            this.rightTransformTrayControl.Vertical = false;
            // 
            // rightTransformSampleLabel
            // 
            resources.ApplyResources(this.rightTransformSampleLabel, "rightTransformSampleLabel");
            this.rightTransformSampleLabel.Name = "rightTransformSampleLabel";
            // 
            // rightTransformSampleTextBox
            // 
            resources.ApplyResources(this.rightTransformSampleTextBox, "rightTransformSampleTextBox");
            this.rightTransformSampleTextBox.Name = "rightTransformSampleTextBox";
            this.rightTransformSampleTextBox.ReadOnly = true;
            this.rightTransformSampleTextBox.TabStop = false;
            // 
            // rightTransformLabel
            // 
            resources.ApplyResources(this.rightTransformLabel, "rightTransformLabel");
            this.rightTransformLabel.Name = "rightTransformLabel";
            // 
            // rightExpressionTrayControl
            // 
            this.rightExpressionTrayControl.AllowDrop = true;
            resources.ApplyResources(this.rightExpressionTrayControl, "rightExpressionTrayControl");
            this.rightExpressionTrayControl.BackColor = System.Drawing.Color.White;
            this.rightExpressionTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.rightExpressionTrayControl.Centered = false;
            this.rightExpressionTrayControl.Name = "rightExpressionTrayControl";
            this.rightExpressionTrayControl.PreventDrag = true;
            this.rightExpressionTrayControl.ShowBorder = true;
            this.rightExpressionTrayControl.Vertical = false;
            // 
            // previewButton
            // 
            resources.ApplyResources(this.previewButton, "previewButton");
            this.previewButton.Name = "previewButton";
            this.previewButton.UseVisualStyleBackColor = true;
            this.previewButton.Click += new System.EventHandler(this.PreviewButtonClick);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ColumnRelationDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.previewButton);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColumnRelationDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
