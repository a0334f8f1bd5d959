namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	internal partial class MapChartTrellisGridView
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
#pragma warning disable SA1201 // Elements must appear in the correct order
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.DataGridViewCheckBoxColumn checkedColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn layerColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataTableColumn;
		private System.Windows.Forms.
DataGridViewImageColumn iconColumn;

		private System.Windows.Forms.DataGridViewLinkColumn linkColumn;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapChartTrellisGridView));
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.panel = new System.Windows.Forms.Panel();
			this.checkedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.layerColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataTableColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.iconColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this.linkColumn = new System.Windows.Forms.DataGridViewLinkColumn();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			//
			// dataGridView
			//
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[]
			{
			this.checkedColumn,
			this.layerColumn,
			this.dataTableColumn,
			this.iconColumn,
			this.linkColumn});
			resources.ApplyResources(this.dataGridView, "dataGridView");
			this.dataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewCellContentClick);
			//
			// panel
			//
			this.panel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel.Controls.Add(this.dataGridView);
			resources.ApplyResources(this.panel, "panel");
			this.panel.Name = "panel";
			//
			// checkedColumn
			//
			resources.ApplyResources(this.checkedColumn, "checkedColumn");
			this.checkedColumn.Name = "checkedColumn";
			this.checkedColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			//
			// layerColumn
			//
			resources.ApplyResources(this.layerColumn, "layerColumn");
			this.layerColumn.Name = "layerColumn";
			this.layerColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			//
			// dataTableColumn
			//
			resources.ApplyResources(this.dataTableColumn, "dataTableColumn");
			this.dataTableColumn.Name = "dataTableColumn";
			this.dataTableColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			//
			// iconColumn
			//
			resources.ApplyResources(this.iconColumn, "iconColumn");
			this.iconColumn.Name = "iconColumn";
			this.iconColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			//
			// linkColumn
			//
			this.linkColumn.ActiveLinkColor = System.Drawing.Color.Blue;
			resources.ApplyResources(this.linkColumn, "linkColumn");
			this.linkColumn.Name = "linkColumn";
			this.linkColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.linkColumn.TrackVisitedState = false;
			//
			// MapChartTrellisGridView
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel);
			this.Name = "MapChartTrellisGridView";
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
