/*
 * A button styled like a combo box that lets the user pick one column of an IDataTable, an
 * expression, or none. The committed choice lives in selectedColumnSelectorItem, plus
 * selectedColumn for plain columns. Every change goes through one of the
 * SetSelectedColumnSelectorItem overloads, which refresh the button text and tooltip, toggle
 * Enabled and raise SelectedColumnChanged. A click or the Down key creates a
 * ColumnSelectorDropDown seeded with the current state. While it is open its changes only preview
 * text; its FormClosing handler then commits or restores the choice and drops the reference.
 * DataTable must be set before any column can be selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;
using ColumnSelectorItem = Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector.ColumnSelectorItem;

namespace Elteno.Dxp.Forms.Data
{
    internal sealed partial class ColumnSelectorComboBox : UserControl
    {
        /// <summary>
        /// Created in the constructor on the components container, so it is disposed together with
        /// the control. It shows the full button text only when that text does not fit.
        /// </summary>
        private readonly ToolTip toolTip;

        private Predicate<IDataColumn> columnIncludePredicate;
        private IDataTable dataTable;
        /// <summary>
        /// Non-null only while a drop-down is open, because FormClosing sets it back to null. Each
        /// opening therefore builds a new drop-down from the current state, and the
        /// AllowNoneSelection, AllowExpression and Expression setters forward to it only while it
        /// is shown.
        /// </summary>
        private ColumnSelectorDropDown dropDown;
        /// <summary>
        /// Last plain column set through the column overload or the SelectedColumn setter. The
        /// ColumnSelectorItem overload leaves it untouched, so for an expression or none item the
        /// SelectedColumn getter returns this older value.
        /// </summary>
        private IDataColumn selectedColumn;
        private ColumnSelectorItem selectedColumnSelectorItem;
        /// <summary>
        /// When false, the control is disabled whenever no item is selected.
        /// </summary>
        private bool allowNoneSelection;
        private bool allowExpression;
        private string expression;

        public ColumnSelectorComboBox()
        {
            this.InitializeComponent();

            // The designer code never creates the container, so it is made here before the tooltip
            // needs it.
            if (components == null)
            {
                this.components = new System.ComponentModel.Container();
            }
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        }

        public event EventHandler SelectedColumnChanged;

        /// <summary>
        /// Raised when the drop-down closes with an expression. Handlers may replace
        /// ExpressionEventArgs.Expression, and a blank value makes the control fall back to the
        /// first column item.
        /// </summary>
        public event EventHandler<ExpressionEventArgs> ExpressionSelected;

        internal class ExpressionEventArgs : EventArgs
        {
            public string Expression { get; set; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataTable DataTable
        {
            get
            {
                return dataTable;
            }
            set
            {
                // Replacing the table discards any previous selection. The first column passing
                // ColumnIncludePredicate is selected, or nothing for a null or empty table, and
                // SelectedColumnChanged fires.
                dataTable = value;
                SetSelectedColumnSelectorItem(FindFirstVisibleColumn());
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataColumn SelectedColumn
        {
            get
            {
                var result = selectedColumn;

                // A column item wins; otherwise the last value stored in selectedColumn is
                // returned.
                if (selectedColumnSelectorItem != null && SelectedColumnSelectorItem.Column != null)
                {
                    result = selectedColumnSelectorItem.Column;
                }

                return result;
            }
            set
            {
                // Null clears both fields without any table check.
                if (value == null)
                {
                    selectedColumn = value;
                    SetSelectedColumnSelectorItem(value);
                    return;
                }

                if (DataTable == null)
                {
                    throw ExceptionHelper.InvalidOperation("A data table should be set before a column can be selected");
                }

                // The column must be the very instance the table returns for its name, not just
                // one with the same name, and it must pass the predicate. Otherwise an exception
                // is thrown before any state changes.
                IDataColumn foundlColumn = null;

                if (!DataTable.TryGetColumn(value.Properties.Name, out foundlColumn))
                {
                    throw ExceptionHelper.Argument("The selected column being set should belong to the currently set datatable");
                }
                else if (foundlColumn != value)
                {
                    throw ExceptionHelper.Argument("The selected column being set should belong to the currently set datatable");
                }
                else if (ColumnIncludePredicate != null && !ColumnIncludePredicate(value))
                {
                    throw ExceptionHelper.Argument("Setting a selected column that does not fulfill the predicate for being shown in the combobox does not make sense.");
                }

                selectedColumn = value;
                SetSelectedColumnSelectorItem(value);
            }
        }

        public ColumnSelectorItem SelectedColumnSelectorItem
        {
            get
            {
                return selectedColumnSelectorItem;
            }
            set
            {
                // Null clears the item but, unlike the SelectedColumn setter, leaves
                // selectedColumn as it was.
                if (value == null)
                {
                    SetSelectedColumnSelectorItem(value);
                    return;
                }

                if (DataTable == null)
                {
                    throw ExceptionHelper.InvalidOperation("A data table should be set before a column can be selected");
                }

                // Only column items are checked against the table and predicate. Expression and
                // none items are accepted as they are once a table exists.
                if (value.IsColumn)
                {
                    IDataColumn foundlColumn = null;

                    if (!DataTable.TryGetColumn(value.Column.Properties.Name, out foundlColumn))
                    {
                        throw ExceptionHelper.Argument("The selected column being set should belong to the currently set datatable");
                    }
                    else if (foundlColumn != value.Column)
                    {
                        throw ExceptionHelper.Argument("The selected column being set should belong to the currently set datatable");
                    }
                    else if (ColumnIncludePredicate != null && !ColumnIncludePredicate(value.Column))
                    {
                        throw ExceptionHelper.Argument("Setting a selected column that does not fulfill the predicate for being shown in the combobox does not make sense.");
                    }
                }

                SetSelectedColumnSelectorItem(value);
            }
        }

        public Predicate<IDataColumn> ColumnIncludePredicate
        {
            get
            {
                return this.columnIncludePredicate;
            }
            set
            {
                this.columnIncludePredicate = value;
                // Only a selected column that fails the new predicate is replaced. A null
                // predicate keeps the current selection.
                if (this.SelectedColumnSelectorItem != null &&
                    this.SelectedColumnSelectorItem.Column != null &&
                    this.columnIncludePredicate != null &&
                    !this.columnIncludePredicate(this.SelectedColumnSelectorItem.Column))
                {
                    this.SetSelectedColumnSelectorItem(this.FindFirstVisibleColumn());
                }
            }
        }

        public bool AllowNoneSelection
        {
            get
            {
                return this.allowNoneSelection;
            }
            set
            {
                this.allowNoneSelection = value;
                // Forwarded so an open drop-down sees the change at once; a closed one picks it up
                // when it is next created.
                if (dropDown != null)
                {
                    dropDown.AllowNoneSelection = value;
                }
            }
        }

        public bool AllowExpression
        {
            get
            {
                return this.allowExpression;
            }
            set
            {
                this.allowExpression = value;
                if (dropDown != null)
                {
                    dropDown.AllowExpression = value;
                }
            }
        }

        public string Expression
        {
            get
            {
                return this.expression;
            }
            set
            {
                this.expression = value;
                if(dropDown != null)
                {
                    dropDown.Expression = value;
                }
            }
        }

        /// <summary>
        /// Selects the named column, falling back to the first visible column when the table is
        /// null, the name is empty or unknown, or the column fails the predicate. The result is
        /// true whenever any column ends up selected. With columns A and B and a predicate
        /// rejecting A, asking for A selects B and still returns true. It returns false only when
        /// no column qualifies, which also clears the selection.
        /// </summary>
        public bool TrySetSelectedColumn(string columnName)
        {
            IDataColumn selectedColumn = null;

            if (DataTable != null && !string.IsNullOrEmpty(columnName) && DataTable.TryGetColumn(columnName, out selectedColumn))
            {
                if (ColumnIncludePredicate != null && !ColumnIncludePredicate(selectedColumn))
                {
                    selectedColumn = null;
                }
            }

            if (selectedColumn == null)
            {
                selectedColumn = FindFirstVisibleColumn();
            }

            SetSelectedColumnSelectorItem(selectedColumn);

            return selectedColumn != null;
        }

        /// <summary>
        /// A non-empty expression becomes a new expression item and the stored Expression. An empty
        /// or null one selects the first visible column and returns false even if such a column
        /// exists.
        /// </summary>
        public bool TrySetSelectedExpression(string expression)
        {
            if (!string.IsNullOrEmpty(expression))
            {
                ColumnSelectorItem stuff = ColumnSelectorItem.CreateExpression(expression);
                // SelectedColumnChanged is raised before Expression is updated, so its handlers
                // still see the previous Expression.
                SetSelectedColumnSelectorItem(stuff);
                Expression = expression;
                return true;
            }
            else
            {
                TrySetSelectedColumn(string.Empty);
                return false;
            }
        }

        /// <summary>
        /// Commits an already built item as it is. Used for expression and none items and by the
        /// validating SelectedColumnSelectorItem setter.
        /// </summary>
        private void SetSelectedColumnSelectorItem(ColumnSelectorItem item)
        {
            selectedColumnSelectorItem = item;

            UpdateComboBoxTextAndToolTip(selectedColumnSelectorItem);

            if (!allowNoneSelection)
            {
                Enabled = item != null;
            }

            if (SelectedColumnChanged != null)
            {
                this.SelectedColumnChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps a column in a column item qualified by the current table's name, so a non-null
        /// column requires dataTable to be set. It stores the column itself as well.
        /// </summary>
        private void SetSelectedColumnSelectorItem(IDataColumn column)
        {
            ColumnSelectorItem item = null;
            if (column != null)
            {
                item = ColumnSelectorItem.CreateColumn(column, new QualifiedName(column.Properties.Name, dataTable.Name));
            }
            selectedColumnSelectorItem = item;

            selectedColumn = column;

            UpdateComboBoxTextAndToolTip(selectedColumnSelectorItem);

            if (!allowNoneSelection)
            {
                Enabled = column != null;
            }

            if (SelectedColumnChanged != null)
            {
                this.SelectedColumnChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Text follows the item kind. An item that is none of column, expression or none leaves
        /// the previous text in place.
        /// </summary>
        private void UpdateComboBoxTextAndToolTip(ColumnSelectorItem columnSelectorItem)
        {
            if (columnSelectorItem == null)
            {
                comboBoxButton.Text = string.Empty;
            }
            else if (columnSelectorItem.IsColumn)
            {
                comboBoxButton.Text = columnSelectorItem.Column.Properties.Name;
            }
            else if (columnSelectorItem.IsExpression)
            {
                comboBoxButton.Text = columnSelectorItem.Expression;
            }
            else if (columnSelectorItem.IsNone)
            {
                comboBoxButton.Text = Resources.NoneString;
            }

            using (var graphics = comboBoxButton.CreateGraphics())
            {
                string s = comboBoxButton.Text;
                // The tooltip is cleared when the text fits. Only text measured wider than the
                // button is shown again as a tooltip.
                s = graphics.MeasureString(s, comboBoxButton.Font).Width > comboBoxButton.Width ? s : string.Empty;
                this.toolTip.SetToolTip(comboBoxButton, s);
            }
        }

        private void ShowColumnSelector()
        {
            using (Timing.BeginBlock("ColumnSelectorComboBox.ShowColumnSelector"))
            {
                // An open drop-down is reused; otherwise one is built from the current table,
                // selection, predicate and expression settings.
                if (dropDown == null)
                {
                    dropDown = new ColumnSelectorDropDown(DataTable, SelectedColumnSelectorItem, columnIncludePredicate, AllowNoneSelection, allowExpression, Expression);

                    dropDown.FormClosing += DropDown_FormClosing;
                    dropDown.ColumnSelectionChanged += DropDown_ColumnSelectionChanged;
                }

                // Matches the control's width and is placed directly below it, in screen
                // coordinates.
                dropDown.Width = Width;

                dropDown.Location = PointToScreen(new Point(0, this.Height));

                var screen = Screen.FromControl(this);
                // If it would run past the working area it is flipped above the control. Example:
                // the control's bottom edge is at screen Y 1000, the control is 20 high, the
                // drop-down is 264 high and the working area is 1040 high. Since 1000 + 264
                // exceeds 1040, the new Y is 1000 - 264 - 20 = 716, so the drop-down ends at 980,
                // the control's top.
                if (dropDown.Location.Y + dropDown.Height > screen.WorkingArea.Height)
                {
                    dropDown.Location = new Point(dropDown.Location.X, dropDown.Location.Y - dropDown.Height - this.Height);
                }

                dropDown.Show(this);
            }
        }

        /// <summary>
        /// Only previews the highlighted item in the button text; the committed selection changes
        /// only when the drop-down closes.
        /// </summary>
        private void DropDown_ColumnSelectionChanged(object sender, EventArgs e)
        {
            UpdateComboBoxTextAndToolTip(dropDown.ResultingColumnSelectorItem);
        }

        private void DropDown_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (dropDown.DialogResult == DialogResult.OK)
            {
                // Goes through the validating setter, so a column from another table or one
                // failing the predicate throws here.
                SelectedColumnSelectorItem = dropDown.ResultingColumnSelectorItem;

                if (SelectedColumnSelectorItem.IsExpression)
                {
                    ExpressionEventArgs eventArgs = new ExpressionEventArgs();
                    eventArgs.Expression = selectedColumnSelectorItem.Expression;

                    // Handlers may rewrite eventArgs.Expression; the value they leave decides
                    // between keeping the expression and falling back.
                    ExpressionSelected(this, eventArgs);

                    var result = eventArgs.Expression;

                    // empty result == cancel - reset to first column
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        SelectedColumnSelectorItem = dropDown.GetFirstColumnSelectorItem();
                    }
                    else
                    {
                        // The possibly rewritten expression is stored both on the committed item
                        // and in Expression.
                        selectedColumnSelectorItem.Expression = result;
                        Expression = result;
                    }

                    UpdateComboBoxTextAndToolTip(SelectedColumnSelectorItem);
                }
            }
            else
            {
                // Any other dialog result undoes the preview text left by
                // DropDown_ColumnSelectionChanged.
                UpdateComboBoxTextAndToolTip(SelectedColumnSelectorItem);
            }

            // Tab closed the drop-down, so focus moves on to the next control in tab order.
            if (dropDown.ClosedDueToTabPressed)
            {
                Parent.SelectNextControl(this, true, true, true, true);
            }

            // Handlers are detached and the reference dropped so the next opening builds a fresh
            // drop-down.
            dropDown.FormClosing -= DropDown_FormClosing;
            dropDown.ColumnSelectionChanged -= DropDown_ColumnSelectionChanged;
            dropDown = null;
        }

        /// <summary>
        /// Returns column 0 when there is no predicate, otherwise the first column passing
        /// ColumnIncludePredicate. It returns null when the table is missing or empty, or when no
        /// column passes.
        /// </summary>
        private IDataColumn FindFirstVisibleColumn()
        {
            if (DataTable == null || DataTable.ColumnCount == 0)
            {
                return null;
            }

            if (ColumnIncludePredicate == null)
            {
                return DataTable[0];
            }
            else
            {
                for (int i = 0; i < DataTable.ColumnCount; i++)
                {
                    IDataColumn dataColumn = DataTable[i];
                    if (ColumnIncludePredicate(dataColumn))
                    {
                        return dataColumn;
                    }
                }
            }

            return null;
        }

        private void ComboBoxButton_Click(object sender, EventArgs e)
        {
            ShowColumnSelector();
        }

        /// <summary>
        /// The Down arrow opens the selector, as it does in a combo box.
        /// </summary>
        private void ComboBoxButton_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                ShowColumnSelector();
            }
        }
    }
}
