/*
 * Drives the right-click menus and property dialog of a table visualization shown in a web view.
 * The base constructor subscribes HandleRightClick to the view's RightClick event.
 * HandleRightClick stores the click point and calls ShowContextMenu, which uses the header menu
 * from ResolveContextMenu for header cells and the shared ContextMenuStrip for anything else. The
 * stored rightClick point is shared state: ReplaceValuesHandler reads it, and
 * ContextMenuStripClosed uses it to clear the click mark. The header menu stores the clicked Cell
 * in its Tag, and ColumnContextMenuClick reads it back from there. The other overrides supply menu
 * items, dialog pages and the help topic to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using ApplicationPropertyPages = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Forms.WebView
{
    [DoNotUseOutsideAssembly]
    internal sealed class TablePlotWebViewController : TabularPlotWebViewController<TablePlotWebView, TablePlot>
    {
        #region Delegates

        /// <summary>
        /// Fired from the webview for a right-click.
        /// </summary>
        protected override void HandleRightClick(object sender, TabularWebView<TablePlot>.TableMouseClickEventArgs e)
        {
            // Stored before the menu opens, because the replace-values handler and the close
            // handler later need this same point after the click event is gone.
            rightClick = e.Point;
            // The menu is placed at the current screen cursor position, not at e.Point; e.Point is
            // kept only for the calls made back into the view.
            ShowContextMenu(System.Windows.Forms.Control.MousePosition, e.Cell);
        }
        #endregion

        #region Init

        /// <summary>
        /// Create a new instance tied to the given view.
        /// </summary>
        public TablePlotWebViewController(TablePlotWebView view)
            : base(view)
        {
        }

        protected override ToolStripMenuItem CreateReplaceValuesMenuItem()
        {
            // Offered only for a clicked non-header cell whose data has a table reference;
            // returning null adds no replace-values item.
            if (View.TryGetClickedCell(out var cell) && cell.CellType != TableCellType.Header && Model.Data.DataTableReference != null)
            {
                return ContextMenuUtilities.CreateReplaceValue(ReplaceValuesHandler);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Adds Copy cell items above the default ones
        /// </summary>
        protected override ToolStripItemCollection AddCopyCellMenuItems(ContextMenuStrip contextMenu)
        {
            var copyCellMenuItems = base.AddCopyCellMenuItems(contextMenu);
            if (View.TryGetClickedCell(out var cell))
            {
                // The copy items are appended to the collection the base call returned, so they
                // come after any base items it already holds.
                TableCopyCellContextMenuUtilities.AddCopyCellItems(copyCellMenuItems, Model, cell, CopyCellHandler, cell.ColumnIndex);
            }

            return copyCellMenuItems;
        }

        protected override void AddToolContextMenuItems(ContextMenuStrip contextMenu)
        {
            // With no clicked cell, only the base tool items are added.
            if (!View.TryGetClickedCell(out var cell))
            {
                base.AddToolContextMenuItems(contextMenu);
                return;
            }

            // Collects items in a detached collection so they can be added to the menu in one
            // batch, and only when there are any.
            var allItems = new ToolStripItemCollection(contextMenu, Array.Empty<ToolStripItem>());

            if (Model.IsAttached && cell != null)
            {
                // Only value cells get cell tools; for other cell types allItems stays empty and
                // only the base items follow.
                if (cell.CellType == TableCellType.Value)
                {
                    // cell.ColumnIndex is used directly as an index into TableColumns.
                    var toolContext = new TablePlotCellContext(Model, Model.TableColumns[cell.ColumnIndex], cell.DataValue);

                    // Built-in tools
                    ToolsMenuHelper.PopulateToolsMenu(Model.Context.GetService<IServiceProvider>(), MenuCategory.Default, toolContext, allItems);

                    // En-internal tools
                    ToolStripItemCollection engUtilItems = new ToolStripItemCollection(contextMenu, Array.Empty<ToolStripItem>());
                    // A second pass with the extra true argument fills its own collection. Those
                    // items are nested in a submenu placed after the built-in ones, and the
                    // submenu appears only when that pass produced at least one item.
                    ToolsMenuHelper.PopulateToolsMenu(Model.Context.GetService<IServiceProvider>(), MenuCategory.Default, toolContext, engUtilItems, true);
                    if (engUtilItems.Count > 0)
                    {
                        var engUtilMenu = new ToolStripMenuItem("ENGINEERING INTERNAL (Cell)");
                        engUtilMenu.DropDownItems.AddRange(engUtilItems);
                        allItems.Add(engUtilMenu);
                    }
                }

                if (allItems.Count > 0)
                {
                    contextMenu.Items.AddRange(allItems);
                }
            }

            // The base tool items are always appended last, after any cell-specific ones.
            base.AddToolContextMenuItems(contextMenu);
        }

        /// <summary>
        /// The base one doesn't reset the RightClickRow and RightClickColumn, and they have to be reset when the menu is closed
        /// </summary>
        protected override void ContextMenuStripClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            base.ContextMenuStripClosed(sender, e);
            // Runs after the base cleanup and clears the view's right-click mark at the point
            // saved in HandleRightClick.
            View.ClearRightClickIndication(rightClick);
        }

        /// <summary>
        /// Creates the Table-plot-specific menu items
        /// </summary>
        protected override ToolStripItem[] CreatePlotSpecificMenuItems()
        {
            // Without advanced visualization properties, the resize and row-height entries are
            // left out and only the base items are returned.
            if (!IsAdvancedVisualizationPropertiesAvailable())
            {
                return base.CreatePlotSpecificMenuItems();
            }

            var toolItems = new List<ToolStripItem>();

            var resizeColumns = new ToolStripMenuItem(
                Resources.TablePlotContextMenuResizeColumnsToFit);
            resizeColumns.Click += delegate
            {
                // The web client don't have all the needed information, so resizing there cannot be done.
                // For that reason, handling it in the webview for now.
                View.ResizeToFit();
            };

            toolItems.Add(resizeColumns);
            // The row-height submenu is built anew on each call, so its check mark reflects the
            // current Model.RowHeight.
            toolItems.Add(CreateRowHeightMenu());

            return toolItems.ToArray();
        }

        /// <summary>
        /// Disposes any components used by this instance.
        /// </summary>
        /// <param name="disposing">Flag indicating if managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // The header menu is disposed after the base cleanup, and the field is set to null so
            // a repeated Dispose skips it.
            base.Dispose(disposing);
            if (headerContextMenu != null)
            {
                headerContextMenu.Dispose();
                headerContextMenu = null;
            }
        }

        /// <summary>
        /// Gets the specific help topic for property dialog.
        /// </summary>
        protected override string GetHelpTopicId()
        {
            return "101000";
        }

        /// <summary>
        /// Initialize the property dialog.
        /// </summary>
        /// <remarks>
        /// The callback property of each page is used to lazy load pages in plot dialogs. Property pages that do not
        /// depend on a specific plot type should be loaded in the plot property dialog itself.
        /// </remarks>
        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            // ===========================================================================================
            // New (3.5):
            // when adding new page to once of the plot you also need to add the page to the other plot to mirror
            // the view.
            propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, delegate(object _) { return new GeneralPropertyPage(Model, "101002"); });
            // Each page gets a factory delegate, so its constructor only runs when the dialog asks
            // for the page.
            propertyDialog.AddPage(Resources.DataPropertyDialogTitle, delegate(object _) { return new DataPropertyPage(Model, "101024"); });
            // ApplicationProperty dialog has not been moved to Framework (together with general).
            propertyDialog.AddPage(ApplicationPropertyPages.AppearancePropertyDialogTitle, delegate(object _) { return new TableAppearancePropertyPage(Model, "101003"); });
            propertyDialog.AddPage(
                Resources.FontsDialogTitle,
                delegate(object _)
                {
                    return new FontPropertyPage(
                        new[]
                        {
                                new FontSettings(
                                    Resources.TableLabelsFontSettingsName,
                                    Model,
                                    TablePlotBase.PropertyNames.TableFont),
                                new FontSettings(
                                    Resources.TableHeadersFontSettingsName,
                                    Model,
                                    TablePlotBase.PropertyNames.TableHeaderFont),
                                new FontSettings(
                                    Resources.LegendLabelsFontSettingsName,
                                    Model.Legend,
                                    Legend.PropertyNames.Font),
                                new FontSettings(
                                    Resources.DescriptionFontSettingsName,
                                    Model,
                                    Visualization.PropertyNames.DescriptionFont),
                                new FontSettings(
                                    Resources.LimitingMarkingsEmptyMessageFontSettingsName,
                                    Model.Data,
                                    VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
                        },
                        "101026",
                        Model);
                });
            propertyDialog.AddPage(Resources.ColumnsPropertyDialogTitle, delegate(object _) { return new TableColumnPropertyPage(Model, "101010"); });
            // The virtual columns page is added only if at least one registered factory has its
            // required license enabled. For example, three factories with no enabled licenses add
            // no page. The outer Count check skips the license lookup when the registry is empty.
            var virtualColumnRegistry = Model.Context.GetService<VirtualColumnRegistry>();
            if (virtualColumnRegistry.Count > 0)
            {
                var licenseManager = Model.Context.GetService<LicenseManager>();
                if (virtualColumnRegistry.Count(factory => licenseManager.IsEnabled(factory.RequiredLicense)) > 0)
                {
                    propertyDialog.AddPage(Resources.TablePlotVirtualColumnsPageTitle, delegate(object _) { return new TablePlotVirtualColumnPage(Model, "101027"); });
                }
            }
            propertyDialog.AddPage(Resources.ColorsPropertyDialogTitle, delegate(object _) { return new ColoringPropertyPage(Model.Colorings, "101012"); });
            propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, delegate(object _) { return new ActionsPropertyPage(Model, "101035"); });
            propertyDialog.AddPage(Resources.SortOrderPropertyDialogTitle, delegate(object _) { return new TableSortOrderPropertyPage(Model, "101011"); });
            propertyDialog.AddPage(Resources.LegendPropertyPageTitle, delegate(object _) { return new LegendPropertyPage(Model.Legend, "101017"); });
            propertyDialog.AddPage(Resources.RulesPropertyDialogTitle, delegate(object _)
            {
                Model.TryGetFilterRules(out var filterRules);
                return new RulesPropertyPage(filterRules, "101031");
            });
            // The styling page exists only while this feature toggle is on.
            if (FeatureToggles.ShowStylingPropertyPages)
            {
                propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, delegate(object _) { return new StylingPropertyPage(Model.Visual, "9999999"); }); // New 3.3.1
            }
        }

        /// <summary>
        /// Only header cells get a dedicated menu. A null return makes ShowContextMenu fall back to
        /// the shared ContextMenuStrip.
        /// </summary>
        protected override ContextMenuStrip ResolveContextMenu(TableCell cell)
        {
            if (cell != null && cell.CellType == TableCellType.Header)
            {
                // One header menu is created lazily and reused for every header click; Dispose
                // releases it.
                if (headerContextMenu == null)
                {
                    headerContextMenu = new ContextMenuStrip();
                }

                // The previous contents are disposed before repopulating, so items from earlier
                // clicks do not pile up.
                ContextMenuUtilities.DisposeMenuContents(headerContextMenu);
                var allItems = new ToolStripItemCollection(headerContextMenu, Array.Empty<ToolStripItem>());

                int rowIndex = cell.RowIndex;
                int columnIndex = cell.ColumnIndex;

                var toolContext = new TablePlotColumnContext(Model, Model.TableColumns[columnIndex]);
                TableHeaderContextMenuUtilities.PopulateTableHeaderItems(headerContextMenu, allItems, Model.TableColumns, ColumnContextMenuClick,
                    IsAdvancedVisualizationPropertiesAvailable(), columnIndex, toolContext);
                headerContextMenu.Items.AddRange(allItems);

                // ColumnContextMenuClick reads this Cell back through menuItem.Owner.Tag to learn
                // which column the action applies to.
                headerContextMenu.Tag = new Cell(rowIndex, columnIndex);
                // If no header items were produced, null is returned and the generic menu is shown
                // instead, even though the header menu was rebuilt.
                if (allItems.Count > 0)
                {
                    return headerContextMenu;
                }
            }

            return null;
        }

        private ContextMenuStrip headerContextMenu;

        private Point rightClick;

        #region Overrides of VisualizationWebViewController<TablePlotWebView,TablePlot>

        /// <summary>
        /// This message-based overload does nothing here; table menus open through the
        /// HandleRightClick path instead.
        /// </summary>
        protected override void ShowContextMenu(Json.JsonBundle message)
        {
        }

        protected override bool AreValidCellIndicies(TableLayoutInternal layout, int row, int column)
        {
            // The row is shifted down by one before the bounds check, while the column is not. For
            // example, with 5 map rows, row 1 becomes 0 and is valid, row 6 becomes 5 and fails,
            // and row 0 becomes -1 and always fails.
            int modifiedRow = row - 1;
            int modifiedCol = column;
            if (modifiedRow < 0 || Model.CellMap.RowCount <= modifiedRow ||
                modifiedCol < 0 || Model.CellMap.ColCount <= modifiedCol)
            {
                return false;
            }

            return true;
        }
        #endregion

        private void ColumnContextMenuClick(object sender, EventArgs e)
        {
            // Both casts rely on the sender being an item of the header menu, whose Tag was set to
            // a Cell in ResolveContextMenu.
            var menuItem = (ToolStripMenuItem) sender;
            var cell = (Cell) menuItem.Owner.Tag;

            // The switch dispatches on the item Name; a name not listed here does nothing.
            switch (menuItem.Name)
            {
                case "moveFirst":
                    TableHeaderContextMenuUtilities.MoveTableColumn(cell.ColumnIndex, 0, Model.TableColumns);
                    break;
                case "moveLast":
                    // Moves the column to the last index, Count - 1.
                    TableHeaderContextMenuUtilities.MoveTableColumn(cell.ColumnIndex, Model.TableColumns.Count - 1, Model.TableColumns);
                    break;
                case "remove":
                    // Only the remove case checks bounds; the other cases index TableColumns
                    // directly.
                    if (cell.ColumnIndex >= 0 && cell.ColumnIndex < Model.TableColumns.Count)
                    {
                        Model.TableColumns.RemoveAt(cell.ColumnIndex);
                    }

                    break;
                case "columnWidth":
                    var dialog = new ColumnWidthDialog();
                    dialog.ColumnWidth = Model.TableColumns[cell.ColumnIndex].Width;

                    if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    {
                        // The entered width is clamped to the range 30 to 10000. For example, 5
                        // becomes 30, 20000 becomes 10000, and 250 stays 250.
                        int width = dialog.ColumnWidth;
                        // apply limits
                        width = Math.Max(width, 30);
                        width = Math.Min(width, 10000);
                        Model.TableColumns[cell.ColumnIndex].Width = width;
                    }

                    break;
                case "properties":
                    // Opens the Columns page scoped to the clicked column's node.
                    ShowProperties(Resources.ColumnsPropertyDialogTitle, new PropertyContext(Model.TableColumns[cell.ColumnIndex].Node));
                    break;
            }
        }

        private void ReplaceValuesHandler(object sender, EventArgs e)
        {
            // Does nothing unless the model is attached and a clicked cell is still available; a
            // fresh layout is built for the popout.
            if (Model.IsAttached && View.TryGetClickedCell(out var cell))
            {
                var layout = View.CreateLayout(Model);
                // Uses the point stored at right-click time, not the position where the menu item
                // was clicked.
                View.InvokeReplaceValuesPopoutForRightClickedCell(rightClick, Model, layout, cell.RowIndex, cell.ColumnIndex);
            }
        }

        private void CopyCellHandler(object sender, EventArgs e)
        {
            if (View.TryGetClickedCell(out var cell))
            {
                TableCopyCellContextMenuUtilities.HandleCopyCell(sender, cell);
            }
        }

        private ToolStripItem CreateRowHeightMenu()
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(Resources.TablePlotRowHeightContextMenu);

            // Heights and labels are paired by index and the loop runs over rowHeights.Length, so
            // the two arrays must stay the same length.
            int[] rowHeights = { 1, 2, 3, 4, 6, 8, 10 };
            string[] rowHeightsLabels = { Resources.TablePlotRowHeightContextMenu_1, Resources.TablePlotRowHeightContextMenu_2, Resources.TablePlotRowHeightContextMenu_3, Resources.TablePlotRowHeightContextMenu_4, Resources.TablePlotRowHeightContextMenu_6, Resources.TablePlotRowHeightContextMenu_8, Resources.TablePlotRowHeightContextMenu_10 };

            for (int i = 0; i < rowHeights.Length; i++)
            {
                ToolStripMenuItem rowHeightMenuItem = new ToolStripMenuItem(rowHeightsLabels[i]);
                // The height is boxed into Tag and unboxed in the click handler; the handler reads
                // the sender, not the loop variable.
                rowHeightMenuItem.Tag = rowHeights[i];
                // Only the entry equal to the current RowHeight is checked. A height not in the
                // list, such as 5, leaves all entries unchecked.
                rowHeightMenuItem.Checked = Model.RowHeight == rowHeights[i];
                rowHeightMenuItem.Click += delegate (object sender, EventArgs e)
                {
                    Model.RowHeight = (int)((ToolStripMenuItem)sender).Tag;
                };
                menuItem.DropDown.Items.Add(rowHeightMenuItem);
            }

            menuItem.DropDown.Items.Add(new ToolStripSeparator());

            ToolStripMenuItem rowHeightCustomMenuItem = new ToolStripMenuItem(Resources.TablePlotRowHeightContextMenuCustom);
            rowHeightCustomMenuItem.Click += delegate
            {
                // The custom entry opens the Appearance page with the RowHeight property as its
                // context.
                ShowProperties(ApplicationPropertyPages.AppearancePropertyDialogTitle, new PropertyContext(null, TablePlotBase.PropertyNames.RowHeight));
            };
            menuItem.DropDown.Items.Add(rowHeightCustomMenuItem);
            return menuItem;
        }
    }
}
