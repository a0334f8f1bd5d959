/*
 * Serves a data overview panel to a browser client. Read requests (column statistics, null-value
 * settings, hierarchy values) arrive through InvokeReadImpl, and modify requests (hierarchy expand
 * toggles, table plot sizing, renames, descriptions, histograms, the replace-value context menu)
 * arrive through InvokeModifyImpl. Results go back to the client as script strings passed to
 * Update. UpdateUI is the refresh entry point: it cancels statistics reads still in flight,
 * rebuilds the child table plot view and the single-column axis tray, then sends a fresh settings
 * bundle. The hierarchy view is cached in a field, computed on the first hierarchy read and
 * cleared by the model's trigger or by the first expand toggle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;
using log4net;

namespace Elteno.Dxp.Web.Forms.Data {
    [DoNotUseOutsideAssembly]
    internal sealed class DataOverviewWebView : NestingWebView<DataOverview> {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataOverviewWebView));
        /// <summary>
        /// Holds the progress of each running GetColumnStats or GetNullSettings read. Entries are
        /// added before the read and removed after it, under a lock on the set itself, so UpdateUI
        /// can cancel whichever reads are still running.
        /// </summary>
        private readonly HashSet<Progress> getColumnStatsProgresses = new HashSet<Progress>();

        /// <summary>
        /// Stays null until UpdateUI finds a table plot on the model; every handler that uses it
        /// returns early while it is null.
        /// </summary>
        private DataOverviewTablePlotWebView tablePlotWebView;
        /// <summary>
        /// Exists only while exactly one column is selected; see UpdateLabelAxisTray.
        /// </summary>
        private AxisTrayWebView labelWebView;
        /// <summary>
        /// Cached hierarchy view; null means it is recomputed from the snapshot on the next
        /// hierarchy read.
        /// </summary>
        private HierarchyFilterView hierarchyView;

        public DataOverviewWebView(DataOverview model)
            : base(model) {
            hierarchyView = null;
            // When the model's hierarchy trigger fires, the cache is dropped so the next read
            // rebuilds it from the current model.
            EventManager.AddEventHandler(new ExternalEventHandler(() => {
                                                                      hierarchyView = null;
                                                                  }), model.GetHierarchyViewTrigger());
        }

        internal void SetColumns(List<DocumentNodeHandle<DataColumn>> dataColumns) {
            _ = tablePlotWebView;
        }

        /// <summary>
        /// Adds a histogram bar chart for the column named by tableId and columnId; returns without
        /// change when either id does not resolve.
        /// </summary>
        private void AddHistogram(JsonBundle args) {
            DataTable table;
            DataColumn column;
            if (!TryGetTableAndColumn(Model.Context.GetService<DataManager>(), args, out table, out column)) return;

            // Only numeric, time and TimeSpan columns are charted; other types are ignored without
            // any message to the client.
            if (!(column.DataType.IsNumeric || column.DataType.IsTime || column.DataType == DataType.TimeSpan)) {
                return;
            }

            // The page lookup, chart creation and every axis setting run inside one transaction,
            // so they are applied together.
            Model.Transactions.ExecuteTransaction(() => {
                var document = Model.GetAncestor<Document>();
                // Uses the active page, or adds a new page with an empty name when no page is
                // active.
                var page = document.ActivePageReference ?? document.Pages.AddNew(string.Empty);
                var barChart = page.Visuals.AddNew<BarChart>();
                barChart.Data.DataTableReference = table;
                barChart.AutoConfigure();
                // The column is binned into 20 categories on X, and Y counts rows, so each bar is
                // the row count of one bin.
                barChart.XAxis.PlotExpression = PlotExpressionParsed.BinnedColumnLevelCategoricalUnqualified(column.Name, 20);
                barChart.XAxis.CategoryMode = CategoryMode.ShowFilteredRange;
                barChart.YAxis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
                barChart.Legend.Visible = false;
                // The table name is added to the title only when the data manager holds more than
                // one table; with a single table the title is just the auto title.
                barChart.Title = table.GetAncestor<DataManager>().Tables.Count > 1 ? "${DataTable.DisplayName}: ${AutoTitle}" : "${AutoTitle}";
            });
        }

        /// <summary>
        /// "ReadControl" breaks out of the switch and goes on to the hierarchy handling below it.
        /// The other known methods return from inside the switch, and unknown methods return null.
        /// </summary>
        protected override IReadResult InvokeReadImpl(String method, String args, DataOverview snapshotNode, ReadContext context) {
            switch (method) {
                case "ReadControl":
                    break;
                case "GetColumnStats":
                    // Registering the current progress lets UpdateUI cancel this read if the
                    // selection changes while it runs.
                    lock (getColumnStatsProgresses) {
                        getColumnStatsProgresses.Add(ProgressService.CurrentProgress);
                    }
                    try {
                        var getStatsArgs = JsonBundle.Deserialize(args);
                        return DataOverviewUtils.GetStats(snapshotNode, getStatsArgs).AsReadResult();
                    }
                    catch (CanceledException) {
                        return null;
                    }
                    finally {
                        // Runs on success, cancel or failure, so the set never keeps a finished
                        // progress.
                        lock (getColumnStatsProgresses) {
                            getColumnStatsProgresses.Remove(ProgressService.CurrentProgress);
                        }
                    }
                case "GetNullSettings":
                    lock (getColumnStatsProgresses) {
                        getColumnStatsProgresses.Add(ProgressService.CurrentProgress);
                    }
                    try {
                        var getNullSettingsArgs = JsonBundle.Deserialize(args);
                        return DataOverviewUtils.GetNullSettings(snapshotNode, getNullSettingsArgs).AsReadResult();
                    }
                    catch (CanceledException) {
                        return null;
                    }
                    finally {
                        lock (getColumnStatsProgresses) {
                            getColumnStatsProgresses.Remove(ProgressService.CurrentProgress);
                        }
                    }
                // This validation is not registered in the set, so UpdateUI cannot cancel it.
                case "ValidateNullSettings":
                    var valArgs = JsonBundle.Deserialize(args);
                    return DataOverviewUtils.ValidateNullValueSettings(snapshotNode, valArgs).AsReadResult();
                default:
                    return null;
            }

            // The payload is nested: the outer bundle carries an "args" string that holds a second
            // JSON bundle, and that inner bundle names the method.
            var pairs = JsonBundle.Deserialize(args);
            var messageArgs = JsonBundle.Deserialize(pairs.GetString("args", null));
            var innerMethod = messageArgs.GetString("method", null);
            // lazily initialization of hierarchy view, see DataOverview.get_HierarchyView
            if (hierarchyView == null) hierarchyView = snapshotNode.ComputeHierarchyView();
            switch (innerMethod) {
                case "GetInitialVisibleValues":
                    return DataOverviewUtils.GetHierarchyVisibleValues(hierarchyView, true, messageArgs).AsReadResult();
                case "GetVisibleValues":
                    return DataOverviewUtils.GetHierarchyVisibleValues(hierarchyView, false, messageArgs).AsReadResult();
                default:
                    // Any hierarchy method other than the two above throws instead of returning
                    // null.
                    throw new ArgumentException(Localization.FormatInvariant("Unknown action {0}", innerMethod));
            }
        }

        /// <summary>
        /// The args string is parsed once up front, and each case reads its own keys from the
        /// result; unknown methods do nothing.
        /// </summary>
        protected override void InvokeModifyImpl(String method, String args) {
            var keyValue = JsonBundle.Deserialize(args);
            switch (method) {
                case "ModifyControl":
                    // "args" holds a JSON array of action bundles; only "ToggleExpand" entries are
                    // acted on, and any other action is skipped.
                    var actions = JsonSerializer.Deserialize<JsonBundle[]>(keyValue.GetString("args", null));
                    for (var i = 0; i < actions.Length; i++) {
                        var actionObj = actions[i];
                        switch (actionObj.GetString("action", null)) {
                            case "ToggleExpand":
                                // When no expanded node collection exists yet, this first toggle
                                // creates an empty one and drops the cached view before the toggled
                                // node is applied.
                                if (Model.DataOverviewHierarchy == null) {
                                    // before underlying fix was introduced, data overview doesn't crash when user collapse/expand hierarchy nodes, but the update was not reflected
                                    // so hierarchyView expanded nodes were out of sync with DataOverview.DataOverviewHierarchy
                                    // a known limitation, when user modify the calculation of the hierarchy of data overview node, the change will not reflect in expanded nodes
                                    // to change data overview's hierarchy, user need to remove the current one and create a new hierarchy node
                                    // the root cause is hierarchy view will always start with its initial expand nodes, implicitly expand all datanode with one distinct value
                                    hierarchyView = null;
                                    Model.DataOverviewHierarchy = new ExpandedHierarchyNodeCollection();
                                    DataOverviewUtils.ToggleExpandHierarchyNode(Model, actionObj);
                                }
                                else {
                                    DataOverviewUtils.ToggleExpandHierarchyNode(Model, actionObj);
                                }
                                break;
                        }
                    }
                    // Echoes the client's "clientGeneration" value back with the hierarchy
                    // refresh, using 0 when the key is missing.
                    var clientGenerationBundle = new JsonBundle {
                        ["clientGeneration"] = keyValue.GetInt("clientGeneration", 0)
                    };
                    Update("Elteno.DataOverview.updateHierarchy({0});", JsonSerializer.Serialize(clientGenerationBundle));
                    break;
                case "GetTablePlot":
                    // Ignored until a table plot view exists. Otherwise the view is resized to the
                    // requested width and height before its content, id and initialization scripts
                    // are sent.
                    if (tablePlotWebView != null) {
                        tablePlotWebView.Size = new Size(keyValue.GetInt("Width", 0), keyValue.GetInt("Height", 0));
                        var scripts = tablePlotWebView.GetInitializationScripts();
                        var content = tablePlotWebView.GetContent();
                        var id = tablePlotWebView.Id;
                        Update("Elteno.DataOverview.initTablePlot({0}, {1});{2}", JsonSerializer.Serialize(content), JsonSerializer.Serialize(id), scripts);
                    }
                    break;
                case "SetColumnValuesMode":
                    // Falls back to Unique when the request does not carry a usable "mode"; the
                    // client is then told to refresh the table plot.
                    Model.ValuesMode = keyValue.GetEnumValue("mode", DataOverview.ColumnValuesMode.Unique);
                    
                    Update("Elteno.DataOverview.refreshTablePlot();");
                    break;
                case "SetTablePlotSize":
                    if (tablePlotWebView != null) {
                        tablePlotWebView.Size = new Size(keyValue.GetInt("Width", 0), keyValue.GetInt("Height", 0));
                        // For small sizes the table could disappear from the shown area during size change. This update call
                        // will have the table update all rows and headers and always have a visible part of the table in the plot.
                        tablePlotWebView.ForceUpdate(false, false);
                    }
                    break;
                case "AddHistogram":
                    AddHistogram(keyValue);
                    break;
                case "RenameColumn":
                    RenameColumn(keyValue);
                    break;
                case "ChangeDescription":
                    ChangeColumnDescription(keyValue);
                    break;
                case "DataOverviewTableReplaceValue":
                    ExecuteDataOverviewTableReplaceValue(keyValue);
                    break;
                case "RightClick":
                    ShowContextMenu(args, keyValue);
                    break;
            }
        }

        /// <summary>
        /// Resolves a column from tableId and columnId through this view's DataManager service;
        /// returns false when either id is missing or does not resolve.
        /// </summary>
        private bool TryGetColumn(JsonBundle args, out DataColumn dataColumn) {
            dataColumn = null;
            Guid tableId, columnId;
            if (args.TryGetGuid("tableId", out tableId) && args.TryGetGuid("columnId", out columnId)) {
                DataTable table;
                if (!this.GetService<DataManager>().Tables.TryGetValue(tableId, out table)) return false;
                return table.Columns.TryGetValue(columnId, out dataColumn);
            }
            return false;
        }

        /// <summary>
        /// Builds a one-item context menu for a right-clicked header cell of the table plot and
        /// sends it to the client. Nothing is shown when there is no table plot view or its layout
        /// disallows replacing values.
        /// </summary>
        private void ShowContextMenu(String args, JsonBundle objArgs) {
            if (tablePlotWebView == null) return;
            var visualization = Model.TablePlot;
            var layout = tablePlotWebView.CreateLayout(visualization);
            if (!layout.Options.AllowReplaceValues) return;
            var pointX = objArgs.GetInt("tableX", 0);
            var pointY = objArgs.GetInt("tableY", 0);
            var containingCell = tablePlotWebView.GetCellAtPoint(layout, new Point(pointX, pointY));
            // Clicks outside any cell or on a value cell show no menu.
            if (containingCell == null || containingCell.CellType == TableCellType.Value) return;
            var rowIndex = containingCell.RowIndex;
            var columnIndex = containingCell.ColumnIndex;

            // The menu item is still shown for a non-editable cell, but disabled.
            var enabled = layout.IsCellEditable(rowIndex, columnIndex);

            var commands = new List<JsonBundle>();
            var ctxMenuCommand = new JsonBundle();
            ctxMenuCommand["commandId"] = "DataOverviewTableReplaceValue";
            ctxMenuCommand["text"] = WebControlResources.MenuItemReplaceValue;
            ctxMenuCommand["checked"] = false;
            ctxMenuCommand["enabled"] = enabled;
            // The cell indices and both points travel with the command, so
            // ExecuteDataOverviewTableReplaceValue can locate the same cell when the item is
            // chosen.
            ctxMenuCommand["cellIndicies"] = new JsonBundle()
                .Add("row", rowIndex)
                .Add("column", columnIndex);
            ctxMenuCommand["point"] = new JsonBundle()
                .Add("x", objArgs.GetInt("x", 0))
                .Add("y", objArgs.GetInt("y", 0));
            ctxMenuCommand["tablePoint"] = new JsonBundle()
                .Add("x", objArgs.GetInt("tableX", 0))
                .Add("y", objArgs.GetInt("tableY", 0));
            commands.Add(ctxMenuCommand);
            // The raw request args string and the view id are embedded directly in the client
            // call.
            var javaScript = Localization.Format("Elteno.DataOverview.showContextMenu('{0}', {1}, {2});", Id, args, JsonSerializer.Serialize(commands));
            ExecuteScript(javaScript);
        }

        /// <summary>
        /// Runs the replace-value command from the context menu. The layout is rebuilt from the
        /// current table plot rather than reused, and missing point or index values default to 0.
        /// </summary>
        private void ExecuteDataOverviewTableReplaceValue(JsonBundle objArgs) {
            if (tablePlotWebView == null) return;
            var visualization = Model.TablePlot;
            var layout = tablePlotWebView.CreateLayout(visualization);
            if (!layout.Options.AllowReplaceValues) return;

            var tablePointObj = objArgs.GetBundle("tablePoint");
            var point = new Point(tablePointObj.GetInt("x", 0), tablePointObj.GetInt("y", 0));

            var cellIndiciesObj = objArgs.GetBundle("cellIndicies");
            var rowIndex = cellIndiciesObj.GetInt("row", 0);
            var columnIndex = cellIndiciesObj.GetInt("column", 0);

            var script = tablePlotWebView.GenerateReplaceValuesScriptForViewportPoint(point, visualization, layout, rowIndex, columnIndex);
            ExecuteScript(script);
        }

        /// <summary>
        /// Logs every script. Scripts for a model that is no longer attached are logged a second
        /// time and dropped instead of sent.
        /// </summary>
        private void ExecuteScript(string script) {
            Logger.Debug(Localization.FormatInvariant("Execute script: {0}", script));
            if (!Model.IsAttached) {
                Logger.Debug(Localization.FormatInvariant("Abort Execute script: {0}. Model is not attached.", script));
                return;
            }
            Update(script);
        }

        private void RenameColumn(JsonBundle args) {
            DataTable table;
            DataColumn column;
            if (!TryGetTableAndColumn(Model.Context.GetService<DataManager>(), args, out table, out column)) return;
            // Leading and trailing whitespace is trimmed from the new name before the column is
            // renamed.
            var newName = args.GetString("newName", null).Trim();
            table.Columns.RenameColumn(column, newName);
        }

        private void ChangeColumnDescription(JsonBundle args) {
            DataColumn column;
            DataTable table;
            if (!TryGetTableAndColumn(Model.Context.GetService<DataManager>(), args, out table, out column)) return;
            try {
                // The description change runs under a progress or subtask; a cancel is swallowed,
                // so the modify call returns normally.
                Model.GetService<ProgressService>().ExecuteWithProgressOrSubtask(
                    Elteno.Dxp.Data.Properties.Resources.SetColumnDescriptionProgressTitle,
                    Localization.Format(Elteno.Dxp.Data.Properties.Resources.SetColumnDescriptionProgressDescription, column.Name, table.Name),
                    () => {
                        column.Properties.Description = args.GetString("newDescription", null);
                    });
            }
            catch (CanceledException) {
            }
        }

        /// <summary>
        /// Always disposes the previous table plot view and builds a new one. The field is left
        /// null when the model currently has no table plot.
        /// </summary>
        private void UpdateTablePlot() {
            if (tablePlotWebView != null) {
                tablePlotWebView.Dispose();
                tablePlotWebView = null;
            }

            if (Model.TablePlot == null) return;
            tablePlotWebView = new DataOverviewTablePlotWebView(Model.TablePlot);
            // The child is placed in a panel container box, which is locked before registration.
            tablePlotWebView.LiveContainerBox = new Box(ContainmentModel.Panel, null, null);
            tablePlotWebView.LockContainerBox();

            tablePlotWebView.ImageUrlGeneratorFactory = ImageUrlGeneratorFactory;
            // Child updates are forwarded unchanged, while an invalidation only asks the client to
            // refresh the table plot.
            tablePlotWebView.Updated += (sender, args) => Update(args.Value);
            tablePlotWebView.Invalidated += (sender, args) => {
                var builder = new StringBuilder();
                builder.Append("Elteno.DataOverview.refreshTablePlot();");
                Update(builder.ToString());
            };
            tablePlotWebView.Register();
        }

        /// <summary>
        /// Keeps the axis tray in step with the selection. With zero or two or more columns the
        /// tray is disposed and cleared. Reselecting the same single column only schedules an
        /// update. Selecting a different single column replaces the tray.
        /// </summary>
        private void UpdateLabelAxisTray(ICollection<DataColumn> columns) {
            if (columns.Count != 1) {
                if (labelWebView != null) labelWebView.Dispose();
                labelWebView = null;
                return;
            }
            if (labelWebView?.Model == columns.First()) {
                labelWebView?.ScheduleUpdate();
                return;
            }
            labelWebView?.Dispose();
            labelWebView = new AxisTrayWebView(columns.First());
            // The tray sits in a dialog container box, runs in author mode and validates dropped
            // expressions.
            labelWebView.LiveContainerBox = new Box(ContainmentModel.Dialog, null, null);
            labelWebView.LockContainerBox();
            labelWebView.ImageUrlGeneratorFactory = ImageUrlGeneratorFactory;
            labelWebView.AttachEventHandlers();
            labelWebView.IsInAuthorMode = true;
            labelWebView.ValidateDropExpression = true;
            labelWebView.Register();
            // The Updated handler is attached after Register, so the tray's output reaches the
            // client through this view's Update.
            labelWebView.Updated += (sender, args) => Update(args.Value);
        }

        /// <summary>
        /// Both child views are disposed and cleared before base disposal, on the managed path
        /// only.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                tablePlotWebView?.Dispose();
                tablePlotWebView = null;
                labelWebView?.Dispose();
                labelWebView = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns false when tableId is missing or names no table in the given data manager.
        /// </summary>
        private static bool TryGetTable(DataManager dataManager, JsonBundle args, out DataTable table) {
            table = null;
            Guid tableId;
            if (!args.TryGetGuid("tableId", out tableId)) {
                return false;
            }
            return dataManager.Tables.TryGetValue(tableId, out table);
        }

        /// <summary>
        /// When the column lookup fails, table may already be set while column stays null; callers
        /// must check the return value and not just the out values.
        /// </summary>
        private static bool TryGetTableAndColumn(DataManager dataManager, JsonBundle args, out DataTable table, out DataColumn column) {
            column = null;
            if (!TryGetTable(dataManager, args, out table)) {
                return false;
            }

            Guid columnId;
            if (!args.TryGetGuid("columnId", out columnId)) {
                return false;
            }
            return table.Columns.TryGetValue(columnId, out column);
        }

        protected override void OnUpdateRequired(bool isStreaming) {
        }

        /// <summary>
        /// Refreshes the whole panel for the given selection. Pending reads are canceled first,
        /// then the child views are rebuilt, and last the settings bundle is sent. This way the
        /// bundle can include the new tray's id and settings.
        /// </summary>
        public void UpdateUI(ICollection<DataColumn> getSelectedColumns) {
            var panel = Model.Context.GetAncestor<DataPanel>();
            // Only MonitorableProgress entries can be canceled here; any other progress in the set
            // is left to finish.
            lock (getColumnStatsProgresses) {
                foreach (var progress in getColumnStatsProgresses) {
                    var monitorableProgress = progress as MonitorableProgress;
                    if (monitorableProgress != null) {
                        monitorableProgress.Cancel();
                    }
                }
            }
            UpdateTablePlot();
            UpdateLabelAxisTray(getSelectedColumns);
            JsonBundle axisTraySettings = null;
            if (labelWebView != null) {
                var settings = labelWebView.CreateSettings();
                // The tray settings get "preventFlyoutClose" and are wrapped with the tray's view
                // id; the wrapper stays null when no tray exists.
                settings.Add("preventFlyoutClose", true);
                axisTraySettings = new JsonBundle {
                    ["viewId"] = labelWebView.Id,
                    ["settings"] = settings
                };
            }

            // Combines the model, the panel's selected table, the selected columns, whether the
            // panel shows any tables and the tray settings into the bundle for the client's update
            // call.
            var settingsBundle = DataOverviewUtils.GetSettingsBundle(Model, panel.SelectedTable, getSelectedColumns, panel.VisibleTables().Any(), axisTraySettings);
            var sb = new StringBuilder();
            sb.AppendFormat("Elteno.DataOverview.update({0});", settingsBundle.ToJson());
            Update(sb.ToString());
        }
    }
}
