using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
    partial class HeaderFooterSettingsControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeaderFooterSettingsControl));
            this.buttonChangeFont = new System.Windows.Forms.Button();
            this.tableLayoutPanelHeaderDef = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboBoxLeft = new System.Windows.Forms.ComboBox();
            this.labelLeft = new System.Windows.Forms.Label();
            this.textBoxLeft = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.labelCenter = new System.Windows.Forms.Label();
            this.comboBoxCenter = new System.Windows.Forms.ComboBox();
            this.textBoxCenter = new System.Windows.Forms.TextBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.textBoxRight = new System.Windows.Forms.TextBox();
            this.comboBoxRight = new System.Windows.Forms.ComboBox();
            this.labelRight = new System.Windows.Forms.Label();
            this.labelFont = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelHeaderDef.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonChangeFont
            // 
            resources.ApplyResources(this.buttonChangeFont, "buttonChangeFont");
            this.buttonChangeFont.Name = "buttonChangeFont";
            this.buttonChangeFont.UseVisualStyleBackColor = true;
            this.buttonChangeFont.Click += new System.EventHandler(this.ButtonChangeFont_Click);
            // 
            // tableLayoutPanelHeaderDef
            // 
            resources.ApplyResources(this.tableLayoutPanelHeaderDef, "tableLayoutPanelHeaderDef");
            this.tableLayoutPanelHeaderDef.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanelHeaderDef.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanelHeaderDef.Controls.Add(this.panel3, 2, 0);
            this.tableLayoutPanelHeaderDef.Name = "tableLayoutPanelHeaderDef";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.comboBoxLeft);
            this.panel1.Controls.Add(this.labelLeft);
            this.panel1.Controls.Add(this.textBoxLeft);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // comboBoxLeft
            // 
            resources.ApplyResources(this.comboBoxLeft, "comboBoxLeft");
            this.comboBoxLeft.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLeft.DropDownWidth = 233;
            this.comboBoxLeft.FormattingEnabled = true;
            this.comboBoxLeft.Name = "comboBoxLeft";
            this.comboBoxLeft.SelectedIndexChanged += new System.EventHandler(this.ComboBox_SelectedIndexChanged);
            // 
            // labelLeft
            // 
            resources.ApplyResources(this.labelLeft, "labelLeft");
            this.labelLeft.Name = "labelLeft";
            // 
            // textBoxLeft
            // 
            resources.ApplyResources(this.textBoxLeft, "textBoxLeft");
            this.textBoxLeft.Name = "textBoxLeft";
            this.textBoxLeft.Click += new System.EventHandler(this.TextBox_Click);
            this.textBoxLeft.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            this.textBoxLeft.Enter += TextBox_Enter;
            this.textBoxLeft.MouseDown += TextBoxSection_MouseDown;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.labelCenter);
            this.panel2.Controls.Add(this.comboBoxCenter);
            this.panel2.Controls.Add(this.textBoxCenter);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // labelCenter
            // 
            resources.ApplyResources(this.labelCenter, "labelCenter");
            this.labelCenter.Name = "labelCenter";
            // 
            // comboBoxCenter
            // 
            resources.ApplyResources(this.comboBoxCenter, "comboBoxCenter");
            this.comboBoxCenter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCenter.DropDownWidth = 233;
            this.comboBoxCenter.FormattingEnabled = true;
            this.comboBoxCenter.Name = "comboBoxCenter";
            this.comboBoxCenter.SelectedIndexChanged += new System.EventHandler(this.ComboBox_SelectedIndexChanged);
            // 
            // textBoxCenter
            // 
            resources.ApplyResources(this.textBoxCenter, "textBoxCenter");
            this.textBoxCenter.Name = "textBoxCenter";
            this.textBoxCenter.Click += new System.EventHandler(this.TextBox_Click);
            this.textBoxCenter.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            this.textBoxCenter.Enter += TextBox_Enter;
            this.textBoxCenter.MouseDown += TextBoxSection_MouseDown;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.textBoxRight);
            this.panel3.Controls.Add(this.comboBoxRight);
            this.panel3.Controls.Add(this.labelRight);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // textBoxRight
            // 
            resources.ApplyResources(this.textBoxRight, "textBoxRight");
            this.textBoxRight.Name = "textBoxRight";
            this.textBoxRight.Click += new System.EventHandler(this.TextBox_Click);
            this.textBoxRight.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            this.textBoxRight.Enter += TextBox_Enter;
            this.textBoxRight.MouseDown += TextBoxSection_MouseDown;
            // 
            // comboBoxRight
            // 
            resources.ApplyResources(this.comboBoxRight, "comboBoxRight");
            this.comboBoxRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRight.DropDownWidth = 234;
            this.comboBoxRight.FormattingEnabled = true;
            this.comboBoxRight.Name = "comboBoxRight";
            this.comboBoxRight.SelectedIndexChanged += new System.EventHandler(this.ComboBox_SelectedIndexChanged);
            // 
            // labelRight
            // 
            resources.ApplyResources(this.labelRight, "labelRight");
            this.labelRight.Name = "labelRight";
            // 
            // labelFont
            // 
            resources.ApplyResources(this.labelFont, "labelFont");
            this.labelFont.AutoEllipsis = true;
            this.labelFont.Name = "labelFont";
            // 
            // HeaderFooterSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelFont);
            this.Controls.Add(this.buttonChangeFont);
            this.Controls.Add(this.tableLayoutPanelHeaderDef);
            this.MinimumSize = new System.Drawing.Size(250, 90);
            this.Name = "HeaderFooterSettingsControl";
            this.tableLayoutPanelHeaderDef.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button buttonChangeFont;
        private TableLayoutPanel tableLayoutPanelHeaderDef;
        private ComboBox comboBoxLeft;
        private ComboBox comboBoxCenter;
        private ComboBox comboBoxRight;
        private TextBox textBoxLeft;
        private TextBox textBoxCenter;
        private TextBox textBoxRight;
        private Label labelFont;
        private ToolTip toolTip;
        private Label labelRight;
        private Label labelCenter;
        private Label labelLeft;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
    }
}
