/*
 * A single-select streaming list of colors whose grid has a color-button column and a category
 * column, with a color picker seeded from the palette. Value cells holding a read-only item cannot
 * be edited. The designer-built context menu has one item that resets Entries. Dispose detaches
 * the edit handler before releasing the designer components.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
[DoNotUseOutsideAssemblyAttribute]
	internal class ColorCategoricalListView : SingleSelectStreamingListView<Color> 
	{
		#region Fields and Properties

		protected const string MethodColumnName = "MethodColumn";
		protected const string ValueColumnName = "ValueColumn";

		private IContainer components;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem resetToolStripMenuItem;

		#endregion

		#region Public methods


		/// <summary>
		/// Constructs a new ColorCategoricalListView.
		/// </summary>
		public ColorCategoricalListView()
			: base()
		{
			InitializeComponent();

			// Cell tooltips are turned off and the picker is built before SetUpGrid replaces every
			// grid column.
			this.grid.ShowCellToolTips = false;
			this.Picker = new ColorPicker() { Color = Color.Empty, Colors = ColorPalette.PaletteColors };
			this.Picker.Initialize();
			this.grid.CellBeginEdit += Grid_CellBeginEdit;
			this.grid.BorderStyle = BorderStyle.None;

			SetUpGrid();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.grid != null)
				{
					this.grid.CellBeginEdit -= Grid_CellBeginEdit;
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Private methods

		private void SetUpGrid()
		{
			try
			{
				// initGrid stays true only while columns are rebuilt; the finally block clears it
				// and resumes layout even if creating a column throws.
				this.initGrid = true;

				grid.SuspendLayout();
				// Rows are dropped before the columns are cleared, so no row outlives the old
				// column set.
				grid.RowCount = 0;
				grid.Columns.Clear();


				grid.Columns.Add(SchemeListControl.DataGridViewColorButtonColumn.Create());
				grid.Columns.Add(SchemeListControl.CreateCategoryColumn());
			}
			finally
			{
				this.initGrid = false;
				grid.Invalidate();
				grid.ResumeLayout();
			}
		}

		private void Grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// Columns are matched by Name. A value that is not a CellValueItem makes the cast
			// yield null, so that cell stays editable.
			if (grid.Columns[e.ColumnIndex].Name == ValueColumnName)
			{
				var obj = grid[e.ColumnIndex, e.RowIndex].Value as SchemeListControl.CellValueItem;
				if (obj != null && obj.ReadOnly)
				{
					e.Cancel = true;
				}
			}
		}


		private void ResetToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// With no Entries, reset does nothing.
			if (this.Entries != null)
			{
				this.Entries.Reset();
			}
		}

		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ColorCategoricalListView));
			this.contextMenuStrip = new ContextMenuStrip(this.components);
			this.resetToolStripMenuItem = new ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new ToolStripItem[] {
				this.resetToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
			// 
			// resetToolStripMenuItem
			// 
			this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
			resources.ApplyResources(this.resetToolStripMenuItem, "resetToolStripMenuItem");
			this.resetToolStripMenuItem.Click += new EventHandler(this.ResetToolStripMenuItem_Click);
			// 
			// ColorCategoricalListView
			// 
			resources.ApplyResources(this, "$this");
			this.ContextMenuStrip = this.contextMenuStrip;
			this.Name = "ColorCategoricalListView";
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
