/*
 * Binds one visualization to the document's data tables: it exposes the table list, the current
 * table's name and a trigger that fires on table changes or renames. SelectTable steps to the
 * previous or next table shown in axis controls, and ChangeDataTable performs the switch inside an
 * undoable transaction. When the visualization cannot adopt the new table directly, the switch
 * falls back to an immediate auto-configure followed by a queued asynchronous auto-configure with
 * progress. The license check for the column selector is read once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Application
{
    internal class DataTableChangeHandler
    {
        private readonly DataManager dataManager;
        
        public DataTableChangeHandler(Visualization plot)
        {
            this.Plot = plot;

            this.dataManager = this.Plot.Context.GetService<DataManager>();

            var licenseManager = this.Plot.Context.GetService<LicenseManager>();
            // Cached once, so a license change after construction is not reflected in this flag.
            this.IsChangeSelectorAvailable =
                licenseManager.IsEnabled(LicensedFeatures.ChangeColumnSelectorOrSimpleOrAdvancedVisualizationProperties);
        }

        public bool IsChangeSelectorAvailable { get; private set; }
        public Visualization Plot { get; private set; }

        public DataTableCollection Tables
        {
            get { return this.dataManager.Tables; }
        }

        public string CurrentTableName
        {
            get
            {
                // No referenced table gives an empty name instead of null.
                DataTable dataTable = this.Plot.Data.DataTableReference;
                return dataTable != null ? dataTable.Name : string.Empty;
            }
        }

        /// <summary>
        /// Fires when the visualization's table reference or that table's name changes, and when
        /// any data table under the DataManager is renamed.
        /// </summary>
        public static Trigger GetRenderTrigger(Visualization visualization)
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreateMutablePropertyTrigger<DataTable>(visualization.Data, VisualizationData.PropertyNames.DataTableReference, DataTable.PropertyNames.Name),
                Trigger.CreateSubTreeTrigger(visualization.Context.GetService<DataManager>(), typeof(DataTable), DataTable.PropertyNames.Name));
        }

        public Trigger GetTrigger()
        {
            return GetRenderTrigger(this.Plot);
        }

        public bool IsLicensedToChangeProperties()
        {
            return this.Plot.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);
        }

        /// <summary>
        /// With three visible tables and the current one at index 2, stepping next gives 3, clamped
        /// to 2, so nothing changes. A current table that is not visible has index -1, and either
        /// direction then clamps to 0 and selects the first table. With no visible tables, the
        /// Count check stops the indexer from being reached.
        /// </summary>
        public void SelectTable(bool next)
        {
            var visibleTables = new List<DataTable>(this.dataManager.Tables.Where(t => t.IncludeInAxisControls));

            int index = visibleTables.IndexOf(this.Plot.Data.DataTableReference);
            int newIndex = index + (next ? 1 : -1);
            newIndex = Math.Max(0, Math.Min(newIndex, visibleTables.Count - 1));

            if (index != newIndex && visibleTables.Count > 0)
            {
                ChangeDataTable(visibleTables[newIndex]);
            }
        }

        /// <summary>
        /// The flag is set inside the transaction delegate and read after ExecuteTransaction
        /// returns, so the asynchronous auto-configure is queued only when the fallback path ran.
        /// </summary>
        public void ChangeDataTable(DataTable dataTable)
        {
            if (dataTable != this.Plot.Data.DataTableReference)
            {
                bool autoConfigureExecuted = false;
                this.Plot.Transactions.ExecuteTransaction(delegate
                {
                    if (!this.Plot.TryChangeDataTable(dataTable))
                    {
                        this.Plot.Data.DataTableReference = dataTable;
                        this.Plot.AutoConfigure();
                        autoConfigureExecuted = true;
                    }
                });

                if (autoConfigureExecuted)
                {
                    this.Plot.RequireService<ApplicationThread>().InvokeAsynchronously(this.Plot.AutoConfigureWithProgress);
                }
            }
        }
    }
}
