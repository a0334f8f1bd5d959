using System;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Visuals;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    partial class KpiChartPreferenceDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TextBox defaultTitleTextBox;
        private Label defaultTitleLabel;
        private CheckBox useSeparateColorForMarkedItems;
        private Label preferredTileWidthLabel;
        private NumericUpDown preferedTileWidthNumericUpDown;
        private LabelWithDivider labelWithDivider1;
        private CheckBox showSparkline;
        private CheckBox includeOrigin;
        private CheckBox showSparklineScale;
        private Label spacingLabel;
        private NumericUpDown spacing;
        private CheckBox showTitle;
        private CheckBox newRowPerKpi;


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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KpiChartPreferenceDialog));
            this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
            this.defaultTitleLabel = new System.Windows.Forms.Label();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            this.preferredTileWidthLabel = new System.Windows.Forms.Label();
            this.preferedTileWidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.labelWithDivider1 = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.showSparkline = new System.Windows.Forms.CheckBox();
            this.includeOrigin = new System.Windows.Forms.CheckBox();
            this.showSparklineScale = new System.Windows.Forms.CheckBox();
            this.spacingLabel = new System.Windows.Forms.Label();
            this.spacing = new System.Windows.Forms.NumericUpDown();
            this.showTitle = new System.Windows.Forms.CheckBox();
            this.newRowPerKpi = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.preferedTileWidthNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spacing)).BeginInit();
            this.SuspendLayout();
            // 
            // defaultTitleTextBox
            // 
            resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
            this.defaultTitleTextBox.Name = "defaultTitleTextBox";
            // 
            // defaultTitleLabel
            // 
            resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
            this.defaultTitleLabel.Name = "defaultTitleLabel";
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            // 
            // preferredTileWidthLabel
            // 
            resources.ApplyResources(this.preferredTileWidthLabel, "preferredTileWidthLabel");
            this.preferredTileWidthLabel.Name = "preferredTileWidthLabel";
            // 
            // preferedTileWidthNumericUpDown
            // 
            resources.ApplyResources(this.preferedTileWidthNumericUpDown, "preferedTileWidthNumericUpDown");
            this.preferedTileWidthNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.preferedTileWidthNumericUpDown.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.preferedTileWidthNumericUpDown.Name = "preferedTileWidthNumericUpDown";
            this.preferedTileWidthNumericUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // labelWithDivider1
            // 
            resources.ApplyResources(this.labelWithDivider1, "labelWithDivider1");
            this.labelWithDivider1.Name = "labelWithDivider1";
            // 
            // showSparkline
            // 
            resources.ApplyResources(this.showSparkline, "showSparkline");
            this.showSparkline.Name = "showSparkline";
            this.showSparkline.UseVisualStyleBackColor = true;
            // 
            // includeOrigin
            // 
            resources.ApplyResources(this.includeOrigin, "includeOrigin");
            this.includeOrigin.Name = "includeOrigin";
            this.includeOrigin.UseVisualStyleBackColor = true;
            // 
            // showSparklineScale
            // 
            resources.ApplyResources(this.showSparklineScale, "showSparklineScale");
            this.showSparklineScale.Name = "showSparklineScale";
            this.showSparklineScale.UseVisualStyleBackColor = true;
            // 
            // spacingLabel
            // 
            resources.ApplyResources(this.spacingLabel, "spacingLabel");
            this.spacingLabel.Name = "spacingLabel";
            // 
            // spacing
            // 
            resources.ApplyResources(this.spacing, "spacing");
            this.spacing.Name = "spacing";
            this.spacing.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // showTitle
            // 
            resources.ApplyResources(this.showTitle, "showTitle");
            this.showTitle.Name = "showTitle";
            this.showTitle.UseVisualStyleBackColor = true;
            // 
            // newRowPerKpi
            // 
            resources.ApplyResources(this.newRowPerKpi, "newRowPerKpi");
            this.newRowPerKpi.Name = "newRowPerKpi";
            this.newRowPerKpi.UseVisualStyleBackColor = true;
            this.newRowPerKpi.CheckedChanged += new System.EventHandler(this.NewRowPerKpi_CheckedChanged);
            // 
            // KpiChartPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.spacingLabel);
            this.Controls.Add(this.spacing);
            this.Controls.Add(this.showTitle);
            this.Controls.Add(this.newRowPerKpi);
            this.Controls.Add(this.showSparklineScale);
            this.Controls.Add(this.includeOrigin);
            this.Controls.Add(this.showSparkline);
            this.Controls.Add(this.labelWithDivider1);
            this.Controls.Add(this.preferredTileWidthLabel);
            this.Controls.Add(this.preferedTileWidthNumericUpDown);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.defaultTitleTextBox);
            this.Controls.Add(this.defaultTitleLabel);
            this.Name = "KpiChartPreferenceDialog";
            this.Validated += new System.EventHandler(this.KpiChartPreferenceDialogValidated);
            ((System.ComponentModel.ISupportInitialize)(this.preferedTileWidthNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spacing)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
