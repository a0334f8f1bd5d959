namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    partial class PivotColumnControl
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
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (availableColumns != null)
                {
                    availableColumns.ItemsChanged -= availableColumns_ItemsChanged;
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PivotColumnControl));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.sourceColumnsGrid = new System.Windows.Forms.DataGridView();
            this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.addColButton = new System.Windows.Forms.Button();
            this.removeColButton = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.aggregationType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.sourceColumnsGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // sourceColumnsGrid
            // 
            this.sourceColumnsGrid.AllowUserToAddRows = false;
            this.sourceColumnsGrid.AllowUserToDeleteRows = false;
            this.sourceColumnsGrid.AllowUserToResizeRows = false;
            resources.ApplyResources(this.sourceColumnsGrid, "sourceColumnsGrid");
            this.sourceColumnsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.sourceColumnsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.sourceColumnsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.sourceColumnsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.sourceColumnsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.sourceColumnsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.nameColumn,
            this.aggregationType});
            this.sourceColumnsGrid.Name = "sourceColumnsGrid";
            this.sourceColumnsGrid.ReadOnly = true;
            this.sourceColumnsGrid.RowHeadersVisible = false;
            this.sourceColumnsGrid.RowTemplate.Height = 16;
            this.sourceColumnsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.sourceColumnsGrid.StandardTab = true;
            this.sourceColumnsGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.sourceColumnsGrid_CellFormatting);
            // 
            // imageColumn
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.NullValue = ((object)(resources.GetObject("dataGridViewCellStyle2.NullValue")));
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Window;
            this.imageColumn.DefaultCellStyle = dataGridViewCellStyle3;
            resources.ApplyResources(this.imageColumn, "imageColumn");
            this.imageColumn.Name = "imageColumn";
            this.imageColumn.ReadOnly = true;
            this.imageColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // addColButton
            // 
            resources.ApplyResources(this.addColButton, "addColButton");
            this.addColButton.Name = "addColButton";
            this.addColButton.UseVisualStyleBackColor = true;
            this.addColButton.Click += new System.EventHandler(this.addColButton_Click);
            // 
            // removeColButton
            // 
            resources.ApplyResources(this.removeColButton, "removeColButton");
            this.removeColButton.Name = "removeColButton";
            this.removeColButton.UseVisualStyleBackColor = true;
            this.removeColButton.Click += new System.EventHandler(this.removeColButton_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.FillWeight = 50F;
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn2.DataPropertyName = "AggregationType";
            this.dataGridViewTextBoxColumn2.FillWeight = 50F;
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // nameColumn
            // 
            this.nameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.nameColumn.FillWeight = 50F;
            resources.ApplyResources(this.nameColumn, "nameColumn");
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            this.nameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // aggregationType
            // 
            this.aggregationType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.aggregationType.DataPropertyName = "AggregationType";
            this.aggregationType.FillWeight = 50F;
            resources.ApplyResources(this.aggregationType, "aggregationType");
            this.aggregationType.Name = "aggregationType";
            this.aggregationType.ReadOnly = true;
            this.aggregationType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // PivotColumnControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.removeColButton);
            this.Controls.Add(this.addColButton);
            this.Controls.Add(this.sourceColumnsGrid);
            this.Name = "PivotColumnControl";
            ((System.ComponentModel.ISupportInitialize)(this.sourceColumnsGrid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView sourceColumnsGrid;
        private System.Windows.Forms.Button addColButton;
        private System.Windows.Forms.DataGridViewImageColumn imageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn aggregationType;
        private System.Windows.Forms.Button removeColButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    }
}
