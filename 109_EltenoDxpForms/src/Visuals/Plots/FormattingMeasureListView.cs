/*
 * Shows formatting measure entries in a multi-select grid with two read-only text columns: a
 * fixed-width category column and a formatter column that fills the rest. The constructor leaves
 * the grid empty, so Init must be called to build the columns before results are shown. The
 * property page calls Init in its constructor.
 */
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {

	[DoNotUseOutsideAssembly]
	internal class FormattingMeasureListView : MultiSelectStreamingListView<FormattingMeasureListEntry, FormattingMeasureListEntries> {

        public FormattingMeasureListView() {
            
        }

        /// <summary>
        /// AutoSizeMode None keeps the width at 235 pixels, while the formatter column's Fill mode
        /// takes whatever width remains.
        /// </summary>
        private static DataGridViewColumn CreateFormattingCategoryColumn() {
            return new DataGridViewTextBoxColumn() {
                Name = CategoryColumnName,
                Width = 235,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                ReadOnly = true
            };
        }

        private static DataGridViewColumn CreateFormatterColumn() {
            return new DataGridViewTextBoxColumn() {
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                Name = ItemColumnName,
                ReadOnly = true
            };
        }

        protected override bool RepresentAllSelectedSymbolicly {
            get {
                return false;
            }
        }

        public void Init() {
            SetUpGrid();
        }

        /// <summary>
        /// The finally block always clears initGrid, invalidates the grid and resumes layout, so a
        /// throw while building the columns still leaves the grid repaintable. RowCount is set to 0
        /// before the columns are cleared, so no rows outlive the old column set.
        /// </summary>
        private void SetUpGrid() {
            try {
               
                initGrid = true;
                grid.SuspendLayout();
                grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
                grid.RowCount = 0;
                grid.Columns.Clear();
                grid.Columns.Add(CreateFormattingCategoryColumn());
                grid.Columns.Add(CreateFormatterColumn());
            } finally {
                initGrid = false;
                grid.Invalidate();
                grid.ResumeLayout();
            }
        }
    }
}
