namespace Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    partial class CheckBoxColumnHeaderControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private PictureBox infoPictureBox;
        private ToolTip toolTip;
        private Label checkBoxLabel;
        private TableLayoutPanel tableLayoutPanel;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(CheckBoxColumnHeaderControl));
            this.checkBoxLabel = new Label();
            this.infoPictureBox = new PictureBox();
            this.toolTip = new ToolTip(this.components);
            this.tableLayoutPanel = new TableLayoutPanel();
            ((ISupportInitialize)(this.infoPictureBox)).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxLabel
            // 
            resources.ApplyResources(this.checkBoxLabel, "checkBoxLabel");
            this.checkBoxLabel.BackColor = Color.Transparent;
            this.checkBoxLabel.ForeColor = SystemColors.ControlText;
            this.checkBoxLabel.Name = "checkBoxLabel";
            this.checkBoxLabel.MouseEnter += this.ControlMouseEnter;
            this.checkBoxLabel.MouseLeave += this.ControlMouseLeave;
            // 
            // infoPictureBox
            // 
            resources.ApplyResources(this.infoPictureBox, "infoPictureBox");
            this.infoPictureBox.Name = "infoPictureBox";
            this.infoPictureBox.TabStop = false;
            this.infoPictureBox.MouseEnter += this.ControlMouseEnter;
            this.infoPictureBox.MouseLeave += this.ControlMouseLeave;
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 32767;
            this.toolTip.InitialDelay = 200;
            this.toolTip.ReshowDelay = 200;
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.checkBoxLabel, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.infoPictureBox, 1, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.MouseEnter += this.ControlMouseEnter;
            this.tableLayoutPanel.MouseLeave += this.ControlMouseLeave;
            // 
            // CheckBoxColumnHeaderControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "CheckBoxColumnHeaderControl";
            ((ISupportInitialize)(this.infoPictureBox)).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
