namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    partial class FeatureLayerGeocodingPropertyPage
    {
        private System.ComponentModel.IContainer components;
        private AxisTrayControl axisTrayControlGeocoding;
        private System.Windows.Forms.Label label4;
        private ColorAndTextListBox geocodingTablesListBox;
        private System.Windows.Forms.Button addGeocodingTableButton;
        private System.Windows.Forms.Button removeGeocodingTableButton;
        private System.Windows.Forms.Label geocodeByLabel;
        private MultipleTablesPropertyControl multipleTablesPropertyControl;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button geocodeButton;
        private System.Windows.Forms.Button loadButton;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureLayerGeocodingPropertyPage));
            this.axisTrayControlGeocoding = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.label4 = new System.Windows.Forms.Label();
            this.geocodingTablesListBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextListBox();
            this.addGeocodingTableButton = new System.Windows.Forms.Button();
            this.removeGeocodingTableButton = new System.Windows.Forms.Button();
            this.geocodeByLabel = new System.Windows.Forms.Label();
            this.multipleTablesPropertyControl = new Elteno.Dxp.Forms.Visuals.Plots.MultipleTablesPropertyControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.geocodeButton = new System.Windows.Forms.Button();
            this.loadButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // axisTrayControlGeocoding
            // 
            this.axisTrayControlGeocoding.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControlGeocoding, "axisTrayControlGeocoding");
            this.axisTrayControlGeocoding.BackColor = System.Drawing.Color.White;
            this.axisTrayControlGeocoding.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControlGeocoding.Centered = false;
            this.axisTrayControlGeocoding.DisplayExpression = false;
            this.axisTrayControlGeocoding.ExcludeExpressionAlias = false;
            this.errorProvider.SetIconPadding(this.axisTrayControlGeocoding, ((int)(resources.GetObject("axisTrayControlGeocoding.IconPadding"))));
            this.axisTrayControlGeocoding.Name = "axisTrayControlGeocoding";
            this.axisTrayControlGeocoding.PreventDrag = false;
            this.axisTrayControlGeocoding.ShowBorder = true;
            this.axisTrayControlGeocoding.ShowCumulativeSum = false;
            this.axisTrayControlGeocoding.Vertical = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // geocodingTablesListBox
            // 
            resources.ApplyResources(this.geocodingTablesListBox, "geocodingTablesListBox");
            this.geocodingTablesListBox.DisplayMember = "Name";
            this.geocodingTablesListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.geocodingTablesListBox.FormattingEnabled = true;
            this.geocodingTablesListBox.Name = "geocodingTablesListBox";
            // 
            // addGeocodingTableButton
            // 
            resources.ApplyResources(this.addGeocodingTableButton, "addGeocodingTableButton");
            this.addGeocodingTableButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.addGeocodingTableButton.Name = "addGeocodingTableButton";
            this.addGeocodingTableButton.UseVisualStyleBackColor = true;
            this.addGeocodingTableButton.Click += new System.EventHandler(this.OnAddGeocodingTableButtonClicked);
            // 
            // removeGeocodingTableButton
            // 
            resources.ApplyResources(this.removeGeocodingTableButton, "removeGeocodingTableButton");
            this.removeGeocodingTableButton.Name = "removeGeocodingTableButton";
            this.removeGeocodingTableButton.UseVisualStyleBackColor = true;
            this.removeGeocodingTableButton.Click += new System.EventHandler(this.OnRemoveGeocodingTableButtonClicked);
            // 
            // geocodeByLabel
            // 
            resources.ApplyResources(this.geocodeByLabel, "geocodeByLabel");
            this.geocodeByLabel.Name = "geocodeByLabel";
            // 
            // multipleTablesPropertyControl
            // 
            resources.ApplyResources(this.multipleTablesPropertyControl, "multipleTablesPropertyControl");
            this.multipleTablesPropertyControl.Name = "multipleTablesPropertyControl";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // geocodeButton
            // 
            resources.ApplyResources(this.geocodeButton, "geocodeButton");
            this.geocodeButton.Name = "geocodeButton";
            this.geocodeButton.UseVisualStyleBackColor = true;
            this.geocodeButton.Click += new System.EventHandler(this.OnGeocodeButtonClick);
            // 
            // loadButton
            // 
            resources.ApplyResources(this.loadButton, "loadButton");
            this.loadButton.Name = "loadButton";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.OnLoadButtonClick);
            // 
            // FeatureLayerGeocodingPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.loadButton);
            this.Controls.Add(this.geocodeButton);
            this.Controls.Add(this.multipleTablesPropertyControl);
            this.Controls.Add(this.geocodeByLabel);
            this.Controls.Add(this.removeGeocodingTableButton);
            this.Controls.Add(this.addGeocodingTableButton);
            this.Controls.Add(this.geocodingTablesListBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.axisTrayControlGeocoding);
            this.Name = "FeatureLayerGeocodingPropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
