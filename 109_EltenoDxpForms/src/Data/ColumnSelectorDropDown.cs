/*
 * A borderless form that hosts a SimpleColumnSelector and reports one chosen item back to its
 * owner. The table is handed to the selector only on Load, where the starting column or expression
 * item is also highlighted. A click or double-click on an item closes it with OK. Losing focus,
 * Escape or Tab force-closes it, with OK when something is selected and Abort otherwise.
 * ResultingColumnSelectorItem holds the first item of the latest non-empty selection, and
 * ColumnSelectionChanged lets the owner preview it while the form is open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Internal.Utilities;
using ColumnSelectorItem = Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector.ColumnSelectorItem;

namespace Elteno.Dxp.Forms.Data
{
    internal sealed partial class ColumnSelectorDropDown : Form
    {
        /// <summary>
        /// Item highlighted when the form loads; it is not changed afterwards.
        /// </summary>
        private readonly ColumnSelectorItem startingColumnSelectorItem;
        private readonly IDataTable table;
        private ColumnSelectorItem resultingColumnSelectorItem;
        /// <summary>
        /// Set only by TabPressed, so the owner can tell a Tab close from the others.
        /// </summary>
        private bool tabPressed;

        /// <summary>
        /// Shortcut with no none entry, no expression entry and an empty expression.
        /// </summary>
        public ColumnSelectorDropDown(IDataTable table, ColumnSelectorItem selectedColumnSelectorItem, Predicate<IDataColumn> columnIncludePredicate)
            : this(table, selectedColumnSelectorItem, columnIncludePredicate, false, false, String.Empty)
        { }

        public ColumnSelectorDropDown(IDataTable table, ColumnSelectorItem selectedColumnSelectorItem, Predicate<IDataColumn> columnIncludePredicate, bool allowNoneSelection, bool allowExpression, string expression)
            : this()
        {
            using (Timing.BeginBlock("ColumnSelectorDropDown.ctr"))
            {
                // A null table throws before anything is configured.
                Robustness.ValidateArgumentNotNull("table", table);

                this.columnSelector.ColumnIncludePredicate = columnIncludePredicate;
                // The selector calls this back when Tab is pressed.
                this.columnSelector.SwitchTab = this.TabPressed;
                this.columnSelector.AllowNoneSelection = allowNoneSelection;
                this.columnSelector.AllowExpression = allowExpression;
                this.columnSelector.Expression = expression;

                // The table is only stored here and given to the selector in Load.
                this.table = table;
                this.startingColumnSelectorItem = selectedColumnSelectorItem;
            }
        }

        private ColumnSelectorDropDown()
        {
            this.InitializeComponent();

            tabPressed = false;
        }

        public event EventHandler ColumnSelectionChanged;

        public bool AllowNoneSelection
        {
            get
            {
                return columnSelector.AllowNoneSelection;
            }
            set
            {
                columnSelector.AllowNoneSelection = value;
            }
        }

        public bool AllowExpression
        {
            get
            {
                return columnSelector.AllowExpression;
            }
            set
            {
                columnSelector.AllowExpression = value;
            }
        }

        public string Expression
        {
            get
            {
                return columnSelector.Expression;
            }
            set
            {
                columnSelector.Expression = value;
            }
        }

        public bool ClosedDueToTabPressed
        {
            get
            {
                return tabPressed;
            }
        }

        public ColumnSelectorItem ResultingColumnSelectorItem
        {
            get
            {
                return resultingColumnSelectorItem;
            }
        }

        public ColumnSelectorItem GetFirstColumnSelectorItem()
        {
            return columnSelector.GetFirstColumnSelectorItem();
        }

        /// <summary>
        /// Clicks that leave the selection empty keep the form open.
        /// </summary>
        private void ColumnMightHaveBeenClicked()
        {
            if (!this.TrySetSelection())
            {
                return;
            }

            this.DialogResult = DialogResult.OK;

            // Deactivate is detached before Close, so the Deactivate handler cannot run ForceClose
            // again while the form closes and overwrite DialogResult.
            this.Deactivate -= ColumnSelectorDropDown_Deactivate;
            this.Close();
        }

        private void ColumnSelectorDropDown_Deactivate(object sender, EventArgs e)
        {
            this.ForceClose();
        }

        private void ColumnSelectorDropDown_Load(object sender, EventArgs e)
        {
            columnSelector.DataTable = table;

            // A column start item is reselected by name; an expression start item selects the
            // selector's expression entry.
            if (this.startingColumnSelectorItem != null && this.startingColumnSelectorItem.IsColumn)
            {
                this.columnSelector.Select(this.startingColumnSelectorItem.Column.Properties.Name);
            }

            if (this.startingColumnSelectorItem != null && this.startingColumnSelectorItem.IsExpression)
            {
                this.columnSelector.SelectExpressionItem();
            }
        }

        private void ColumnSelector_ColumnSelectionChanged(object sender, EventArgs e)
        {
            // Keeps ResultingColumnSelectorItem current before the owner is notified, so the owner
            // reads the new item.
            TrySetSelection();
            if (ColumnSelectionChanged != null)
            {
                ColumnSelectionChanged(this, EventArgs.Empty);
            }
        }

        private void ColumnSelector_EscapePressed(object sender, EventArgs e)
        {
            this.ForceClose();
        }

        private void DataViewColumnSelector_ColumnSelectionClick(object sender, EventArgs e)
        {
            this.ColumnMightHaveBeenClicked();
        }

        private void DataViewColumnSelector_ColumnSelectionDoubleClick(object sender, EventArgs e)
        {
            this.ColumnMightHaveBeenClicked();
        }

        /// <summary>
        /// Shared by Deactivate, Escape and Tab. Any non-empty selection closes with OK, so the
        /// highlighted item is committed by the owner; only an empty selection gives Abort.
        /// </summary>
        private void ForceClose()
        {
            if (this.TrySetSelection())
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Abort;
            }

            this.Deactivate -= ColumnSelectorDropDown_Deactivate;
            this.Close();
        }

        private void TabPressed()
        {
            tabPressed = true;
            this.ForceClose();
        }

        /// <summary>
        /// Keeps only the first selected item. An empty selection returns false and leaves the
        /// previous result as it was.
        /// </summary>
        private bool TrySetSelection()
        {
            IList<ColumnSelectorItem> selection = columnSelector.GetSelection();

            if (selection.Count == 0)
            {
                return false;
            }

            resultingColumnSelectorItem = selection[0];

            return true;
        }
    }
}
