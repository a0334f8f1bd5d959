/*
 * Backs the data table overview: it lists the document's tables and its user-visible table or
 * column properties filtered by search text, and it deletes selected tables or properties. Tables
 * and the property registry are fetched from the DataManager service on each access. Its triggers
 * never fire, so the base class's Settings and SideNavItems relays get no change events. Deletions
 * run under the ProgressService in a single internal transaction, and a cancellation ends them
 * silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Canvas
{
    /// <summary>
    /// The view model for the Data Table Overview
    /// </summary>
    [Serializable, NotPersisted]
    internal class DataTableOverviewCanvas : DataCanvasView
    {
        /// <summary>
        /// Property names in these static sets are left out of GetProperties; the sets are shared
        /// by all instances and match names case-sensitively.
        /// </summary>
        internal static readonly HashSet<String> HiddenTableProperties = new HashSet<String>(new string[]{ "Transformation" });
        internal static readonly HashSet<String> HiddenColumnProperties = new HashSet<String>();

        public DataTableOverviewCanvas()
        {
        }

        private DataTableOverviewCanvas(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override DataCanvasItemType CanvasType
        {
            get { return DataCanvasItemType.DataTableOverview; }
        }

        public DataTableCollection AllTables
        {
            get { return Context.GetService<DataManager>().Tables; }
        }

        public DataPropertyRegistry PropertyRegistry
        {
            get { return Context.GetService<DataManager>().Properties; }
        }

        public IEnumerable<DataTable> GetTables(string searchText)
        {
            return SearchableCollection.FindAll<DataTable>(searchText, AllTables);
        }

        public IEnumerable<DataProperty> GetProperties(DataPropertyClass propertyClass, string searchText)
        {
            return SearchableCollection.FindAll<DataProperty>(
                searchText,
                PropertyRegistry.GetProperties(propertyClass)
                    .Where(p => p.IsUserVisible
                        && p.DataType != null
                        && !IsHiddenProperty(p, propertyClass)));
        }

        private static bool IsHiddenProperty(DataProperty property, DataPropertyClass propertyClass)
        {
            // Property classes other than Column and Table have no hidden list.
            switch (propertyClass)
            {
                case DataPropertyClass.Column:
                    return HiddenColumnProperties.Contains(property.Name);
                case DataPropertyClass.Table:
                    return HiddenTableProperties.Contains(property.Name);
                default:
                    return false;
            }
        }

        protected override Trigger GetSideNavItemsTrigger()
        {
            return Trigger.NeverTrigger;
        }

        protected override Trigger GetSettingsTrigger()
        {
            return Trigger.NeverTrigger;
        }

        public void DeleteProperties(DataPropertyClass propertyClass, IEnumerable<DataProperty> properties)
        {
            // The registry is resolved once, before the progress operation starts.
            DataPropertyRegistry registry = PropertyRegistry;
            try
            {
                // A CanceledException from the progress operation is swallowed, so the caller sees
                // a normal return whether or not the deletion finished.
                Context.GetService<ProgressService>().ExecuteWithProgress(
                    Properties.Resources.DeleteProperties_ProgressTitle,
                    Properties.Resources.DeleteProperties_ProgressDescription,
                    () =>
                    {
                        InternalTransaction(() =>
                        {
                            // Properties that are not deletable are skipped without notice; all
                            // deletable ones are removed in one transaction.
                            foreach (DataProperty property in properties.Where(p => p.IsDeletable))
                            {
                                registry.RemoveProperty(propertyClass, property);
                            }
                        });
                    });
            }
            catch (CanceledException)
            {
            }
        }

        public void DeleteDataTables(IEnumerable<DataTable> tables)
        {
            try
            {
                Context.GetService<ProgressService>().ExecuteWithProgress(
                    Properties.Resources.DeleteTables_ProgressTitle,
                    Properties.Resources.DeleteTables_ProgressDescription,
                    () =>
                    {
                        InternalTransaction(() =>
                        {
                            foreach (DataTable dataTable in tables)
                            {
                                // AllTables is fetched from the service on every iteration, and
                                // every given table is removed within one transaction.
                                AllTables.Remove(dataTable);
                            }
                        });
                    });
            }
            catch (CanceledException)
            {
            }
        }
    }
}
