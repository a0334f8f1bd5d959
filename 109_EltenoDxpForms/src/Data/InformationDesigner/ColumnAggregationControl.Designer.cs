namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    partial class ColumnAggregationControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ColumnAggregationControl));
            this.newKeyButton = new global::System.Windows.Forms.Button();
            this.deleteButton = new global::System.Windows.Forms.Button();
            this.keysLabel = new global::System.Windows.Forms.Label();
            this.settingsGroupBox = new global::System.Windows.Forms.GroupBox();
            this.sourceColumnExpressionControl = new global::Elteno.Dxp.Forms.Data.InformationDesigner.SourceColumnExpressionControl();
            this.drillableCheckBox = new global::System.Windows.Forms.CheckBox();
            this.keysGridView = new global::System.Windows.Forms.DataGridView();
            this.keyColumn = new global::System.Windows.Forms.DataGridViewTextBoxColumn();
            this.settingsGroupBox.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.keysGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // newKeyButton
            // 
            resources.ApplyResources(this.newKeyButton, "newKeyButton");
            this.newKeyButton.Name = "newKeyButton";
            this.newKeyButton.UseVisualStyleBackColor = true;
            this.newKeyButton.Click += new global::System.EventHandler(this.newKeyButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new global::System.EventHandler(this.deleteButton_Click);
            // 
            // keysLabel
            // 
            resources.ApplyResources(this.keysLabel, "keysLabel");
            this.keysLabel.Name = "keysLabel";
            // 
            // settingsGroupBox
            // 
            resources.ApplyResources(this.settingsGroupBox, "settingsGroupBox");
            this.settingsGroupBox.Controls.Add(this.sourceColumnExpressionControl);
            this.settingsGroupBox.Name = "settingsGroupBox";
            this.settingsGroupBox.TabStop = false;
            // 
            // sourceColumnExpressionControl
            // 
            resources.ApplyResources(this.sourceColumnExpressionControl, "sourceColumnExpressionControl");
            this.sourceColumnExpressionControl.Name = "sourceColumnExpressionControl";
            // 
            // drillableCheckBox
            // 
            resources.ApplyResources(this.drillableCheckBox, "drillableCheckBox");
            this.drillableCheckBox.Name = "drillableCheckBox";
            this.drillableCheckBox.UseVisualStyleBackColor = true;
            this.drillableCheckBox.CheckedChanged += new global::System.EventHandler(this.drillableCheckBox_CheckedChanged);
            // 
            // keysGridView
            // 
            this.keysGridView.AllowUserToAddRows = false;
            this.keysGridView.AllowUserToDeleteRows = false;
            this.keysGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.keysGridView, "keysGridView");
            this.keysGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.keysGridView.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
            this.keysGridView.CellBorderStyle = global::System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.keysGridView.ColumnHeadersHeightSizeMode = global::System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.keysGridView.ColumnHeadersVisible = false;
            this.keysGridView.Columns.AddRange(new global::System.Windows.Forms.DataGridViewColumn[] {
            this.keyColumn});
            this.keysGridView.MultiSelect = false;
            this.keysGridView.Name = "keysGridView";
            this.keysGridView.ReadOnly = true;
            this.keysGridView.RowHeadersBorderStyle = global::System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.keysGridView.RowHeadersVisible = false;
            this.keysGridView.SelectionMode = global::System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.keysGridView.StandardTab = true;
            // 
            // keyColumn
            // 
            this.keyColumn.AutoSizeMode = global::System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.keyColumn, "keyColumn");
            this.keyColumn.Name = "keyColumn";
            this.keyColumn.ReadOnly = true;
            // 
            // ColumnAggregationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.keysGridView);
            this.Controls.Add(this.keysLabel);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.newKeyButton);
            this.Controls.Add(this.drillableCheckBox);
            this.Controls.Add(this.settingsGroupBox);
            this.Name = "ColumnAggregationControl";
            this.settingsGroupBox.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)(this.keysGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label keysLabel;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button newKeyButton;
        private System.Windows.Forms.CheckBox drillableCheckBox;
        private System.Windows.Forms.GroupBox settingsGroupBox;
        private SourceColumnExpressionControl sourceColumnExpressionControl;
        private System.Windows.Forms.DataGridView keysGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn keyColumn;
    }
}
