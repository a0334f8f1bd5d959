#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    // Disable missing XML comment warnings for private declarations.
    [DoNotUseOutsideAssembly]
    internal class CombinationChartSeriesListView : MultiSelectStreamingListView<Elteno.Dxp.Application.Visuals.CategoryKey, CategoricalSeriesValues>
    {
        readonly ToolStripButton barsItem;
        readonly ToolStripButton lineItem;

        private ColorPicker colorPicker;

        public CombinationChartSeriesListView()
        {
            colorPicker = new ColorPicker();
            colorPicker.Color = Color.Empty;
            colorPicker.Colors = Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;
            colorPicker.Initialize();
            colorPicker.ItemChanged += ColorPicker_ItemChanged;
            // Set picker item menu for combination chart series picker
            List<ToolStripItem> pickerSeriesMenu = new List<ToolStripItem>();
            barsItem = new ToolStripButton(Elteno.Dxp.Forms.Properties.Resources.ShowSeriesAsBars, Elteno.Dxp.Forms.Properties.Resources.CombinationChartBar);
            barsItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            barsItem.Click += PickerSeriesItem_Click;
            pickerSeriesMenu.Add(barsItem);
            lineItem = new ToolStripButton(Elteno.Dxp.Forms.Properties.Resources.ShowSeriesAsLine, Elteno.Dxp.Forms.Properties.Resources.CombinationChartLine);
            lineItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            lineItem.Click += PickerSeriesItem_Click;
            pickerSeriesMenu.Add(lineItem);
            colorPicker.InsertCustomMenuItems(pickerSeriesMenu);
            
        }

        public void Init()
        {
            SetUpGrid();
        }

        protected override void ShowPicker(int rowIndex, int colIndex)
        {
            if (this.grid.SelectedRows.Count != 1 || !this.grid.Rows[rowIndex].Selected)
            {
                return;
            }

            this.colorPicker.ItemChanged -= ColorPicker_ItemChanged;
            this.colorPicker.Item = ((SeriesAttributes)this.grid[0, rowIndex].Value).Color;
            this.colorPicker.ItemChanged += ColorPicker_ItemChanged;
            this.colorPicker.Show(CalculatePickerPosition(rowIndex, colIndex));
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && colorPicker != null)
            {
                this.colorPicker.Dispose();
                this.colorPicker = null;
            }

            base.Dispose(disposing);
        }

        void PickerSeriesItem_Click(object sender, EventArgs e)
        {
            var seriesType = sender == barsItem ? Elteno.Dxp.Application.Visuals.CombinationChartSeriesType.Bar : Elteno.Dxp.Application.Visuals.CombinationChartSeriesType.Line;
            SetSeriesTypeForSelectedCategories(seriesType);
        }

        public void SetSeriesTypeForSelectedCategories(Elteno.Dxp.Application.Visuals.CombinationChartSeriesType seriesType)
        {
            if (this.Entries != null)
            {
                this.Entries.SetSeriesTypeForSelectedCategories(this.SelectedEntries, seriesType);
            }
        }

        public Color? GetColorForSelectedItems()
        {
            return this.Entries == null ? (Color?)null : this.Entries.GetColorForSelectedCategories(this.SelectedEntries);
        }

        public Elteno.Dxp.Application.Visuals.CombinationChartSeriesType? GetSeriesTypeForSelectedItems()
        {
            return this.Entries == null ? (Elteno.Dxp.Application.Visuals.CombinationChartSeriesType?)null : this.Entries.GetSeriesTypeForSelectedCategories(this.SelectedEntries);
        }

        void ColorPicker_ItemChanged(object sender, EventArgs e)
        {
            this.SetSeriesColorForSelectedCategories(this.colorPicker.Item);
        }

        public void SetSeriesColorForSelectedCategories(Color color)
        {
            if (this.Entries != null)
            {
                this.Entries.SetSeriesColorForSelectedCategories(this.SelectedEntries, color);
            }
        }

        void SetUpGrid()
        {
            try
            {
                this.initGrid = true;
                this.grid.SuspendLayout();
                this.grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.grid.RowCount = 0;
                this.grid.Columns.Clear();
                this.grid.Columns.Add(SeriesButtonCell.CreateSeriesButtonColumn());
                this.grid.Columns.Add(SchemeListControl.CreateCategoryColumn());
            }
            finally
            {
                this.initGrid = false;
                this.grid.Invalidate();
                this.grid.ResumeLayout();
            }
        }
    }
}

#pragma warning restore 1591
