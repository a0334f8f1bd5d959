/*
 * Builds and handles the right-click context menus for a details-on-demand table shown in a web
 * view, and sets up its property dialog pages. A right click first records the clicked cell's row
 * and column and the click point in fields. The menu builders and click handlers later read those
 * fields to decide which copy, replace, header and row-height items to offer and what they act on.
 * GetTiltMode decides whether the grid's rows or its columns correspond to the plot's table
 * columns, and the index arithmetic changes with it. Closing the menu clears the right-click
 * highlight at the stored point.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Data.Export;
using System.Drawing;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Forms.Data.Export;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Forms.WebView
{
    [DoNotUseOutsideAssembly]
    internal sealed class DetailsOnDemandWebViewController : TabularPlotWebViewController<DetailsOnDemandWebView, DetailsOnDemandTablePlot>
    {
        /// <summary>
        /// Resolved layout orientation: with vertical headers the column names run down the first
        /// grid column, so grid rows and columns swap roles relative to the cell map.
        /// </summary>
        internal enum TiltMode
        {
            HorizontalHeaders, 
            VerticalHeaders
        }

        /// <summary>
        /// Grid indices of the last right-clicked cell, or -1 for both when the click hit no cell;
        /// every later menu builder and handler reads these rather than taking the cell as an
        /// argument.
        /// </summary>
        private int currentColumn;
        private int currentRow;
        /// <summary>
        /// Screen point of the last right click; used both to clear the highlight when the menu
        /// closes and to place the replace-values popout.
        /// </summary>
        private Point rightClick;

        public DetailsOnDemandWebViewController(DetailsOnDemandWebView view) 
            : base(view)
        {
        }

        /// <summary>
        /// Adds copy-cell items to the base items by mapping the stored grid indices into cell-map
        /// coordinates. With vertical headers the grid column selects the data row and the grid row
        /// selects the table column, both shifted by one for the header; otherwise only the row is
        /// shifted. For example, vertical mode with row 3 and column 2 gives off_row 1 and off_col
        /// 2.
        /// </summary>
        protected override ToolStripItemCollection AddCopyCellMenuItems(ContextMenuStrip contextMenu)
        {
            var collection = base.AddCopyCellMenuItems(contextMenu);

            var row = currentRow;
            var column = currentColumn;

            // No cell was under the click, so only the base items apply.
            if(row < 0 || column < 0) {
                return collection;
            }

            var mode = GetTiltMode();

            int off_row = mode == TiltMode.VerticalHeaders ? column - 1 : row - 1;
            int off_col = mode == TiltMode.VerticalHeaders ? row - 1 : column;
           
            // corner
            if(mode == TiltMode.VerticalHeaders && column == 0) {
                // Row 0 of the header column is the empty corner cell, which has nothing to copy.
                if(row == 0) {
                    return collection;
                }
                // Any other header-column cell holds a column name: row 3 gives off_col 2, so the
                // copied value is the name of TableColumns[2] as plain text.
                TableCopyCellContextMenuUtilities.AddCopyCellValue(collection, CopyCellHandler);
                CopyCellValueContext context = new CopyCellValueContext(DataValue.Create(Model.TableColumns[off_col].Name), DataType.String, "text/plain");
                ToolsMenuHelper.PopulateToolsMenu(Model.Context.GetService<IServiceProvider>(), MenuCategory.Default, context, collection, false);
                // The tools menu is filled a second time, with the last argument true, into a
                // detached collection; any items it yields are grouped under one submenu instead
                // of mixing with the regular ones.
                var itemCollection = new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);
                ToolsMenuHelper.PopulateToolsMenu(Model.Context.GetService<IServiceProvider>(), MenuCategory.Default, context, itemCollection, true);
                if(itemCollection.Count > 0) {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem("ENGINEERING INTERNAL (Cell)");
                    menuItem.DropDownItems.AddRange(itemCollection);
                    collection.Add(menuItem);               
                }
                return collection;
            }

            // Indices outside the cell map, such as the header row in horizontal mode, which gives
            // off_row -1, add nothing.
            if(off_row < 0 || Model.CellMap.RowCount <= off_row || off_col < 0 || Model.CellMap.ColCount <= off_col) {
                return collection;
            }

            if(Model.IsAttached) {
                // The layout is rebuilt from the model to fetch the cell at the grid position; the
                // copy items receive the table column index separately as off_col.
                var cell = View.CreateLayout(Model).GetCells(new CellRange(row, column), TableCell.DefaultImageSizeProvider, false).FirstOrDefault();
                TableCopyCellContextMenuUtilities.AddCopyCellItems(collection, Model, cell, CopyCellHandler, off_col);
            }

            return collection;
        }
        protected override void ContextMenuStripClosed(object sender, ToolStripDropDownClosedEventArgs e) {
            base.ContextMenuStripClosed(sender, e);

            // Removes the highlight drawn at the right-click point once the menu goes away,
            // whichever item was chosen.
            View.ClearRightClickIndication(rightClick);
        }
        /// <summary>
        /// When advanced properties are available, the row-height menu replaces the base
        /// plot-specific items instead of being added to them.
        /// </summary>
        protected override ToolStripItem[] CreatePlotSpecificMenuItems()
        {
            if (!IsAdvancedVisualizationPropertiesAvailable())
            {
                return base.CreatePlotSpecificMenuItems();
            }
            return new []{ CreateRowHeightMenu() };
        }

        protected override string GetHelpTopicId()
        {
            return "312000";
        }

        /// <summary>
        /// The stored indices and point must be set before the menu is shown, because
        /// ResolveContextMenu and the handlers it wires read them.
        /// </summary>
        protected override void HandleRightClick(object sender, TabularWebView<DetailsOnDemandTablePlot>.TableMouseClickEventArgs e)
        {
            var cell = e.Cell;
            rightClick = e.Point;
            if (cell != null)
            {
                currentRow = cell.RowIndex;
                currentColumn = cell.ColumnIndex;
            }
            else
            {
                currentRow = -1;
                currentColumn = -1;
            }
            ShowContextMenu(Control.MousePosition, cell);

        }

        /// <summary>
        /// Old menu contents are disposed before rebuilding so that items from a previous opening
        /// do not pile up. Separators are cleaned last because the preceding sections are added
        /// conditionally and may leave adjacent or trailing separators.
        /// </summary>
        protected override void InitContextMenu(ContextMenuStrip contextMenu)
        {
            LicenseManager licenseManager = Model.Context.GetService<LicenseManager>(); 
            MenuItemRegistry menuItemRegistry = Model.Context.GetService<MenuItemRegistry>(); 
            ContextMenuUtilities.DisposeMenuContents(contextMenu);

            AddPlotSpecificItemsContextMenu(contextMenu);
            AddToolsContextMenu(contextMenu);
            AddCopyContextMenu(contextMenu, licenseManager, menuItemRegistry); 
            if (IsAdvancedVisualizationPropertiesAvailable())
            {
                contextMenu.Items.Add(new ToolStripMenuItem(Resources.PlotContextMenuProperties, null, delegate { ShowProperties(Resources.ColumnsPropertyDialogTitle, null); }));
            }
            ContextMenuUtilities.CleanupSeparators(contextMenu);
        }

        /// <summary>
        /// Pages are passed as factories, so each page object is created only when the dialog asks
        /// for it.
        /// </summary>
        protected override void InitPropertyDialog(PropertyDialog propertyDialog)
        {
            propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, delegate { return new TableAppearancePropertyPage(Model, "312001"); });
            propertyDialog.AddPage(Resources.FontsDialogTitle, delegate { return new FontPropertyPage(new[]
            {
                new FontSettings(Resources.TableLabelsFontSettingsName, Model, TablePlotBase.PropertyNames.TableFont), 
                new FontSettings(Resources.TableHeadersFontSettingsName, Model, TablePlotBase.PropertyNames.TableHeaderFont)
            }, "312004", Model); });
            propertyDialog.AddPage(Resources.ColumnsPropertyDialogTitle, delegate { return new TableColumnPropertyPage(Model, "312002"); });
            VirtualColumnRegistry virtualColumnRegistry = Model.Context.GetService<VirtualColumnRegistry>();
            if(virtualColumnRegistry.Count > 0)
            {
                LicenseManager licenseManager = Model.Context.GetService<LicenseManager>();
                // The virtual-columns page is offered only when at least one registered factory's
                // required license is enabled; an empty registry skips the license lookup
                // entirely.
                if(virtualColumnRegistry.Count(factory => licenseManager.IsEnabled(factory.RequiredLicense)) > 0)
                {
                    propertyDialog.AddPage(Resources.TablePlotVirtualColumnsPageTitle, delegate { return new TablePlotVirtualColumnPage(Model, "312005"); });
                }
            }
            propertyDialog.AddPage(Resources.SortOrderPropertyDialogTitle, delegate { return new TableSortOrderPropertyPage(Model, "312003"); });
        }

        protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
        {
        }

        /// <summary>
        /// Builds a fresh menu on each call. Header cells get column-management items only in
        /// horizontal mode; with vertical headers they fall through to the general cell menu.
        /// </summary>
        protected override ContextMenuStrip ResolveContextMenu(TableCell cell)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Clear();
            var mode = GetTiltMode();
            // Column header menu items
            if (cell != null && cell.CellType == TableCellType.Header && mode != TiltMode.VerticalHeaders)
            {
                var itemsCollection = new ToolStripItemCollection(menu, new ToolStripItem[0]);
                int row = cell.RowIndex; 
                int column = cell.ColumnIndex;
                TableHeaderContextMenuUtilities.PopulateTableHeaderItems(menu, itemsCollection, Model.TableColumns,
                    ColumnContextMenuClick,
                    IsAdvancedVisualizationPropertiesAvailable(), column, null);

                menu.Items.AddRange(itemsCollection);
                // The clicked header cell is stored on the menu so that ColumnContextMenuClick can
                // recover which column the chosen item applies to.
                menu.Tag = new Cell(row, column);

            }
            // Menu for cell or non-cell items
            else
            {
                if (IsAdvancedVisualizationPropertiesAvailable())
                {
                    var rowHeightMenu = CreateRowHeightMenu();
                    menu.Items.Add(rowHeightMenu);
                    menu.Items.Add(new ToolStripSeparator());
                }
                if (IsCopyAvailable())
                {
                    var copyToolStripMenuItem = new ToolStripMenuItem();
                    copyToolStripMenuItem.Text = Resources.DetailsOnDemandCopyContextMenuItem;
                    // The copy item stays visible but is disabled when the filtered row set is
                    // null or empty.
                    copyToolStripMenuItem.Enabled = IsCopyEnabled();
                    copyToolStripMenuItem.Click += DodCopyToolStripMenuItemClick;
                    copyToolStripMenuItem.ShowShortcutKeys = false;
                    menu.Items.Add(copyToolStripMenuItem);
                    AddCopyCellContextMenu(menu);
                }
                AddReplaceContextMenu(menu);
                // The separator is added only when items exist on both sides of it.
                if (IsCopyAvailable() && IsAdvancedVisualizationPropertiesAvailable())
                {
                    menu.Items.Add(new ToolStripSeparator());
                }
                if (IsAdvancedVisualizationPropertiesAvailable())
                {
                    menu.Items.Add(new ToolStripMenuItem(Resources.PlotContextMenuProperties, null, delegate { ShowProperties(Resources.ColumnsPropertyDialogTitle, null); }));
                }

            }
            return menu;
        }

        /// <summary>
        /// Web-view messages are not expected to open menus here; menus come from HandleRightClick,
        /// so this path throws.
        /// </summary>
        protected override void ShowContextMenu(Json.JsonBundle message)
        {
            throw global::Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Unexpected call to ShowContextMenu");
        }

        /// <summary>
        /// Returns null, meaning no replace item, unless the stored cell exists, is not a header,
        /// the data has a table reference and the layout reports the cell as editable.
        /// </summary>
        protected override ToolStripMenuItem CreateReplaceValuesMenuItem()
        {
            var row = currentRow;
            var column = currentColumn;
            TableCell cell;
            if(TryGetCell(row, column, out cell) &&
               cell.CellType != TableCellType.Header && Model.Data.DataTableReference != null &&
               View.CreateLayout(Model).IsCellEditable(row, column)) {
                return ContextMenuUtilities.CreateReplaceValue(ReplaceValuesHandler);
            }

            return null;
        }

        /// <summary>
        /// Runs when the replace item is clicked, so it rechecks attachment and indices against a
        /// newly built layout before opening the popout at the stored click point.
        /// </summary>
        private void ReplaceValuesHandler(object sender, EventArgs e) {
            var row = currentRow;
            var column = currentColumn;

            var layout = View.CreateLayout(Model);

            if (!Model.IsAttached || !AreValidCellIndicies(layout, row, column))
            {
                return;
            }

            View.InvokeReplaceValuesPopoutForRightClickedCell(rightClick, Model, layout, row, column);
        }

        /// <summary>
        /// Maps grid indices to cell-map bounds, always shifting the row by one for the header.
        /// When the layout is not in horizontal-header mode, the shifted row is checked against the
        /// map's column count and the column against its row count.
        /// </summary>
        protected override bool AreValidCellIndicies(TableLayoutInternal layout, int row, int column) {

            var off_row = row - 1;
            var off_col = column;
            if(!((DetailsTableLayoutInternal)layout).IsHorizontalHeaders) {
                if(off_row < 0 || Model.CellMap.ColCount <= off_row || off_col < 0 || Model.CellMap.RowCount < off_col) {
                    return false;
                }
            }
            else {
                if(off_row < 0 || Model.CellMap.RowCount <= off_row || off_col < 0 || Model.CellMap.ColCount <= off_col) {
                    return false;
                }
            }
            return true;
        }

        private void ColumnContextMenuClick(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem)sender;
            // Relies on the Cell that ResolveContextMenu placed on the header menu's Tag.
            var cell = (Cell)item.Owner.Tag;

            switch (item.Name)
            {

                case "moveFirst":
                    TableHeaderContextMenuUtilities.MoveTableColumn(cell.ColumnIndex, 0, Model.TableColumns);
                    break;
                case "moveLast":
                    // Moves the column to the last index; with five columns the target is index 4.
                    TableHeaderContextMenuUtilities.MoveTableColumn(cell.ColumnIndex, Model.TableColumns.Count - 1, Model.TableColumns);
                    break;
                case "remove":
                    {
                        if (cell.ColumnIndex < 0 || cell.ColumnIndex >= Model.TableColumns.Count)
                        {
                            return;
                        }
                        Model.TableColumns.RemoveAt(cell.ColumnIndex);
                        break;
                    }
                case "columnWidth":
                    {
                        var dialog = new ColumnWidthDialog();
                        dialog.ColumnWidth = Model.TableColumns[cell.ColumnIndex].Width;
                        if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                        {
                            break;
                        }

                        int width = dialog.ColumnWidth;
                        // The entered width is clamped to 30 through 10000 pixels: 12 becomes 30
                        // and 25000 becomes 10000.
                        width = Math.Max(width, 30);
                        width = Math.Min(width, 10000);
                        Model.TableColumns[cell.ColumnIndex].Width = width;
                        break;
                    }
                case "properties":
                    ShowProperties(Resources.ColumnsPropertyDialogTitle, new PropertyContext(Model.TableColumns[cell.ColumnIndex].Node));
                    break;
            }
        }


        /// <summary>
        /// Re-reads the cell at click time from a newly built layout using the stored indices, so
        /// it acts on the cell that was right-clicked.
        /// </summary>
        private void CopyCellHandler(object sender, System.EventArgs e)
        {
            var cell = View.CreateLayout(Model).GetCells(new CellRange(currentRow, currentColumn), TableCell.DefaultImageSizeProvider, false).FirstOrDefault();
            TableCopyCellContextMenuUtilities.HandleCopyCell(sender, cell);
        }

        private ToolStripMenuItem CreateRowHeightMenu() {
            var item = new ToolStripMenuItem(Resources.TablePlotRowHeightContextMenu);
            // Row height
            var itemValues = new[]
                    {
                        1,
                        2,
                        3,
                        4,
                        6,
                        8,
                        10
                    };
            // Names pair with itemValues by position, so both arrays must keep the same length and
            // order.
            var itemNames = new[]
                    {
                        Resources.TablePlotRowHeightContextMenu_1,
                        Resources.TablePlotRowHeightContextMenu_2,
                        Resources.TablePlotRowHeightContextMenu_3,
                        Resources.TablePlotRowHeightContextMenu_4,
                        Resources.TablePlotRowHeightContextMenu_6,
                        Resources.TablePlotRowHeightContextMenu_8,
                        Resources.TablePlotRowHeightContextMenu_10

                    };

            for (var i = 0; i < itemValues.Length; i++)
            {
                var menu = new ToolStripMenuItem(itemNames[i]);
                menu.Tag = itemValues[i];
                // Checks the entry whose value equals the current row height; a custom height that
                // is not in the list leaves none checked.
                menu.Checked = Model.RowHeight == itemValues[i];
                // The chosen value is read back from the item's Tag, where it was stored as a
                // boxed int.
                menu.Click += delegate(object sender, EventArgs e) { Model.RowHeight = (int)((ToolStripMenuItem)sender).Tag; };
                item.DropDown.Items.Add(menu);
            }
            item.DropDown.Items.Add(new ToolStripSeparator());
            var itemCustom = new ToolStripMenuItem(Resources.TablePlotRowHeightContextMenuCustom);
            itemCustom.Click += delegate
            {
                // Opens the appearance page focused on the row-height property for values outside
                // the preset list.
                ShowProperties(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, new PropertyContext(null, TablePlotBase.PropertyNames.RowHeight));
            };
            item.DropDown.Items.Add(itemCustom);

            return item;
        }


        /// <summary>
        /// Copies the whole table plot to the clipboard, not just the clicked cell.
        /// </summary>
        private void DodCopyToolStripMenuItemClick(object sender, EventArgs e)
        {
            ClipboardDataWriter.WriteTablePlot(Model, false);
        }


        /// <summary>
        /// Automatic mode switches to vertical headers only when the cell map has exactly one row,
        /// so a single record reads as a list of name and value pairs; two or more rows keep
        /// horizontal headers. Any unlisted orientation value throws.
        /// </summary>
        private TiltMode GetTiltMode() {
            switch(Model.DisplayOrientationMode) {
                case DetailsOnDemandTablePlot.DisplayOrientation.Automatic:
                    return Model.CellMap.RowCount == 1 ? TiltMode.VerticalHeaders : TiltMode.HorizontalHeaders;
                case DetailsOnDemandTablePlot.DisplayOrientation.HorizontalHeaders:
                    return TiltMode.HorizontalHeaders;
                case DetailsOnDemandTablePlot.DisplayOrientation.VerticalHeaders:
                    return TiltMode.VerticalHeaders;
                default:
                    throw global::Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Invalid Display Orientation");
            }
        }


        private bool IsCopyEnabled()
        {
            var selection = Model.Data.GetFilteredRows();
            return selection != null && !selection.IsEmpty();
        }
    }
}
