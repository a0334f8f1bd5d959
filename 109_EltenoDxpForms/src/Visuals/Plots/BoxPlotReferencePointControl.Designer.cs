namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class BoxPlotReferencePointControl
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxPlotReferencePointControl));
            this.lineRadioButton = new System.Windows.Forms.RadioButton();
            this.markerRadioButton = new System.Windows.Forms.RadioButton();
            this.itemsListBox = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.shapeComboBox = new ShapeComboBox();
            this.colorLabel = new System.Windows.Forms.Label();
            this.colorComboBox = new ColorComboBox();
            this.lineStyleComboBox = new LineStyleComboBox();
            this.shapeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lineRadioButton
            // 
            resources.ApplyResources(this.lineRadioButton, "lineRadioButton");
            this.lineRadioButton.Name = "lineRadioButton";
            this.lineRadioButton.TabStop = true;
            this.lineRadioButton.UseVisualStyleBackColor = true;
            this.lineRadioButton.CheckedChanged += new System.EventHandler(this.lineRadioButton_CheckedChanged);
            // 
            // markerRadioButton
            // 
            resources.ApplyResources(this.markerRadioButton, "markerRadioButton");
            this.markerRadioButton.Name = "markerRadioButton";
            this.markerRadioButton.TabStop = true;
            this.markerRadioButton.UseVisualStyleBackColor = true;
            this.markerRadioButton.CheckedChanged += new System.EventHandler(this.markerRadioButton_CheckedChanged);
            // 
            // itemsListBox
            // 
            resources.ApplyResources(this.itemsListBox, "itemsListBox");
            this.itemsListBox.CheckBoxes = true;
            this.itemsListBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.itemsListBox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.itemsListBox.HideSelection = false;
            this.itemsListBox.MultiSelect = false;
            this.itemsListBox.Name = "itemsListBox";
            this.itemsListBox.ShowGroups = false;
            this.itemsListBox.ShowItemToolTips = true;
            this.itemsListBox.UseCompatibleStateImageBehavior = false;
            this.itemsListBox.View = System.Windows.Forms.View.Details;
            this.itemsListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.itemsListBox_ItemCheck);
            this.itemsListBox.SelectedIndexChanged += new System.EventHandler(this.itemsListBox_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // shapeComboBox
            // 
            resources.ApplyResources(this.shapeComboBox, "shapeComboBox");
            this.shapeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.shapeComboBox.DropDownHeight = 1;
            this.shapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.shapeComboBox.DropDownWidth = 1;
            this.shapeComboBox.FormattingEnabled = true;
            this.shapeComboBox.Name = "shapeComboBox";
            // 
            // colorLabel
            // 
            resources.ApplyResources(this.colorLabel, "colorLabel");
            this.colorLabel.Name = "colorLabel";
            // 
            // colorComboBox
            // 
            resources.ApplyResources(this.colorComboBox, "colorComboBox");
            this.colorComboBox.Color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            this.colorComboBox.ColorInfo = ((Elteno.Dxp.Framework.Styles.ColorInfo?)(resources.GetObject("colorComboBox.ColorInfo")));
            this.colorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.colorComboBox.DropDownHeight = 1;
            this.colorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.colorComboBox.DropDownWidth = 1;
            this.colorComboBox.FormattingEnabled = true;
            this.colorComboBox.Items.AddRange(new object[] {
            resources.GetString("colorComboBox.Items"),
            resources.GetString("colorComboBox.Items1"),
            resources.GetString("colorComboBox.Items2")});
            this.colorComboBox.Name = "colorComboBox";
            this.colorComboBox.ShowResetButton = false;
            this.colorComboBox.ColorChanged += new System.EventHandler(this.colorComboBox_ColorChanged);
            // 
            // lineStyleComboBox
            // 
            resources.ApplyResources(this.lineStyleComboBox, "lineStyleComboBox");
            this.lineStyleComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lineStyleComboBox.DropDownHeight = 1;
            this.lineStyleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lineStyleComboBox.DropDownWidth = 1;
            this.lineStyleComboBox.FormattingEnabled = true;
            this.lineStyleComboBox.Name = "lineStyleComboBox";
            // 
            // shapeLabel
            // 
            resources.ApplyResources(this.shapeLabel, "shapeLabel");
            this.shapeLabel.Name = "shapeLabel";
            // 
            // BoxPlotReferencePointControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lineRadioButton);
            this.Controls.Add(this.markerRadioButton);
            this.Controls.Add(this.itemsListBox);
            this.Controls.Add(this.shapeLabel);
            this.Controls.Add(this.shapeComboBox);
            this.Controls.Add(this.lineStyleComboBox);
            this.Controls.Add(this.colorLabel);
            this.Controls.Add(this.colorComboBox);
            this.Name = "BoxPlotReferencePointControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label colorLabel;
        private System.Windows.Forms.Label shapeLabel;
        private ColorComboBox colorComboBox;
        private ShapeComboBox shapeComboBox;
        private LineStyleComboBox lineStyleComboBox;
        private System.Windows.Forms.ListView itemsListBox;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.RadioButton lineRadioButton;
        private System.Windows.Forms.RadioButton markerRadioButton;
    }
}
