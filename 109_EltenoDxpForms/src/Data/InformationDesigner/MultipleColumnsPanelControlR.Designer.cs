namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    partial class MultipleColumnsPanelControl
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleColumnsPanelControl));
			System.Windows.Forms.Label colsLabel;
			System.Windows.Forms.Label descLable;
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
			this.colsPanel = new System.Windows.Forms.TableLayoutPanel();
			this.removeAllButton = new System.Windows.Forms.Button();
			this.sourceColumnsGrid = new System.Windows.Forms.DataGridView();
			this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this.elemNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.sourceNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.removeColButton = new System.Windows.Forms.Button();
			this.addColButton = new System.Windows.Forms.Button();
			this.actionsPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.saveAsButton = new System.Windows.Forms.Button();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			colsLabel = new System.Windows.Forms.Label();
			descLable = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
			this.colsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sourceColumnsGrid)).BeginInit();
			this.actionsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// colsLabel
			// 
			resources.ApplyResources(colsLabel, "colsLabel");
			colsLabel.Name = "colsLabel";
			// 
			// descLable
			// 
			resources.ApplyResources(descLable, "descLable");
			descLable.Name = "descLable";
			// 
			// colsPanel
			// 
			resources.ApplyResources(this.colsPanel, "colsPanel");
			this.colsPanel.Controls.Add(this.removeAllButton, 0, 3);
			this.colsPanel.Controls.Add(this.sourceColumnsGrid, 1, 1);
			this.colsPanel.Controls.Add(this.removeColButton, 0, 2);
			this.colsPanel.Controls.Add(colsLabel, 1, 0);
			this.colsPanel.Controls.Add(this.addColButton, 0, 1);
			this.colsPanel.Name = "colsPanel";
			// 
			// removeAllButton
			// 
			resources.ApplyResources(this.removeAllButton, "removeAllButton");
			this.removeAllButton.Name = "removeAllButton";
			this.removeAllButton.UseVisualStyleBackColor = true;
			this.removeAllButton.Click += new System.EventHandler(this.removeAllButton_Click);
			// 
			// sourceColumnsGrid
			// 
			this.sourceColumnsGrid.AllowUserToAddRows = false;
			this.sourceColumnsGrid.AllowUserToDeleteRows = false;
			this.sourceColumnsGrid.AllowUserToOrderColumns = true;
			this.sourceColumnsGrid.AllowUserToResizeRows = false;
			this.sourceColumnsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.sourceColumnsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.sourceColumnsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle8;
			this.sourceColumnsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.sourceColumnsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.elemNameColumn,
            this.sourceNameColumn,
            this.dataTypeColumn,
            this.pathColumn});
			resources.ApplyResources(this.sourceColumnsGrid, "sourceColumnsGrid");
			this.sourceColumnsGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.sourceColumnsGrid.Name = "sourceColumnsGrid";
			this.sourceColumnsGrid.RowHeadersVisible = false;
			this.colsPanel.SetRowSpan(this.sourceColumnsGrid, 3);
			this.sourceColumnsGrid.RowTemplate.Height = 20;
			this.sourceColumnsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.sourceColumnsGrid.StandardTab = true;
			this.sourceColumnsGrid.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.sourceColumnsGrid_CellParsing);
			this.sourceColumnsGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.sourceColumnsGrid_CellEndEdit);
			this.sourceColumnsGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.sourceColumnsGrid_KeyUp);
			// 
			// imageColumn
			// 
			this.imageColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle9.BackColor = System.Drawing.Color.White;
			dataGridViewCellStyle9.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle9.NullValue = resources.GetObject("dataGridViewCellStyle2.NullValue");
			dataGridViewCellStyle9.SelectionBackColor = System.Drawing.Color.White;
			dataGridViewCellStyle9.SelectionForeColor = System.Drawing.Color.Black;
			this.imageColumn.DefaultCellStyle = dataGridViewCellStyle9;
			resources.ApplyResources(this.imageColumn, "imageColumn");
			this.imageColumn.Name = "imageColumn";
			this.imageColumn.ReadOnly = true;
			// 
			// elemNameColumn
			// 
			this.elemNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.elemNameColumn.DataPropertyName = "ElementName";
			this.elemNameColumn.FillWeight = 55F;
			resources.ApplyResources(this.elemNameColumn, "elemNameColumn");
			this.elemNameColumn.Name = "elemNameColumn";
			this.elemNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// sourceNameColumn
			// 
			this.sourceNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.sourceNameColumn.DataPropertyName = "Name";
			this.sourceNameColumn.FillWeight = 55F;
			resources.ApplyResources(this.sourceNameColumn, "sourceNameColumn");
			this.sourceNameColumn.Name = "sourceNameColumn";
			this.sourceNameColumn.ReadOnly = true;
			this.sourceNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// dataTypeColumn
			// 
			this.dataTypeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.dataTypeColumn.DataPropertyName = "DataType";
			resources.ApplyResources(this.dataTypeColumn, "dataTypeColumn");
			this.dataTypeColumn.Name = "dataTypeColumn";
			this.dataTypeColumn.ReadOnly = true;
			this.dataTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// pathColumn
			// 
			this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.pathColumn.DataPropertyName = "Path";
			this.pathColumn.FillWeight = 82.08122F;
			resources.ApplyResources(this.pathColumn, "pathColumn");
			this.pathColumn.Name = "pathColumn";
			this.pathColumn.ReadOnly = true;
			this.pathColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// removeColButton
			// 
			resources.ApplyResources(this.removeColButton, "removeColButton");
			this.removeColButton.Name = "removeColButton";
			this.removeColButton.UseVisualStyleBackColor = true;
			this.removeColButton.Click += new System.EventHandler(this.removeColButton_Click);
			// 
			// addColButton
			// 
			resources.ApplyResources(this.addColButton, "addColButton");
			this.addColButton.Name = "addColButton";
			this.addColButton.UseVisualStyleBackColor = true;
			this.addColButton.Click += new System.EventHandler(this.addColButton_Click);
			// 
			// actionsPanel
			// 
			resources.ApplyResources(this.actionsPanel, "actionsPanel");
			this.actionsPanel.Controls.Add(this.saveAsButton);
			this.actionsPanel.MinimumSize = new System.Drawing.Size(91, 41);
			this.actionsPanel.Name = "actionsPanel";
			// 
			// saveAsButton
			// 
			resources.ApplyResources(this.saveAsButton, "saveAsButton");
			this.saveAsButton.Name = "saveAsButton";
			this.saveAsButton.UseVisualStyleBackColor = true;
			this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.TextChanged += new System.EventHandler(this.descriptionTextBox_TextChanged);
			// 
			// MultipleColumnsPanelControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(descLable);
			this.Controls.Add(this.actionsPanel);
			this.Controls.Add(this.colsPanel);
			this.Name = "MultipleColumnsPanelControl";
			this.Controls.SetChildIndex(this.colsPanel, 0);
			this.Controls.SetChildIndex(this.actionsPanel, 0);
			this.Controls.SetChildIndex(descLable, 0);
			this.Controls.SetChildIndex(this.descriptionTextBox, 0);
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
			this.colsPanel.ResumeLayout(false);
			this.colsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.sourceColumnsGrid)).EndInit();
			this.actionsPanel.ResumeLayout(false);
			this.actionsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

    }
}
