/*
 * A NumericUpDown that a DataGridView hosts as a cell's editing control. The grid sets the owning
 * grid and the row index, reads the value as an Int32 through the formatted-value members, and is
 * told through NotifyCurrentCellDirty whenever the text changes. Navigation keys stay with this
 * control and all other keys go back to the grid.
 */
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>

    /// Used for numeric up/down cells in the DataGridView.

    /// </summary>

    internal class DataGridViewNumericUpDownEditingControl : NumericUpDown, IDataGridViewEditingControl
    {
        /// <summary>
        /// Set by OnTextChanged; the grid may reset it through EditingControlValueChanged.
        /// </summary>
        bool edited;

        DataGridView grid;

        int row;


        public DataGridView EditingControlDataGridView
        {
            get
            {
                return this.grid;
            }
            set
            {
                this.grid = value;
            }
        }


        public object EditingControlFormattedValue
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                // number: 2.5 gives 2 and 3.5 gives 4.
                return Convert.ToInt32(this.Value);
            }
            set
            {
                // Expects a boxed decimal; unboxing a boxed int as decimal throws
                // InvalidCastException.
                this.Value = (decimal)value;
            }
        }


        public int EditingControlRowIndex
        {
            get
            {
                return this.row;
            }
            set
            {
                this.row = value;
            }
        }


        public bool EditingControlValueChanged
        {
            get
            {
                return this.edited;
            }
            set
            {
                this.edited = value;
            }
        }


        public Cursor EditingPanelCursor
        {
            get
            {
                return this.Cursor;
            }
        }


        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }


        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
        }


        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Masking off modifier bits makes Shift+Up match Up.
            Keys keyCode = keyData & Keys.KeyCode;
            switch (keyCode)
            {

                // Page Up/Down, Home, End and the arrows are kept so they change the value or move
                // the caret; returning false lets the grid handle keys such as Tab and Enter.
                case Keys.Prior:// This is the Page up key

                    return true;
                case Keys.Next:// This is the Page down key

                    return true;
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:

                    return true;
                default:

                    return false;
            }
        }


        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.EditingControlFormattedValue;
        }


        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }


        protected override void OnTextChanged(EventArgs e)
        {
            // Text changes before a grid is attached are ignored, and base.OnTextChanged is
            // skipped then, so TextChanged is not raised either.
            if (this.EditingControlDataGridView != null)
            {
                this.edited = true;
                // Marks the cell dirty so the grid commits the value when editing ends.
                this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
                base.OnTextChanged(e);
            }
        }
    }
}
