/*
 * Lists the column relations that involve one data table and lets the user add, edit and delete
 * them through dialogs and confirmation boxes. Setting DataTable rebuilds the list. Each relation
 * is turned so that this control's table is on the left, the relations are sorted by the other
 * table, and they are grouped under one header row per right table. Every change goes to the
 * ColumnRelations collection of the DataManager found as an ancestor of the table, then raises
 * ColumnRelationsChanged and rebuilds the list, which also refreshes which buttons are enabled.
 * Only GetOrderedColumnRelations and UpdateEnabledStatus check for a null table; the add, edit and
 * delete paths expect DataTable to be set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data.Relations;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataTableProperties
{
    /// <summary>
    /// A control for displaying and editing column relations.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ColumnRelationsControl : UserControl
    {
        private DataTable dataTable;
        private System.ComponentModel.IContainer components;
        private Button newButton;
        private Button editButton;
        private Button deleteButton;
        private ListViewWithCustomHeader columnRelationsListView;
        private ColumnHeader leftTableHeader;
        private ColumnHeader rightTableHeader;
        private Panel panel1;

        /// <summary>
        /// Initializes a new instance of the ColumnRelationsControl class.
        /// </summary>
        public ColumnRelationsControl()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so it overrides the designer's single selection
            // and allows deleting several rows at once; UpdateEnabledStatus still limits editing
            // to exactly one selected row.
            this.columnRelationsListView.MultiSelect = true;
        }

        /// <summary>
        /// An event fired when a column relation has been changed.
        /// </summary>
        public event EventHandler ColumnRelationsChanged;

        /// <summary>
        /// Gets or sets the data table of the control.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return this.dataTable;
            }

            set
            {
                this.dataTable = value;

                // Setting null gives an empty list and disables the New button.
                UpdateItems();
            }
        }

        /// <summary>
        /// The add dialog is created for this table. Only OK adds the relation, raises the event
        /// and rebuilds the list; a cancelled dialog changes nothing.
        /// </summary>
        private void AddNewColumnRelation()
        {
            var dataManager = ((DocumentNode)this.dataTable).Context.GetAncestor<DataManager>();
            var columnRelations = dataManager.ColumnRelations;

            using (var addColumnRelationDialog = ColumnRelationDialog.CreateAddDialog(dataManager, DataTable))
            {
                if (addColumnRelationDialog.ShowDialog(this) == DialogResult.OK)
                {
                    var columnRelation = addColumnRelationDialog.Relation;

                    columnRelations.Add(columnRelation);
                    OnColumnRelationsChanged();

                    UpdateItems();
                }
            }
        }

        private void ColumnRelationsListBoxResize(object sender, EventArgs e)
        {
            // Keeps the two columns at equal widths as the control resizes.
            this.columnRelationsListView.SpaceTwoColumnsEqually();
        }

        private void ColumnRelationsListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateEnabledStatus();
        }

        private void DeleteButtonClick(object sender, EventArgs e)
        {
            // With more than one row selected, a generic confirmation is shown that names no
            // relation. With one or no row selected, control goes to DeleteColumnRelation, whose
            // message names both expressions.
            var count = columnRelationsListView.SelectedItems.Count;
            if (count > 1)
            {
                var result = MessageBoxUtilities.ShowLocalized(
                    this,
                    Resources.DeleteColumnRelationTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxDefaultButton.Button2,
                    MessageBoxIcon.Warning,
                    Resources.DeleteMultipleColumnMatches,
                    Array.Empty<object>()
                );
                if (result == DialogResult.Yes)
                {
                    var relations = ((DocumentNode)this.dataTable).Context.GetAncestor<DataManager>().ColumnRelations;
                    foreach (ListViewItem listViewItem in columnRelationsListView.SelectedItems)
                    {
                        // Only selected items whose Tag is a ColumnRelation are removed; any
                        // selected item with another Tag or none is skipped.
                        if (listViewItem.Tag is ColumnRelation columnRelation)
                        {
                            relations.RemoveInternal(columnRelation);
                        }
                    }

                    OnColumnRelationsChanged();

                    UpdateItems();
                }
            }
            else
            {
                // With nothing selected this returns null and the click does nothing.
                var columnRelation = GetSelectedColumnRelation();
                if (columnRelation == null)
                {
                    return;
                }

                DeleteColumnRelation(columnRelation);
            }
        }

        private void DeleteColumnRelation(ColumnRelation columnRelation)
        {
            string leftColumnExpressionString;
            string rightColumnExpressionString;

            // A side that is a single column is shown by its qualified column name; any other
            // expression is pretty-printed. Both strings fill the confirmation message.
            var parsedLeft = columnRelation.GetLeftExpression();
            var parsedRight = columnRelation.GetRightExpression();
            if (parsedLeft.IsSimpleColumn)
            {
                leftColumnExpressionString = parsedLeft.FirstColumnNameQualified.ToString();
            }
            else
            {
                leftColumnExpressionString = parsedLeft.PrettyPrint();
            }
            if (parsedRight.IsSimpleColumn)
            {
                rightColumnExpressionString = parsedRight.FirstColumnNameQualified.ToString();
            }
            else
            {
                rightColumnExpressionString = parsedRight.PrettyPrint();
            }
            var result = MessageBoxUtilities.ShowLocalized(
                this,
                Resources.DeleteColumnRelationTitle,
                MessageBoxButtons.YesNo,
                MessageBoxDefaultButton.Button2,
                MessageBoxIcon.Warning,
                Resources.DeleteColumnRelation,
                new object[] { leftColumnExpressionString, rightColumnExpressionString }
            );
            // The box defaults to its second button, No, so pressing Enter does not delete.
            if (result == DialogResult.Yes)
            {
                ((DocumentNode)this.dataTable).Context.GetAncestor<DataManager>().ColumnRelations.RemoveInternal(columnRelation);

                OnColumnRelationsChanged();

                UpdateItems();
            }
        }

        private void EditButtonClick(object sender, EventArgs e)
        {
            var columnRelation = GetSelectedColumnRelation();
            if (columnRelation == null)
            {
                return;
            }

            EditColumnRelation(columnRelation);
        }

        private void EditColumnRelation(ColumnRelation columnRelation)
        {
            var dataManager = ((DocumentNode)this.dataTable).Context.GetAncestor<DataManager>();

            using (var editColumnRelationDialog = ColumnRelationDialog.CreateEditDialog(dataManager, columnRelation))
            {
                if (editColumnRelationDialog.ShowDialog(this) == DialogResult.OK)
                {
                    var relations = dataManager.ColumnRelations;
                    // Editing replaces the relation: the old one is removed and the dialog's
                    // result is added, rather than the old object being changed.
                    relations.RemoveInternal(columnRelation);
                    relations.Add(editColumnRelationDialog.Relation);

                    OnColumnRelationsChanged();

                    UpdateItems();
                }
            }
        }

        /// <summary>
        /// Keeps the relations whose left or right table is this table. A relation whose right side
        /// is this table is inverted, so this table is always on the left. The result is ordered by
        /// right table name, then by left and right expression text. For example, a relation
        /// Orders–Customers shown for Customers becomes Customers–Orders.
        /// </summary>
        private IEnumerable<ColumnRelation> GetOrderedColumnRelations()
        {
            if (dataTable == null)
            {
                return new List<ColumnRelation>();
            }

            return
                ((DocumentNode)this.dataTable).Context.GetAncestor<DataManager>()
                    .ColumnRelations.Where(columnRelation => columnRelation.LeftTableName == dataTable.Name || columnRelation.RightTableName == dataTable.Name)
                    .Select(
                        columnRelation => columnRelation.LeftTableName == dataTable.Name ? columnRelation : columnRelation.Inverted())
                    .OrderBy(descriptor => descriptor.RightTableName)
                    .ThenBy(descriptor => descriptor.GetLeftExpression().ToString())
                    .ThenBy(descriptor => descriptor.GetRightExpression().ToString());
        }

        /// <summary>
        /// Returns the Tag of the first selected item; null when nothing is selected or that Tag is
        /// not a ColumnRelation.
        /// </summary>
        private ColumnRelation GetSelectedColumnRelation()
        {
            if (columnRelationsListView.SelectedItems.Count < 1)
            {
                return null;
            }

            return columnRelationsListView.SelectedItems[0].Tag as ColumnRelation;
        }

        private void NewButtonClick(object sender, EventArgs e)
        {
            AddNewColumnRelation();
        }

        private void OnColumnRelationsChanged()
        {
            ColumnRelationsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateEnabledStatus()
        {
            var hasSelection = GetSelectedColumnRelation() != null;
            // New needs a table and more than one table in the collection. Edit needs exactly one
            // selected row; Delete needs only a first selected row that holds a relation.
            this.newButton.Enabled = this.dataTable != null && ((DocumentNode)this.dataTable).Context.GetAncestor<DataTableCollection>().Count > 1;
            this.editButton.Enabled = hasSelection && this.columnRelationsListView.SelectedItems.Count == 1;
            this.deleteButton.Enabled = hasSelection;
        }

        private void UpdateItems()
        {
            this.columnRelationsListView.BeginUpdate();
            try
            {
                this.columnRelationsListView.Items.Clear();

                // Because the relations are sorted by right table, a header row is written each
                // time the right table name changes. For example, relations to A, A, B give header
                // A, two rows, header B, one row.
                var currentRightTable = string.Empty;
                foreach (var columnRelation in GetOrderedColumnRelations())
                {
                    var leftTable = columnRelation.LeftTableName;
                    var rightTable = columnRelation.RightTableName;
                    if (currentRightTable != rightTable)
                    {
                        currentRightTable = rightTable;
                        columnRelationsListView.AddHeaderListViewItem(new[] { leftTable, currentRightTable });
                    }

                    // The cells show unqualified names, since the header row already names both
                    // tables.
                    ColumnExpressionParsed parsedLeft = columnRelation.GetLeftExpression();
                    var unQualifiedLeft =
                        parsedLeft.IsSimpleColumn
                            ? parsedLeft.FirstColumnName
                            : parsedLeft.Unqualify().ToString();
                    ColumnExpressionParsed parsedRight = columnRelation.GetRightExpression();
                    var unQualifiedRight =
                        parsedRight.IsSimpleColumn
                            ? parsedRight.FirstColumnName
                            : parsedRight.Unqualify().ToString();
                    var item = new ListViewItem(new[] { unQualifiedLeft, unQualifiedRight })
                    {
                        // The Tag holds the relation as turned for this table; edit and delete act
                        // on this object.
                        Tag = columnRelation
                    };

                    this.columnRelationsListView.Items.Add(item);
                }
            }
            finally
            {
                // EndUpdate sits in finally so that list drawing resumes even if building the
                // items throws.
                this.columnRelationsListView.EndUpdate();
            }

            // Clearing the items drops the selection, so the button states and column widths are
            // refreshed after each rebuild.
            UpdateEnabledStatus();
            this.columnRelationsListView.SpaceTwoColumnsEqually();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnRelationsControl));
            this.newButton = new Button();
            this.editButton = new Button();
            this.deleteButton = new Button();
            this.columnRelationsListView = new ListViewWithCustomHeader();
            this.leftTableHeader = new ColumnHeader();
            this.rightTableHeader = new ColumnHeader();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // newButton
            // 
            resources.ApplyResources(this.newButton, "newButton");
            this.newButton.Name = "newButton";
            this.newButton.UseVisualStyleBackColor = true;
            this.newButton.Click += new EventHandler(this.NewButtonClick);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new EventHandler(this.EditButtonClick);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new EventHandler(this.DeleteButtonClick);
            // 
            // columnRelationsListView
            // 
            this.columnRelationsListView.Columns.AddRange(new ColumnHeader[] { this.leftTableHeader, this.rightTableHeader });
            resources.ApplyResources(this.columnRelationsListView, "columnRelationsListView");
            this.columnRelationsListView.FullRowSelect = true;
            this.columnRelationsListView.HeaderStyle = ColumnHeaderStyle.None;
            this.columnRelationsListView.HideSelection = false;
            this.columnRelationsListView.MultiSelect = false;
            this.columnRelationsListView.Name = "columnRelationsListView";
            this.columnRelationsListView.UseCompatibleStateImageBehavior = false;
            this.columnRelationsListView.View = View.Details;
            this.columnRelationsListView.SelectedIndexChanged += new EventHandler(this.ColumnRelationsListBoxSelectedIndexChanged);
            this.columnRelationsListView.Resize += new EventHandler(this.ColumnRelationsListBoxResize);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.newButton);
            this.panel1.Controls.Add(this.deleteButton);
            this.panel1.Controls.Add(this.editButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // ColumnRelationsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.columnRelationsListView);
            this.Controls.Add(this.panel1);
            this.Name = "ColumnRelationsControl";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
