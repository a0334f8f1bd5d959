using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Contains the parameters relevant for how a DataTable should be saved to an SBDF file.
    /// </summary>
    [Serializable]
    [PersistenceVersion(13, 0)]
    [ApiVersion("2.0")]
    public sealed class DataTableSaveSettings : ISerializable
    {
        private readonly Guid tableId;
        private bool reuseSettingsWithoutPrompting;
        private bool useLinkedData;
        private bool cacheCalculatedColumns;

        /// <summary>
        /// Creates a new DataTableSaveSettings.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="useLinkedData">If true, any linked data table in the table will be saved as a link to the external file. If false the table will be saved as embedded data.</param>
        /// <param name="reuseSettingsWithoutPrompting">True if these settings should be reused automatically when saving other data tables, false otherwise.</param>
        [ApiVersion("2.0")]
        public DataTableSaveSettings(DataTable table, bool useLinkedData, bool reuseSettingsWithoutPrompting)
        {
            // Only the table's Id is kept, so the settings hold no reference to the table.
            Robustness.ValidateArgumentNotNull("table", table);

            tableId = table.Id;

            // Calculated-column caching is not a constructor argument; it takes its default from
            // the saved-data preference.
            SaveDataPreference saveDataPreference = AnalysisServices.CurrentServiceProvider.GetService<PreferenceManager>().GetPreference<SaveDataPreference>();
            cacheCalculatedColumns = saveDataPreference.DefaultBehaviorForCalculatedColumns;

            this.useLinkedData = useLinkedData;
            this.reuseSettingsWithoutPrompting = reuseSettingsWithoutPrompting;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        private DataTableSaveSettings(SerializationInfo info, StreamingContext context)
        {
            // Key names must match GetObjectData exactly, including the capitalised
            // CacheCalculatedColumns key.
            tableId = (Guid)info.GetValue("tableId", typeof(Guid));
            useLinkedData = info.GetBoolean("useLinkedData");
            reuseSettingsWithoutPrompting = info.GetBoolean("reuseSettingsWithoutPrompting");
            
            // Data saved before version 13.0 lacks the caching key, so the current preference
            // default stands in for it.
            if (context.GetPersistedVersion(info, typeof(DataTableSaveSettings)).GreaterThanOrEqual(13, 0))
            {
                cacheCalculatedColumns = info.GetBoolean("CacheCalculatedColumns");
            }
            else
            {
                SaveDataPreference saveDataPreference = AnalysisServices.CurrentServiceProvider.GetService<PreferenceManager>().GetPreference<SaveDataPreference>();
                cacheCalculatedColumns = saveDataPreference.DefaultBehaviorForCalculatedColumns;
            }
        }

        /// <summary>
        /// If true these settings should be reused automatically when saving other data tables, false otherwise.
        /// </summary>
        public bool ReuseSettingsWithoutPrompting
        {
            [ApiVersion("2.0")]
            get { return reuseSettingsWithoutPrompting; }
            [ApiVersion("2.0")]
            set { reuseSettingsWithoutPrompting = value; }
        }

        /// <summary>
        /// Gets the identity of the table that these settings are for.
        /// </summary>
        public Guid TableId
        {
            [ApiVersion("2.0")]
            get { return tableId; }
        }

        /// <summary>
        /// If true, linked data sections will be saved as a link to an external file. If false, the data will be saved as embedded data.
        /// </summary>
        public bool UseLinkedData
        {
            [ApiVersion("2.0")]
            get { return useLinkedData; }
            [ApiVersion("2.0")]
            set { useLinkedData = value; }
        }

        /// <summary>
        /// If true, any calculated columns in the saved data table will be cached.
        /// </summary>
        internal bool CacheCalculatedColumns
        {
            get { return cacheCalculatedColumns; }
            set { cacheCalculatedColumns = value; }
        }

        /// <summary>
        /// ISerializable implementation.
        /// </summary>
        [ApiVersion("2.0")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // All four values are written every time; old readers ignore the caching entry.
            info.AddValue("tableId", tableId);
            info.AddValue("useLinkedData", useLinkedData);
            info.AddValue("reuseSettingsWithoutPrompting", reuseSettingsWithoutPrompting);
            info.AddValue("CacheCalculatedColumns", cacheCalculatedColumns);
        }
    }
}
