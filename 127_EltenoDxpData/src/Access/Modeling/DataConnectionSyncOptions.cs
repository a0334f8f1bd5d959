using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Options for synchronizing the <see cref="DataConnection"/>.
    /// </summary>
    internal sealed class DataConnectionSyncOptions
    {
        /// <summary>
        /// Default instance of <see cref="DataConnectionSyncOptions"/>.
        /// </summary>
        public static readonly DataConnectionSyncOptions Default = new DataConnectionSyncOptions(true, Array.Empty<Guid>(), false, false);

        /// <summary>
        /// Instance of <see cref="DataConnectionSyncOptions"/> that does not refresh data.
        /// </summary>
        public static readonly DataConnectionSyncOptions NoDataRefresh = new DataConnectionSyncOptions(false, Array.Empty<Guid>(), false, false);

        /// <summary>
        /// All fields are set once in the constructor, so shared instances such as Default can be
        /// reused freely.
        /// </summary>
        private readonly bool refreshData;
        private readonly ImmutableSet<Guid> autoAddTables;
        private readonly bool autoCreateFilters;
        private readonly bool reuseSettingsWithoutPrompting;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="refreshData"></param>
        /// <param name="autoAddTables"></param>
        /// <param name="autoCreateFilters"></param>
        /// <param name="reuseSettingsWithoutPrompting"></param>
        public DataConnectionSyncOptions(bool refreshData, IEnumerable<Guid> autoAddTables, bool autoCreateFilters, bool reuseSettingsWithoutPrompting)
        {
            this.refreshData = refreshData;
            // The GUIDs are copied into a set, so duplicates collapse and later changes to the
            // caller's collection do not affect the options.
            this.autoAddTables = new ImmutableSet<Guid>(autoAddTables);
            this.autoCreateFilters = autoCreateFilters;
            this.reuseSettingsWithoutPrompting = reuseSettingsWithoutPrompting;
        }

        /// <summary>
        /// Gets if a data refresh should also be done.
        /// </summary>
        public bool RefreshData
        {
            get { return this.refreshData; }
        }

        /// <summary>
        /// Gets a collection of GUIDs of tables from the database schema that should be added automatically to the data table.
        /// </summary>
        public ImmutableSet<Guid> AutoAddTables
        {
            get { return this.autoAddTables; }
        }

        /// <summary>
        /// Gets if value filters should be created automatically for all tables added to the DataTable.
        /// </summary>
        public bool AutoCreateFilters
        {
            get { return this.autoCreateFilters; }
        }

        /// <summary>
        /// Gets if the sync should reuse the settings and bypass any dialogs prompting for settings.
        /// </summary>
        public bool ReuseSettingsWithoutPrompting
        {
            get { return this.reuseSettingsWithoutPrompting; }
        }
    }
}
