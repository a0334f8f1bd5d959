using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    partial class RuleBuilderControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.dropMarkerPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // dropMarkerPanel
            //
            this.dropMarkerPanel.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            this.dropMarkerPanel.Location = new System.Drawing.Point(0, 0);
            this.dropMarkerPanel.Name = "dropMarkerPanel";
            this.dropMarkerPanel.Size = new System.Drawing.Size(345, 2);
            this.dropMarkerPanel.TabIndex = 0;
            this.dropMarkerPanel.Visible = false;
            this.dropMarkerPanel.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            // 
            // RuleBuilderControl
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.dropMarkerPanel);
            this.Name = "RuleBuilderControl";
            this.Size = new System.Drawing.Size(345, 0);
            this.DragOver += this.RuleBuilderControl_DragOver;
            this.DragDrop += this.RuleBuilderControl_DragDrop;
            this.DragLeave += this.RuleBuilderControl_DragLeave;
            this.DragEnter += this.RuleBuilderControl_DragEnter;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel dropMarkerPanel;
    }
}
