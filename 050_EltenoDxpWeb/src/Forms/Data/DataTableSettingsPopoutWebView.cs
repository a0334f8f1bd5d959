/*
 * Connects a browser-side settings popout to one DataTable and to that table's entry in the
 * document's save settings. Show and ShowDialog remember the table and assign a new
 * DataSaveSettings built from the current one to the model. They then send a script whose JSON
 * payload carries the table's current values. The page sends commands back through
 * InvokeModifyImpl, where they are parsed by enum name. Each handler writes either straight to the
 * table or, through UpdateDataTableSaveSettings, to its save-settings entry inside a document
 * transaction. Show or ShowDialog must run before any command, because every handler reads the
 * dataTable field.
 */
using System;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Represents a DataTableSettingsPopoutWebView.
    /// </summary>
    internal sealed class DataTableSettingsPopoutWebView : WebView<DataManager>
    {
        /// <summary>
        /// The table the popout was last shown for. It is null until Show or ShowDialog runs and is
        /// replaced on each call.
        /// </summary>
        private DataTable dataTable;

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableSettingsPopoutWebView"/> class.
        /// </summary>
        /// <param name="dataManager">The data manager.</param>
        public DataTableSettingsPopoutWebView(DataManager dataManager) : base(dataManager)
        {
        }

        #endregion

        #region Public method(s)

        /// <summary>
        /// Shows a Data table settings popout.
        /// </summary>
        /// <param name="dataTable">The data table to show a settings popout for.</param>
        /// <param name="anchor">The anchor of the popout.</param>
        public void Show(DataTable dataTable, DataTableSettingsPopout.Anchor anchor)
        {
            this.dataTable = dataTable;

            // Later reads in GetSettings and writes in UpdateDataTableSaveSettings go through the
            // DataSaveSettings instance assigned here, not the earlier one.
            Model.SaveSettings = new DataSaveSettings(Model, Model.SaveSettings);

            Update(StringExtensions.Printf("Elteno.Data.DataTableSettingsPopout.show({0});", GetSettings(anchor).ToJson()));
        }

        /// <summary>
        /// Shows the Data table settings popout as a Dialog.
        /// </summary>
        /// <param name="dataTable">The data table to show a settings popout for.</param>
        public void ShowDialog(DataTable dataTable)
        {
            this.dataTable = dataTable;

            Model.SaveSettings = new DataSaveSettings(Model, Model.SaveSettings);
            // A dialog has no screen anchor, so an anchor of all zeros is sent in the payload.
            Update(StringExtensions.Printf("Elteno.Data.DataTableSettingsPopout.showDialog({0});", GetSettings(new DataTableSettingsPopout.Anchor(0,0,0,0)).ToJson()));
        }
        #endregion

        #region Private method(s)

        /// <summary>
        /// Mixes values read from the table with two values read from its save-settings entry,
        /// UseLinkedData and CacheCalculatedColumns. It throws InvalidOperationException if the
        /// table has no such entry.
        /// </summary>
        private DataTableSettingsPopout.Settings GetSettings(DataTableSettingsPopout.Anchor anchor)
        {
            var storeDataSettings = new DataTableSettingsPopout.StoreDataSettings(dataTable.CanUseLinkedData, GetDataTableSaveSetting(s => s.UseLinkedData));
            var filterSettings = new DataTableSettingsPopout.FilterSettings(dataTable.AutoCreateFilters);
            var miscSettings = new DataTableSettingsPopout.MiscSettings(dataTable.IncludeInAxisControls, GetDataTableSaveSetting(s => s.CacheCalculatedColumns), dataTable.ShowColumnMatchPrompt);
            
            return new DataTableSettingsPopout.Settings(Id, anchor, dataTable.IsExternal, dataTable.IsHiddenGeocodingTable, storeDataSettings, filterSettings, miscSettings);
        }

        #endregion

        /// <inheritdoc />
        protected override void InvokeModifyImpl(string method, string args)
        {
            // Enum.Parse needs an exact match of a Command name and throws ArgumentException for
            // an unknown name. The default branch below is reached only for a defined Command
            // value that has no case.
            var command = (DataTableSettingsPopout.Command)Enum.Parse(typeof(DataTableSettingsPopout.Command), method);

            switch (command)
            {
                case DataTableSettingsPopout.Command.LinkedBehavior:
                    SetLinkedBehavior(DataTableSettingsPopout.LinkedBehaviorArg.FromJson(args));
                    break;
                case DataTableSettingsPopout.Command.FilterBehavior:
                    SetFilterBehavior(DataTableSettingsPopout.FilterBehaviorArg.FromJson(args));
                    break;
                case DataTableSettingsPopout.Command.ShowInUserInterface:
                    SetShowInUserInterface(DataTableSettingsPopout.CheckboxArg.FromJson(args));
                    break;
                case DataTableSettingsPopout.Command.CacheCalculatedColumns:
                    SetCacheCalculatedColumns(DataTableSettingsPopout.CheckboxArg.FromJson(args));
                    break;
                case DataTableSettingsPopout.Command.ShowPromptForColumnMismatches:
                    SetShowPromptForColumnMismatches(DataTableSettingsPopout.CheckboxArg.FromJson(args));
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private void SetLinkedBehavior(DataTableSettingsPopout.LinkedBehaviorArg arg)
        {
            // External tables reject changes to linked data, filters and the calculated-column
            // cache. The two checkbox commands for UI visibility and the column-mismatch prompt
            // are allowed on any table.
            if (dataTable.IsExternal)
            {
                throw new InvalidOperationException("Not possible to change linked behavior for external data table");
            }
            // Linked-data choice lives in the per-table save settings rather than on the
            // DataTable, so it goes through the transaction helper.
            UpdateDataTableSaveSettings(settings =>
            {
                settings.UseLinkedData = arg.UseLinkedData;
            });
        }

        private void SetFilterBehavior(DataTableSettingsPopout.FilterBehaviorArg arg)
        {
            if (dataTable.IsExternal)
            {
                throw new InvalidOperationException("Not possible to change filter behavior for external data table");
            }
           
            // Filter, UI visibility and mismatch-prompt settings are plain table properties, set
            // without a transaction.
            dataTable.AutoCreateFilters = arg.CreateAutomatically;
        }

        private void SetShowInUserInterface(DataTableSettingsPopout.CheckboxArg arg)
        {
            dataTable.IncludeInAxisControls = arg.IsChecked;
        }

        private void SetCacheCalculatedColumns(DataTableSettingsPopout.CheckboxArg arg)
        {
            if (dataTable.IsExternal)
            {
                throw new InvalidOperationException("Not possible to changed calculated columns cache behavior for external data table");
            }
            UpdateDataTableSaveSettings( settings => settings.CacheCalculatedColumns = arg.IsChecked);
         
        }

        private void SetShowPromptForColumnMismatches(DataTableSettingsPopout.CheckboxArg arg)
        {
            dataTable.ShowColumnMatchPrompt = arg.IsChecked;
        }

        /// <summary>
        /// Looks up the entry first, so a missing entry throws before any transaction is opened. It
        /// then runs the change on that entry inside a document transaction and assigns the same
        /// save-settings object back to the model.
        /// </summary>
        private void UpdateDataTableSaveSettings(Action<DataTableSaveSettings> action)
        {
            var saveSettings = Model.SaveSettings;

            if (!saveSettings.TryGetDataTableSettings(dataTable.Id, out var tableSaveSettings))
            {
                throw new InvalidOperationException("Could not get data table save settings");
            }

            ((DocumentNode)Model).Transactions.ExecuteTransaction(new Executor(() =>
            {
                action.Invoke(tableSaveSettings);
            }));

            Model.SaveSettings = saveSettings;
        }

        /// <summary>
        /// Read-only counterpart of UpdateDataTableSaveSettings used by GetSettings. It throws the
        /// same exception when the table has no save-settings entry.
        /// </summary>
        private T GetDataTableSaveSetting<T>(Func<DataTableSaveSettings, T> getter)
        {
            if (!Model.SaveSettings.TryGetDataTableSettings(dataTable.Id, out var tableSaveSettings))
            {
                throw new InvalidOperationException("Could not get data table save settings");
            }

            return getter(tableSaveSettings);
        }

        /// <inheritdoc />
        protected override void OnUpdateRequired(bool isStreaming)
        {
            // No implementation
        }
    }
}
