/*
 * Builds header context menus for plain and graphical table columns and moves plain table columns.
 * For plain tables, tool entries for the column are gathered into temporary collections,
 * engineering tools and pinned data functions are nested in submenus, and a show-as-link and a
 * properties item may follow. The fixed items carry the name constants below, so the caller's
 * single click handler can tell them apart by Name. Pinned function items handle their own click:
 * they add the function to the document, bind it to the clicked column, run it and insert its
 * output columns beside that column.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Properties;


namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// TableHeaderContextMenuUtilities
    /// </summary>
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal static class TableHeaderContextMenuUtilities
    {
        /// <summary>
        /// Each constant becomes the Name of a header menu item; the shared click handler matches
        /// on these values, so they must stay distinct and in step with it.
        /// </summary>
        internal const string HeaderContextMenuMoveFirst = "moveFirst";

        internal const string HeaderContextmenuMoveLast = "moveLast";

        internal const string HeaderContextMenuRemove = "remove";

        internal const string HeaderContextMenuColumnWidth = "columnWidth";

        internal const string HeaderContextMenuProperties = "properties";

        internal const string HeaderContextMenuShowTextAsLink = "showTextAsLink";

        internal const string HeaderContextMenuResetSorting = "resetSorting";

        internal const string HeaderContextMenuSettings = "settings";

        /// <summary>
        /// Items are appended to itemCollection in a fixed order: tool entries, show-text-as-link,
        /// then properties; contextMenu only owns the temporary collections used while gathering
        /// tools.
        /// </summary>
        internal static void PopulateTableHeaderItems(ContextMenuStrip contextMenu, ToolStripItemCollection itemCollection, TableColumnCollection tableColumns, EventHandler itemClickEventHandler, bool addProperties, int columnIndex, TablePlotColumnContext columnContext)
        {
            ContextMenuUtilities.AddSeparatorIfNeeded(itemCollection);

            if (columnContext != null)
            {
                // Temporary collections let the code count tool entries before deciding whether to
                // add them, the engineering submenu or a separator.
                var primaryToolsMenuItems = new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);
                // Entries for primaryMenu false become top-level items; entries for primaryMenu
                // true go under the engineering submenu below.
                ToolsMenuHelper.PopulateToolsMenu(tableColumns.Context.GetService<IServiceProvider>(), MenuCategory.Default, columnContext, primaryToolsMenuItems, primaryMenu: false);

                var engineeringToolsMenuItems = new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);
                ToolsMenuHelper.PopulateToolsMenu(tableColumns.Context.GetService<IServiceProvider>(), MenuCategory.Default, columnContext, engineeringToolsMenuItems, primaryMenu: true);

                // Pinned data functions are offered only when the feature toggle is on, and they
                // join the engineering entries.
                if (FeatureToggles.TablePlotDataFunctionTool)
                {
                    AddPinnedDataFunctionsSubmenu(contextMenu, columnContext, engineeringToolsMenuItems);
                }

                if (engineeringToolsMenuItems.Count > 0)
                {
                    ToolStripMenuItem engineeringMenu = new ToolStripMenuItem("ENGINEERING INTERNAL");
                    engineeringMenu.DropDownItems.AddRange(engineeringToolsMenuItems);
                    primaryToolsMenuItems.Add(engineeringMenu);
                }

                // Add the info to the context menu.
                if (primaryToolsMenuItems.Count > 0)
                {
                    // The separator follows only when some tool entry was added, so an empty tools
                    // section leaves no stray separator.
                    itemCollection.AddRange(primaryToolsMenuItems);
                    ContextMenuUtilities.AddSeparatorIfNeeded(itemCollection);
                }
            }

            // Show-text-as-link is offered only for a valid column index whose column has no value
            // renderer settings; a negative index skips it.
            if (columnIndex >= 0 && columnIndex < tableColumns.Count && tableColumns[columnIndex].ValueRendererSettings == null)
            {
                var item = new ToolStripMenuItem(Resources.TableContextMenuShowTextAsLink, null, itemClickEventHandler, HeaderContextMenuShowTextAsLink);
                itemCollection.Add(item);
            }

            // Properties is skipped when nothing else was added, so addProperties alone never
            // yields a menu holding only Properties.
            if (addProperties && itemCollection.Count > 0)
            {
                ContextMenuUtilities.AddSeparatorIfNeeded(itemCollection);
                AddPropertiesItem(itemCollection, itemClickEventHandler);
            }
        }

        /// <summary>
        /// Adds an f(x) submenu listing each pinned function that can run on this column's data
        /// type with columns as output; nothing is added for a column without a data column or when
        /// no function qualifies.
        /// </summary>
        private static void AddPinnedDataFunctionsSubmenu(ContextMenuStrip contextMenu, TablePlotColumnContext columnContext, ToolStripItemCollection itemCollection)
        {
            DataColumn column = columnContext.TableColumn.DataColumn;
            if (column == null)
            {
                return;
            }

            ToolStripItemCollection subMenuItems = new ToolStripItemCollection(contextMenu, new ToolStripItem[0]);

            DataFunctionExecutorService executorService = column.Context.GetService<DataFunctionExecutorService>();
            foreach (PinnedFunctionDefinition pinnedFunction in column.Context.GetService<PinnedFunctionDefinitions>().GetPinnedFunctions())
            {
                var definition = pinnedFunction.FunctionDefinition;

                // Pinned entries without a definition, or whose definition does not fit this
                // column's type, are skipped.
                if (definition is null || !definition.CanBeAppliedToSingleColumnWithColumnsOutputted(column.DataType))
                {
                    continue;
                }

                // The Tag keeps the column context and the definition together so the click
                // handler can read both back from the sender.
                var menuItem = new ToolStripMenuItem()
                {
                    Text = definition.DisplayName,
                    ToolTipText = definition.DisplayName + Environment.NewLine,
                    Tag = new Pair<TablePlotColumnContext, DataFunctionDefinition>(columnContext, definition)
                };

                if (!string.IsNullOrWhiteSpace(definition.Description))
                {
                    menuItem.ToolTipText += definition.Description + Environment.NewLine;
                }

                // The tooltip lists inputs and then outputs, each as name: description (type),
                // falling back to the parameter Name when the display name is blank.
                menuItem.ToolTipText += Environment.NewLine + "Inputs:" + Environment.NewLine;
                foreach (var input in definition.InputParameters)
                {
                    string itemDisplayName = input.DisplayName;
                    if (string.IsNullOrWhiteSpace(itemDisplayName))
                    {
                        itemDisplayName = input.Name;
                    }
                    menuItem.ToolTipText += itemDisplayName + ": " + input.Description + " (" + input.ParameterType.ToString() + ")" + Environment.NewLine;
                }

                menuItem.ToolTipText += Environment.NewLine + "Outputs:";
                foreach (var output in definition.OutputParameters)
                {
                    string itemDisplayName = output.DisplayName;
                    if (string.IsNullOrWhiteSpace(itemDisplayName))
                    {
                        itemDisplayName = output.Name;
                    }
                    menuItem.ToolTipText += Environment.NewLine + itemDisplayName + ": " + output.Description + " (" + output.ParameterType.ToString() + ")";
                }

                // Without an executor for the function's service type the item is disabled and its
                // whole tooltip is replaced by a not-available message.
                if (!executorService.HasFunctionExecutor(definition.ServiceType))
                {
                    menuItem.Enabled = false;
                    menuItem.ToolTipText = "\"" + definition.ServiceType.DisplayName + "\" is not available";
                }

                menuItem.Click += (sender, args) =>
                {
                    var data = (sender as ToolStripMenuItem)?.Tag as Pair<TablePlotColumnContext, DataFunctionDefinition>;
                    var clickedContext = data.First;
                    var dataColumn = clickedContext.TableColumn.DataColumn;
                    var dfd = data.Second;
                    // Document, table, progress and thread services are resolved at click time
                    // from the clicked column's context, not when the menu is built.
                    var document = dataColumn.Context.GetAncestor<Document>();
                    var dataTable = dataColumn.Context.GetAncestor<DataTable>();
                    var progressService = document.Context.GetService<ProgressService>();
                    var applicationThread = document.Context.GetService<ApplicationThread>();
                    // The log context names this action and carries the session and analysis ids
                    // from the application thread.
                    var logContext = new DataFunctionActionLogContext(document.Context.GetService<ServerLoggerManager>(), "Apply pinned function from column", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
                    try
                    {
                        // Adding, wiring and running the function all happen in one document
                        // transaction under a progress dialog. The transaction rethrows the original
                        // exception, so a cancel reaches the CanceledException catch below, which ignores it.
                        progressService.ExecuteWithProgress(
                            Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataFunction_ExecutingDataFunctionProgress, dfd.DisplayName),
                            string.Empty,
                            () => document.InternalTransaction(() =>
                            {
                                var df = document.Data.DataFunctions.AddNew(dfd.DisplayName, dfd, logContext);

                                foreach (var input in dfd.InputParameters)
                                {
                                    // Only required inputs are bound, each to the clicked column's
                                    // escaped qualified name; optional inputs stay unset.
                                    if (!input.IsOptional)
                                    {
                                        df.Inputs.SetInput(input, dataColumn.EscapedQualifiedName);
                                    }
                                }
                                foreach (var output in dfd.OutputParameters)
                                {
                                    // Every output is routed to new columns in the same data table
                                    // as the clicked column.
                                    df.Outputs.SetColumnsOutput(output, new ColumnsOutputBuilder(dataTable), logContext);
                                }

                                // The column count before execution marks where the function's new
                                // columns start; every column past that count is taken as output.
                                int originalColumnCount = dataTable.Columns.Count;

                                df.ExecuteSynchronously();

                                // The clicked column is found in the table plot by comparing data
                                // columns; the first match wins.
                                int columnIndex = -1;
                                for (int i = 0; i < clickedContext.TablePlot.TableColumns.Count; i++)
                                {
                                    var c = clickedContext.TablePlot.TableColumns[i].DataColumn;
                                    if (c != null && c.Equals(clickedContext.TableColumn.DataColumn))
                                    {
                                        columnIndex = i;
                                        break;
                                    }
                                }

                                // If the column is no longer shown, the new data columns still
                                // exist in the data table but are not added to the table plot.
                                if (columnIndex >= 0)
                                {
                                    // Worked case: the table had 10 columns and now has 12, and
                                    // the clicked column is at plot index 3; columns 10 and 11 are
                                    // inserted at plot indexes 4 and 5, in creation order.
                                    for (int i = 0; i < dataTable.Columns.Count - originalColumnCount; i++)
                                    {
                                        var c = dataTable.Columns[originalColumnCount + i];
                                        clickedContext.TablePlot.TableColumns.Insert(columnIndex + 1 + i, c);
                                    }
                                }
                            }, false)
                       );
                    }
                    catch (CanceledException)
                    {
                    }
                };

                subMenuItems.Add(menuItem);
            }

            // The f(x) submenu appears only if at least one pinned function qualified, disabled
            // ones included.
            if (subMenuItems.Count > 0)
            {
                ToolStripMenuItem pinnedMenu = new ToolStripMenuItem("f(x)");
                pinnedMenu.DropDownItems.AddRange(subMenuItems);
                itemCollection.Add(pinnedMenu);
            }
        }

        /// <summary>
        /// Graphical headers always get move-first, move-last and remove, then column width; with
        /// addProperties they also get the visualization settings item, captioned with the column
        /// visualization's type, and the properties item.
        /// </summary>
        public static void PopulateGraphicalTableHeaderItems(ToolStripItemCollection itemCollection, GraphicalTableColumn column, EventHandler itemClickEventHandler, bool addProperties)
        {
            AddHeaderMoveItems(itemCollection, itemClickEventHandler);
            ContextMenuUtilities.AddSeparatorIfNeeded(itemCollection);
            AddHeaderColumnWidthItem(itemCollection, itemClickEventHandler);

            if (addProperties)
            {
                ContextMenuUtilities.AddSeparatorIfNeeded(itemCollection);
                itemCollection.Add(GraphicalTableContextMenuUtilities.CreateMiniatureVisualizationSettingsItem(itemClickEventHandler, column.Visualization.TypeId.DisplayName));
                AddPropertiesItem(itemCollection, itemClickEventHandler);
            }
        }

        /// <summary>
        /// The properties name constant lets the shared click handler open properties for both
        /// plain and graphical headers.
        /// </summary>
        private static void AddPropertiesItem(ToolStripItemCollection itemCollection, EventHandler itemClickEventHandler)
        {
            itemCollection.Add(new ToolStripMenuItem(Resources.PlotContextMenuProperties, null, itemClickEventHandler, HeaderContextMenuProperties));
        }

        private static void AddHeaderColumnWidthItem(ToolStripItemCollection itemCollection, EventHandler itemClickEventHandler)
        {
            itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuColumnWidth, null, itemClickEventHandler, HeaderContextMenuColumnWidth));
        }

        private static void AddHeaderMoveItems(ToolStripItemCollection itemCollection, EventHandler itemClickEventHandler)
        {
            itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuMoveFirst, null, itemClickEventHandler, HeaderContextMenuMoveFirst));
            itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuMoveLast, null, itemClickEventHandler, HeaderContextmenuMoveLast));
            itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuRemove, null, itemClickEventHandler, HeaderContextMenuRemove));
        }

        /// <param name="fromIndex">Column to move</param>
        /// <param name="toIndex">Which position to move it to</param>
        internal static void MoveTableColumn(int fromIndex, int toIndex, TableColumnCollection tableColumns)
        {
            // Same rule as the graphical variant: an out-of-range or equal pair is ignored, so
            // with 4 columns moving 2 to 4 does nothing.
            if ((fromIndex >= 0) && (fromIndex < tableColumns.Count) &&
                (toIndex >= 0) && (toIndex < tableColumns.Count) &&
                (fromIndex != toIndex))
            {
                tableColumns.Move(fromIndex, toIndex);
            }
        }
    }
}
