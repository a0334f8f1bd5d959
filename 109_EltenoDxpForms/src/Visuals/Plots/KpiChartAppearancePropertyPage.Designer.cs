namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class KpiChartAppearancePropertyPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KpiChartAppearancePropertyPage));
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            this.preferedTileWidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.preferredTileWidthLabel = new System.Windows.Forms.Label();
            this.minTilesPerRow = new System.Windows.Forms.NumericUpDown();
            this.minTilesPerRowLabel = new System.Windows.Forms.Label();
            this.minVisibleLabel = new System.Windows.Forms.Label();
            this.minVisibleTiles = new System.Windows.Forms.NumericUpDown();
            this.newRowPerKpi = new System.Windows.Forms.CheckBox();
            this.showTitle = new System.Windows.Forms.CheckBox();
            this.spacing = new System.Windows.Forms.NumericUpDown();
            this.spacingLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.preferedTileWidthNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minTilesPerRow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minVisibleTiles)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spacing)).BeginInit();
            this.SuspendLayout();
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new System.EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
            // 
            // preferedTileWidthNumericUpDown
            // 
            resources.ApplyResources(this.preferedTileWidthNumericUpDown, "preferedTileWidthNumericUpDown");
            this.preferedTileWidthNumericUpDown.Name = "preferedTileWidthNumericUpDown";
            this.preferedTileWidthNumericUpDown.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.preferedTileWidthNumericUpDown.ValueChanged += new System.EventHandler(this.PreferredTileWidthValueChanged);
            // 
            // preferredTileWidthLabel
            // 
            resources.ApplyResources(this.preferredTileWidthLabel, "preferredTileWidthLabel");
            this.preferredTileWidthLabel.Name = "preferredTileWidthLabel";
            // 
            // minTilesPerRow
            // 
            resources.ApplyResources(this.minTilesPerRow, "minTilesPerRow");
            this.minTilesPerRow.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.minTilesPerRow.Name = "minTilesPerRow";
            this.minTilesPerRow.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.minTilesPerRow.ValueChanged += new System.EventHandler(this.MinPerRow_ValueChanged);
            // 
            // minTilesPerRowLabel
            // 
            resources.ApplyResources(this.minTilesPerRowLabel, "minTilesPerRowLabel");
            this.minTilesPerRowLabel.Name = "minTilesPerRowLabel";
            // 
            // minVisibleLabel
            // 
            resources.ApplyResources(this.minVisibleLabel, "minVisibleLabel");
            this.minVisibleLabel.Name = "minVisibleLabel";
            // 
            // minVisibleTiles
            // 
            resources.ApplyResources(this.minVisibleTiles, "minVisibleTiles");
            this.minVisibleTiles.Name = "minVisibleTiles";
            this.minVisibleTiles.ValueChanged += new System.EventHandler(this.MinVisible_ValueChanged);
            // 
            // newRowPerKpi
            // 
            resources.ApplyResources(this.newRowPerKpi, "newRowPerKpi");
            this.newRowPerKpi.Name = "newRowPerKpi";
            this.newRowPerKpi.UseVisualStyleBackColor = true;
            this.newRowPerKpi.CheckedChanged += new System.EventHandler(this.NewRowPerKpi_CheckedChanged);
            // 
            // showTitle
            // 
            resources.ApplyResources(this.showTitle, "showTitle");
            this.showTitle.Name = "showTitle";
            this.showTitle.UseVisualStyleBackColor = true;
            this.showTitle.CheckedChanged += new System.EventHandler(this.ShowTitle_CheckedChanged);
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
            this.spacing.ValueChanged += new System.EventHandler(this.Spacing_ValueChanged);
            // 
            // spacingLabel
            // 
            resources.ApplyResources(this.spacingLabel, "spacingLabel");
            this.spacingLabel.Name = "spacingLabel";
            // 
            // KpiChartAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.spacingLabel);
            this.Controls.Add(this.spacing);
            this.Controls.Add(this.showTitle);
            this.Controls.Add(this.newRowPerKpi);
            this.Controls.Add(this.minVisibleLabel);
            this.Controls.Add(this.minVisibleTiles);
            this.Controls.Add(this.minTilesPerRowLabel);
            this.Controls.Add(this.minTilesPerRow);
            this.Controls.Add(this.preferredTileWidthLabel);
            this.Controls.Add(this.preferedTileWidthNumericUpDown);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Name = "KpiChartAppearancePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.preferedTileWidthNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minTilesPerRow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minVisibleTiles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spacing)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
        private System.Windows.Forms.NumericUpDown preferedTileWidthNumericUpDown;
        private System.Windows.Forms.Label preferredTileWidthLabel;
        private System.Windows.Forms.NumericUpDown minTilesPerRow;
        private System.Windows.Forms.Label minTilesPerRowLabel;
        private System.Windows.Forms.Label minVisibleLabel;
        private System.Windows.Forms.NumericUpDown minVisibleTiles;
        private System.Windows.Forms.CheckBox newRowPerKpi;
        private System.Windows.Forms.CheckBox showTitle;
        private System.Windows.Forms.NumericUpDown spacing;
        private System.Windows.Forms.Label spacingLabel;
    }
}
