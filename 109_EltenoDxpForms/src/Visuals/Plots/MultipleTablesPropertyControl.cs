/*
 * Shows, for one visualization, the expressions that match its main table to secondary tables and
 * lets the user act on those matches. Once loaded, the control refreshes its list and checkbox
 * through UpdateControls whenever the visualization's match trigger fires, its mismatch-warning
 * property changes, or the data manager's column relations trigger fires. Clicking a matched item
 * either offers the other matching relations so one can be marked preferred, or, when no secondary
 * expression exists, opens a dialog to create a relation. The updatingControls flag is set during
 * a refresh, so the checkbox and button handlers ignore events the refresh itself causes.
 * Visualization must be set before the control loads.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.DataTableProperties;
using Elteno.Dxp.Forms.Data.Relations;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Property control for multiple table usage in visualizations
    /// </summary>
    [ToolboxItem(true)]
    [DoNotUseOutsideAssembly]
    internal sealed class MultipleTablesPropertyControl : UserControl
    {
        /// <summary>
        /// Created in the constructor rather than in InitializeComponent, and docked to fill
        /// panel1.
        /// </summary>
        private readonly MatchingExpressionListControl matchingExpressionListControl;
        /// <summary>
        /// True only while OnUpdateControls runs; the handlers read it through IsUpdating.
        /// </summary>
        private bool updatingControls;
        private ExternalEventManager eventManager;
        private Visualization visualization;
        private IContainer components;
        private CheckBox showMismatchedCategories;
        private Button manageVisualCombinationsButton;
        private Panel panel1;
        private Label columnsMatchedLabel;

        public MultipleTablesPropertyControl()
        {
            InitializeComponent();

            // InitializeComponent does not create a container, so one is made here before the
            // event manager is built on it.
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }

            matchingExpressionListControl = new MatchingExpressionListControl { Dock = DockStyle.Fill };
            panel1.Controls.Add(matchingExpressionListControl);

            eventManager = new ExternalEventManager(components);
            Load += OnLoad;
        }


        /// <summary>
        /// Gets or sets the visualization.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Visualization Visualization
        {
            get { return visualization; }
            set { visualization = value; }
        }

        private bool IsUpdating
        {
            get { return updatingControls; }
        }

        /// <summary>
        /// Updates the controls with the selected visualization values
        /// </summary>
        public void UpdateControls()
        {
            // Calls made during a refresh are dropped, and the flag is cleared in finally even if
            // the refresh throws.
            if (!updatingControls)
            {
                try
                {
                    updatingControls = true;
                    OnUpdateControls();
                }
                finally
                {
                    updatingControls = false;
                }
            }
        }

        public void HideShowMismatchedCategoriesControl()
        {
            showMismatchedCategories.Visible = false;
        }

        /// <summary>
        /// Releases the unmanaged resources used by this <see cref="MultipleTablesPropertyControl"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the container the event manager was built on, then drops the references
                // to the manager and the visualization.
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                eventManager = null;
                visualization = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Orders items by main expression, then by secondary expression, using current-culture
        /// comparison, with null items first. Example: items (a, x) and (a, y) tie on the main
        /// expression and are decided by x against y, giving a negative result. OnUpdateControls
        /// also treats a result of 0 as a duplicate.
        /// </summary>
        private static int CompareMatchedExpression(MatchingExpressionListControl.MatchedItem firstItem, MatchingExpressionListControl.MatchedItem secondItem)
        {
            if (firstItem == null && secondItem == null)
            {
                return 0;
            }

            if (firstItem == null || secondItem == null)
            {
                return firstItem == null ? -1 : 1;
            }

            MatchedExpression firstMatchedExpression = firstItem.MatchedExpression;
            MatchedExpression secondMatchedExpression = secondItem.MatchedExpression;
            int result = string.Compare(firstMatchedExpression.MainExpression, secondMatchedExpression.MainExpression, StringComparison.CurrentCulture);
            return result != 0 ? result : string.Compare(firstMatchedExpression.SecondaryExpression, secondMatchedExpression.SecondaryExpression, StringComparison.CurrentCulture);
        }

        private void OnLoad(object sender, EventArgs eventArgs)
        {
            if (visualization != null)
            {
                // Triggers are registered and the first refresh runs only when a visualization is
                // set; the UI handlers below are attached either way.
                var matchesTrigger = visualization.GetMultipleTableMatchesTrigger();
                Trigger showWarningsTrigger = Trigger.CreatePropertyTrigger(visualization, Visualization.PropertyNames.ShowMultipleTablesMismatchWarnings);
                var dataManager = visualization.Context.GetService<DataManager>();
                eventManager.AddEventHandler(UpdateControls, matchesTrigger, showWarningsTrigger, dataManager.ColumnRelations.ColumnRelationsTrigger);
                UpdateControls();
            }

            // Attached after the first refresh, so setting the checkbox during that refresh never
            // reaches its handler.
            manageVisualCombinationsButton.Click += ManageVisualCombinationsButtonClick;
            showMismatchedCategories.CheckStateChanged += ShowMismatchedCategoriesCheckedChanged;
            matchingExpressionListControl.MatchedItemClick += MatchingExpressionListControlOnMatchedItemClick;
        }

        private void MatchingExpressionListControlOnMatchedItemClick(object sender, MatchingExpressionListControl.MatchedItemClickEventArgs matchedItemClickEventArgs)
        {
            MatchingExpressionListControl.MatchedItem matchedItem = matchingExpressionListControl.MatchedItems[matchedItemClickEventArgs.Index];
            var matchedExpression = matchedItem.MatchedExpression;
            // With two or more matching relations, a drop-down lists every match after the first
            // one GetMatches yields; each menu item carries its ColumnRelation in Tag for
            // MenuItemOnClick.
            if (matchedItem.HasOtherMatchings)
            {
                var menu = new ToolStripDropDownMenu { ShowCheckMargin = false, ShowImageMargin = false };
                IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> enumerable = GetMatches(matchedExpression);
                int i = 0;
                foreach (Pair<MatchedColumnRelation, ColumnRelation> matchedColumnRelation in enumerable)
                {
                    if (i > 0)
                    {
                        ColumnExpressionParsed rightExpression = matchedColumnRelation.First.MatchedExpression;
                        // The label is the bare column name for a simple column, otherwise the
                        // unqualified expression text.
                        var toolStripMenuItem = new ToolStripMenuItem(rightExpression.IsSimpleColumn ? rightExpression.FirstColumnName : rightExpression.Unqualify().Expression) { Tag = matchedColumnRelation.Second };
                        toolStripMenuItem.Click += MenuItemOnClick;
                        menu.Items.Add(toolStripMenuItem);
                    }
                    i++;
                }

                menu.Show(this, matchedItemClickEventArgs.Position);
            }
            else if (string.IsNullOrEmpty(matchedItem.MatchedExpression.SecondaryExpression))
            {
                var dataManager = visualization.Context.GetService<DataManager>();
                using (var dialog = ColumnRelationDialog.CreateEditRightExpression(dataManager, matchedExpression.MainTableName, matchedExpression.MainExpression, matchedExpression.MainTransform, matchedExpression.SecondaryTableName))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        dataManager.ColumnRelations.Add(dialog.Relation);
                    }
                }
            }
        }

        private void MenuItemOnClick(object sender, EventArgs eventArgs)
        {
            var menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                // Tag holds the ColumnRelation stored when the menu was built.
                var columnRelation = (ColumnRelation)menuItem.Tag;
                visualization.Data.Relations.SetPreferred(columnRelation);
            }
        }

        private void OnUpdateControls()
        {
            // After load, setting Checked raises CheckStateChanged, which the handler ignores
            // because IsUpdating is true.
            showMismatchedCategories.Checked = visualization.ShowMultipleTablesMismatchWarnings;
            var items = new List<MatchingExpressionListControl.MatchedItem>();
            foreach (MatchedExpression matchedExpression in visualization.Data.Relations.GetUsedMatches())
            {
                // Stays true unless a match without a secondary expression has a main expression
                // that fails to type-check or uses non-row methods; if the main table is not found
                // in the data manager, the flag also stays true.
                bool expressionIsRowFunction = true;

                if (matchedExpression.SecondaryExpression == null)
                {
                    try
                    {
                        var mainTableName = matchedExpression.MainTableName;

                        DataTable table;
                        if (visualization.Context.GetService<DataManager>().Tables.TryGetValue(mainTableName, out table))
                        {
                            var parsed = matchedExpression.GetMainExpression().CreateTypecheckedExpression(new QualifiedTypeCheckContext(table), matchedExpression.MainTableName, new Settings(false, false, false, false));
                            if (!parsed.ContainsOnlyRowMethods())
                            {
                                expressionIsRowFunction = false;
                            }
                        }
                    }
                    catch (ExpressionException)
                    {
                        expressionIsRowFunction = false;
                    }
                }

                MatchingExpressionListControl.MatchedItem matchedItem = new MatchingExpressionListControl.MatchedItem(matchedExpression, HasOtherMatchings(matchedExpression), expressionIsRowFunction);
                // Items that compare equal on both expressions are kept once, with the first one
                // seen winning, before sorting.
                if (!items.Exists(item => CompareMatchedExpression(item, matchedItem) == 0))
                {
                    items.Add(matchedItem);
                }
            }
            items.Sort(CompareMatchedExpression);
            matchingExpressionListControl.MatchedItems = items;
        }

        /// <summary>
        /// Determines if this matched expression has any other matchings
        /// </summary>
        private bool HasOtherMatchings(MatchedExpression matchedExpression)
        {
            // Stops at the second match. Example: one match gives false; two or more give true
            // without enumerating the rest.
            IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> enumerable = GetMatches(matchedExpression);
            int i = 0;
            foreach (Pair<MatchedColumnRelation, ColumnRelation> matchedColumnRelation in enumerable)
            {
                i++;

                if (i > 1)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Parses the main expression against the data manager, then asks the visualization's
        /// relations for those matching the secondary table.
        /// </summary>
        private IEnumerable<Pair<MatchedColumnRelation, ColumnRelation>> GetMatches(MatchedExpression matchedExpression)
        {
            DataManager dataManager = visualization.Context.GetService<DataManager>();
            DataTable secondDataTable = dataManager.Tables[matchedExpression.SecondaryTableName];
            var mainExpression = ColumnExpressionParsed.Create(matchedExpression.MainExpression, dataManager);
            return visualization.Data.Relations.GetMatchingRelations(mainExpression, secondDataTable);
        }

        private void ManageVisualCombinationsButtonClick(object sender, EventArgs e)
        {
            // Ignored during a refresh and when the visualization has no data table; otherwise the
            // table's properties dialog opens modally on its column relations tab.
            if (IsUpdating)
            {
                return;
            }

            var dataTable = visualization.Data.DataTableReference;
            if (dataTable == null)
            {
                return;
            }

            using (var dlg = new DataTablePropertiesDialog(visualization.Context.GetService<DataManager>(), dataTable, true))
            {
                dlg.SelectColumnRelationsTab();
                dlg.ShowDialog(this);
            }
        }

        private void ShowMismatchedCategoriesCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            // Writes the user's choice back to the visualization; changes made by OnUpdateControls
            // itself are filtered out above.
            visualization.ShowMultipleTablesMismatchWarnings = showMismatchedCategories.Checked;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MultipleTablesPropertyControl));
            showMismatchedCategories = new CheckBox();
            manageVisualCombinationsButton = new Button();
            panel1 = new Panel();
            columnsMatchedLabel = new Label();
            SuspendLayout();
            // 
            // showMismatchedCategories
            // 
            resources.ApplyResources(showMismatchedCategories, "showMismatchedCategories");
            showMismatchedCategories.Name = "showMismatchedCategories";
            showMismatchedCategories.UseVisualStyleBackColor = true;
            // 
            // manageVisualCombinationsButton
            // 
            resources.ApplyResources(manageVisualCombinationsButton, "manageVisualCombinationsButton");
            manageVisualCombinationsButton.Name = "manageVisualCombinationsButton";
            manageVisualCombinationsButton.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            resources.ApplyResources(panel1, "panel1");
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Name = "panel1";
            // 
            // columnsMatchedLabel
            // 
            resources.ApplyResources(columnsMatchedLabel, "columnsMatchedLabel");
            columnsMatchedLabel.Name = "columnsMatchedLabel";
            // 
            // MultipleTablesPropertyControl
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(columnsMatchedLabel);
            Controls.Add(panel1);
            Controls.Add(showMismatchedCategories);
            Controls.Add(manageVisualCombinationsButton);
            Name = "MultipleTablesPropertyControl";
            resources.ApplyResources(this, "$this");
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
