namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    
    /// <summary>
    /// Provides information that is used when saving data into files. This class cannot be inherited.
    /// </summary>
    [Serializable]
    [PersistenceVersion(13, 0)] // Added in 2.2. 
    [ApiVersion("2.0")]
    public sealed class DataSaveSettings : ISerializable
    {
        private readonly bool canUseLinkedDataForSomeTable;
        private readonly List<DataTableSaveSettings> tableSettings;
        private bool configurePrompting;
        private bool embedAllSourceData;
        /// <summary>
        /// Not persisted, so after deserialization it is always false; it only affects the current
        /// session and the copy constructor.
        /// </summary>
        [NonSerialized]
        private bool internalEmbedAllSourceData;
        private bool keepMarkingsTagsAndBookmarks;

        /// <summary>
        /// Initializes a new <see cref="DataSaveSettings"/> instance when saving a data manager into a file.
        /// </summary>
        /// <param name="dataManager">The data manager associated with this save settings instance.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataManager"/> is a null.</exception>
        [ApiVersion("2.0")]
        public DataSaveSettings(DataManager dataManager)
        {
            Robustness.ValidateArgumentNotNull("dataManager", dataManager);

            // Becomes true below as soon as any one table can use linked data.
            this.canUseLinkedDataForSomeTable = false;
            this.keepMarkingsTagsAndBookmarks = false;

            this.tableSettings = new List<DataTableSaveSettings>();
            foreach (DataTable table in dataManager.Tables)
            {
                if (table.CanUseLinkedData)
                {
                    this.canUseLinkedDataForSomeTable = true;
                }

                // Each table starts out linked exactly when it is able to be linked.
                DataTableSaveSettings tableSetting = new DataTableSaveSettings(table, table.CanUseLinkedData, table.ReuseSettingsWithoutPrompting);
                this.tableSettings.Add(tableSetting);
            }

            this.embedAllSourceData = false;
            this.internalEmbedAllSourceData = false;
        }

        /// <summary>
        /// Initializes a new <see cref="DataSaveSettings"/> instance based on another <see cref="DataSaveSettings"/> instance.
        /// </summary>
        /// <param name="dataManager">The <see cref="DataManager"/> associated with this save settings instance.</param>
        /// <param name="oldSettings">The save settings to create a new instance from. If null, default settings will be used.</param>
        [ApiVersion("2.0")]
        public DataSaveSettings(DataManager dataManager, DataSaveSettings oldSettings)
            : this(dataManager, oldSettings, false)
        { 
        }

        /// <summary>
        /// When updateTablesAccordingToEmbedAll is true, a persisted EmbedAllSourceData value also
        /// forces every table to embedded data, not only the runtime flag.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataSaveSettings(DataManager dataManager, DataSaveSettings oldSettings, bool updateTablesAccordingToEmbedAll)
            : this(dataManager)
        {
            if (oldSettings != null)
            {
                this.embedAllSourceData = oldSettings.embedAllSourceData;
                this.keepMarkingsTagsAndBookmarks = oldSettings.keepMarkingsTagsAndBookmarks;
                this.configurePrompting = oldSettings.configurePrompting;

                foreach (DataTableSaveSettings oldTableSettings in oldSettings.tableSettings)
                {
                    DataTableSaveSettings newTableSettings;
                    if (this.TryGetDataTableSettings(oldTableSettings.TableId, out newTableSettings))
                    {
                        DataTable table = dataManager.Tables[newTableSettings.TableId];

                        // An old linked setting is restored only if the table can still link; an
                        // old embedded setting is always restored.
                        if (oldTableSettings.UseLinkedData != newTableSettings.UseLinkedData)
                        {
                            if (oldTableSettings.UseLinkedData && table.CanUseLinkedData)
                            {
                                newTableSettings.UseLinkedData = true;
                            }
                            else if (!oldTableSettings.UseLinkedData)
                            {
                                newTableSettings.UseLinkedData = false;
                            }
                        }

                        newTableSettings.CacheCalculatedColumns = oldTableSettings.CacheCalculatedColumns;
                        newTableSettings.ReuseSettingsWithoutPrompting = oldTableSettings.ReuseSettingsWithoutPrompting;
                    }
                }

                // runtime we cant modify EmbedAllSourceData.. but if build-API  is used.. we must not forget to update settings accordingly
                if (oldSettings.internalEmbedAllSourceData || (oldSettings.embedAllSourceData && updateTablesAccordingToEmbedAll)) 
                {
                    foreach (DataTableSaveSettings tableSetting in this.tableSettings)
                    {
                        DataTable deserializedTable;
                        // Every entry in tableSettings comes from dataManager.Tables, so this
                        // lookup always succeeds here.
                        if (dataManager.Tables.TryGetValue(tableSetting.TableId, out deserializedTable))
                        {
                            tableSetting.UseLinkedData = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used when deserializing.
        /// </summary>
        private DataSaveSettings(SerializationInfo info, StreamingContext context)
        {
            this.embedAllSourceData = info.GetBoolean("embedAllSourceData");
            this.keepMarkingsTagsAndBookmarks = info.GetBoolean("keepMarkingsTagsAndBookmarks");
            this.canUseLinkedDataForSomeTable = info.GetBoolean("canUseLinkedDataForSomeTable");
            this.tableSettings = (List<DataTableSaveSettings>)info.GetValue("tableSettings", typeof(List<DataTableSaveSettings>));
            this.configurePrompting = info.GetBoolean("configurePrompting");

            // Forcing tables to embedded when embed-all was persisted keeps the per-table settings
            // consistent with it. GetObjectData always writes false, though, so this holds only
            // for data written elsewhere.
            if (this.embedAllSourceData)
            {
                foreach (DataTableSaveSettings settings in this.tableSettings)
                {
                    settings.UseLinkedData = false;
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the user should be prompted when the data is saved.
        /// </summary>
        public bool ConfigurePrompting 
        {
            [ApiVersion("2.0")]
            get { return this.configurePrompting; }
            [ApiVersion("2.0")]
            set { this.configurePrompting = value; }
        }

        /// <summary>
        /// Gets a non-null collection providing information of all the <see cref="DataTableSaveSettings"/> instances that is used to save a table
        /// in the analysis file. You can change the default value for each table using the returned collection.
        /// </summary>
        public IList<DataTableSaveSettings> DataTableSettings
        {
            [ApiVersion("2.0")]
            get { return this.tableSettings; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data should be embedded in the file or not, i.e. embedAllSourceData = false means that linked data 
        /// should be used but it doesn't say that linked data will be used.
        /// </summary>
        public bool EmbedAllSourceData
        {
            [Elteno.Dxp.Internal.ApiVersion("2.0")]
            get { return this.embedAllSourceData; }
            [Elteno.Dxp.Internal.ApiVersion("2.0")]
            set { this.embedAllSourceData = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to keep markings, tags and bookmarks 
        /// in the saved analysis file when tables are saved linked.
        /// <para>
        /// If UseLinkedData is true markings, bookmarks and tags will still be persisted. 
        /// This is done by saving them as a primary key block. Analysis files saved 
        /// linked with markings or bookmarks are more sensitive to changes that make it impossible to store the primary key block, for example 
        /// if the data table has no primary key or the data table is altered. 
        /// To make it possible to save a file with UseLinkedData set to true and it still being able to open even if it isn't possible to store the primary key block, 
        /// set this property to false prior saving. 
        /// </para>
        /// <para>
        /// Note that markings, tags and bookmarks will never be persisted when embedAll is true, regardless of 
        /// the value of this property.
        /// </para>
        /// </summary>
        public bool KeepMarkingsTagsAndBookmarks
        {
            [Elteno.Dxp.Internal.ApiVersion("2.0")]
            get { return this.keepMarkingsTagsAndBookmarks; }
            [Elteno.Dxp.Internal.ApiVersion("2.0")]
            set { this.keepMarkingsTagsAndBookmarks = value; }
        }

        /// <summary>
        /// Gets a value that indicates whether it is possible to use linked data for at least one table.
        /// </summary>
        internal bool CanUseLinkedDataForSomeTable
        {
            get { return this.canUseLinkedDataForSomeTable; }
        }

        internal bool HasEmbeddedDataForAllTables
        {
            get
            {
                // Embed-all overrides the per-table flags; otherwise the result is true only when
                // no table is linked, and it is also true when there are no tables.
                if (this.embedAllSourceData) return true;
                foreach (DataTableSaveSettings tableSetting in this.tableSettings)
                    if (tableSetting.UseLinkedData) return false;
                return true;
            }
        }

        /// <summary>
        /// This is same as EmbedAllSourceData, but made internal so we can modify the property at runtime. Note that it cannot be serialized.
        /// </summary>
        internal bool InternalEmbedAllSourceData
        {
            get { return this.internalEmbedAllSourceData; }
            set { this.internalEmbedAllSourceData = value; }
        }

        /// <summary>
        /// Checks whether these save settings can be used for the specified data manager.
        /// </summary>
        /// <param name="dataManager">The dataManager that used for comparision.</param>
        /// <returns>True if this save settings can be valid for the data manager specified; otherwise false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="dataManager"/> is a null.</exception>
        [ApiVersion("2.0")]
        public bool AreApplicable(DataManager dataManager)
        {
            // Builds fresh settings only to read whether any current table can link.
            DataSaveSettings dummy = new DataSaveSettings(dataManager); //To compare

            // When everything is embedded the settings apply to any data manager, so the per-table
            // checks are skipped.
            if (!this.embedAllSourceData)
            {
                if (!dummy.canUseLinkedDataForSomeTable)
                {
                    return false;
                }

                foreach (DataTable table in dataManager.Tables)
                {
                    DataTableSaveSettings tableSettings;
                    if (!this.TryGetDataTableSettings(table.Id, out tableSettings)) // there is a new table
                    {
                        return false;
                    }
                    if (tableSettings.UseLinkedData)
                    {
                        if (!table.CanUseLinkedData)
                        {
                            return false;
                        }
                        // if we want to embed primary key, tags and bookmarks, we need to have primary key.
                        if (this.keepMarkingsTagsAndBookmarks && !table.HasValidPrimaryKey)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tries to get <see cref="DataTableSaveSettings"/> instance in <see cref="DataTableSettings"/>.
        /// </summary>
        /// <param name="tableId">The table Id.</param>
        /// <param name="tableSettings">The output <see cref="DataTableSaveSettings"/>.</param>
        /// <returns>True if the settings was found; otherwise false.</returns>
        [ApiVersion("2.0")]
        public bool TryGetDataTableSettings(Guid tableId, out DataTableSaveSettings tableSettings)
        {
            // Linear search by table id returns the first match, or null if there is none.
            tableSettings = this.tableSettings.Find(delegate(DataTableSaveSettings item) { return item.TableId.Equals(tableId); });
            return tableSettings != null;
        }

        /// <summary>
        /// Sets the object data.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        [ApiVersion("2.0")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The embed-all flag is always written as false and not read from the field, so a
            // deserialized instance starts with EmbedAllSourceData false.
            info.AddValue("embedAllSourceData", false);
            info.AddValue("keepMarkingsTagsAndBookmarks", this.keepMarkingsTagsAndBookmarks);
            info.AddValue("configurePrompting", this.configurePrompting);
            info.AddValue("canUseLinkedDataForSomeTable", this.canUseLinkedDataForSomeTable);
            info.AddValue("tableSettings", this.tableSettings);
        }
    }
}
