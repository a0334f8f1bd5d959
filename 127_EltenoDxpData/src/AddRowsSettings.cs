namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Provides the settings for an add rows action. Use the <see cref="AddRowsSettings.AddRowsSettings(IDictionary{DataColumnSignature, DataColumnSignature}, IEnumerable{DataColumnSignature})"/> constructor for a simple add rows where 
    /// the new data columns match the old data columns. Use another constructor for a more complex add rows where the old and new data don't match either because 
    /// the new data should be marked in a source column and/or some of the new columns should be ignored.
    /// </summary>
    [Serializable]
    [PersistenceVersionAttribute(31,0)] // Added in 7.10.
    [PersistenceCompatibilityFieldRemoved(31,0,"map", typeof(Dictionary<DataColumnSignature, DataColumnSignature>))] //7.10, fields previously belonging to this class 
    [PersistenceCompatibilityFieldAdded(31,0,"map", typeof(ImmutableDictionary<DataColumnSignature, DataColumnSignature>))] //7.10, fields now belonging to this class 
    [PersistenceCompatibilityFieldRemoved(31,0,"ignoredColumns", typeof(List<DataColumnSignature>))] //7.10, fields previously belonging to this class 
    [PersistenceCompatibilityFieldAdded(31,0,"ignoredColumns", typeof(ImmutableList<DataColumnSignature>))] //7.10, fields now belonging to this class 
    [Framework.DocumentModel.Immutable]
    [ApiVersionAttribute("2.0")]
    public sealed class AddRowsSettings : ISerializable
    {
        /// <summary>
        /// Kept non-readonly only so the pre-31.0 deserialization path can assign it from a
        /// post-deserialization callback; no other code writes it after construction.
        /// </summary>
        private ImmutableDictionary<DataColumnSignature, DataColumnSignature> map;
        private ImmutableList<DataColumnSignature> ignoredColumns;
        private readonly string rowSourceColumnName;
        private readonly string newRowSourceValue;
        private readonly string originalRowSourceValue;
        private readonly bool createNewSourceColumn;
        private readonly bool performAutomaticMatch;

        [ApiVersionAttribute("2.0")]
        public AddRowsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns)
            : this(map, ignoredColumns, null, null, null, false, false)
        {
        }

        [ApiVersionAttribute("2.0")]
        public AddRowsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, string rowSourceColumn, string newRowSourceValue)
            : this(map, ignoredColumns, rowSourceColumn, newRowSourceValue, null, false, false)
        {
        }

        [ApiVersionAttribute("2.0")]
        public AddRowsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, string rowSourceColumn, string newRowSourceValue, string originalRowSourceValue)
            : this(map, ignoredColumns, rowSourceColumn, newRowSourceValue, originalRowSourceValue, true, false)
        {
        }

        [ApiVersionAttribute("2.0")]
        public AddRowsSettings(DataTable table, DataSource dataSource)
            : this(AutomaticMatch(table, dataSource), null, null, null, null, false, false)
        {
        }

        [ApiVersionAttribute("2.0")]
        public AddRowsSettings(DataTable table, DataSource dataSource, string rowSourceColumn, string newRowSourceValue)
            : this(AutomaticMatch(table, dataSource), null, rowSourceColumn, newRowSourceValue, null, false, false)
        {
        }

        [ApiVersionAttribute("2.0")]
        public AddRowsSettings(DataTable table, DataSource dataSource, string rowSourceColumn, string newRowSourceValue, string originalRowSourceValue)
            : this(AutomaticMatch(table, dataSource), null, rowSourceColumn, newRowSourceValue, originalRowSourceValue, true, false)
        {
        }

        internal AddRowsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, bool performAutomaticMatch)
            : this(map, ignoredColumns, null, null, null, false, performAutomaticMatch)
        {
        }

        /// <summary>
        /// Every constructor and With method funnels here. A null map becomes an empty dictionary
        /// and null ignoredColumns an empty list, so Map and IgnoredColumns never return null.
        /// </summary>
        private AddRowsSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, string rowSourceColumn, string newRowSourceValue, string originalRowSourceValue, bool createNewSourceColumn, bool performAutomaticMatch)
        {
            rowSourceColumnName = rowSourceColumn;
            this.newRowSourceValue = newRowSourceValue;
            // The caller's dictionary is wrapped in an immutable copy, so later changes to the
            // argument do not reach these settings.
            this.map = new ImmutableDictionary<DataColumnSignature, DataColumnSignature>(map ?? new Dictionary<DataColumnSignature, DataColumnSignature>());
            this.ignoredColumns = new ImmutableList<DataColumnSignature>(ignoredColumns ?? Array.Empty<DataColumnSignature>());
            this.originalRowSourceValue = originalRowSourceValue;
            this.createNewSourceColumn = createNewSourceColumn;
            this.performAutomaticMatch = performAutomaticMatch;
        }

        /// <summary>
        /// Used when deserializing.
        /// </summary>
        private AddRowsSettings(SerializationInfo info, StreamingContext context)
        {
            rowSourceColumnName = info.GetString("rowSourceColumnName");
            newRowSourceValue = info.GetString("newRowSourceValue");
            originalRowSourceValue = info.GetString("originalRowSourceValue");
            createNewSourceColumn = info.GetBoolean("createNewSourceColumn");
            performAutomaticMatch = info.GetBoolean("performAutomaticMatch");
#pragma warning disable CS0618 // Type or member is obsolete
            // Files persisted before version 31.0 stored a mutable Dictionary and List under the
            // same keys, so the stored types depend on the persisted version.
            if (context.GetPersistedVersion(info, typeof(AddRowsSettings)).IsLessThan(31, 0))
            {
                Dictionary<DataColumnSignature, DataColumnSignature> serializedMap = info.GetValue<Dictionary<DataColumnSignature, DataColumnSignature>>("map");
                List<DataColumnSignature> serializedIgnoredColumns = info.GetValue<List<DataColumnSignature>>("ignoredColumns");
                // The old collections are converted only after deserialization completes, because
                // their keys and elements may not be fully populated yet; until the callback runs,
                // map and ignoredColumns are null.
                DeserializationContext.AddPostDeserializationCallback(context, () =>
                {
                    map = new ImmutableDictionary<DataColumnSignature, DataColumnSignature>(serializedMap);
                    ignoredColumns = new ImmutableList<DataColumnSignature>(serializedIgnoredColumns);
                });
            }
            else
            {
                map = info.GetValue<ImmutableDictionary<DataColumnSignature, DataColumnSignature>>("map");
                ignoredColumns = info.GetValue<ImmutableList<DataColumnSignature>>("ignoredColumns");
            }
#pragma warning restore CS0618 // Type or member is obsolete
        }

        /// <summary>
        /// Gets a dictionary with the mapping between source columns and target columns.
        /// </summary>
        public IDictionary<DataColumnSignature, DataColumnSignature> Map
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return map;
            }
        }

        /// <summary>
        /// Gets a list with the ignored columns.
        /// </summary>
        public IReadOnlyList<DataColumnSignature> IgnoredColumns
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return ignoredColumns;
            }
        }

        /// <summary>
        /// Gets the name of the source column that rows should be imported into. Will only return a value if CreateNewSourceColumn is true or UseExistingSourceColumn is true.
        /// </summary>
        /// <value>The name of the row source column.</value>
        public string RowSourceColumnName
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return rowSourceColumnName;
            }
        }

        /// <summary>
        /// Gets the value to use for marking rows in source columns that will be imported. Will only return a value if CreateNewSourceColumn is true or UseExistingSourceColumn is true.
        /// </summary>
        public string NewRowSourceValue
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return newRowSourceValue;
            }
        }

        /// <summary>
        /// Gets the value to use for marking rows that was already imported. Will only return a value if CreateNewSourceColumn is true.
        /// </summary>
        public string OriginalRowSourceValue
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return originalRowSourceValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new source column should be created or be reused. If true then NewRowSourceValue, OriginalRowSourceValue and RowSourceColumnName must be non null. If false then NewRowSourceValue, 
        /// OriginalRowSourceValue will be ignored.
        /// </summary>
        public bool CreateNewSourceColumn
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return createNewSourceColumn;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an existing row source column will be used. Will only return true if CreateNewSourceColumn is false and if NewRowSourceValue and RowSourceColumnName is not null.
        /// </summary>
        public bool UseExistingSourceColumn
        {
            [ApiVersionAttribute("7.10.0")]
            get
            {
                return UseExistingOriginColumn;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this AddRowsSetting will be replaced by a new instance with the Map dictionary filled before the add rows operation.
        /// </summary>
        internal bool PerformAutomaticMatch => performAutomaticMatch;

        /// <summary>
        /// An existing source column is used only when both the column name and the new value are
        /// non-empty and no column is being created. For example, name "Source", value "B" and
        /// createNewSourceColumn false gives true; an empty value gives false.
        /// </summary>
        internal bool UseExistingOriginColumn => !string.IsNullOrEmpty(NewRowSourceValue) && !CreateNewSourceColumn && !string.IsNullOrEmpty(RowSourceColumnName);

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        [ApiVersionAttribute("3.1.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("rowSourceColumnName", rowSourceColumnName);
            info.AddValue("newRowSourceValue", newRowSourceValue);
            info.AddValue("originalRowSourceValue", originalRowSourceValue);
            info.AddValue("createNewSourceColumn", createNewSourceColumn);
            info.AddValue("performAutomaticMatch", performAutomaticMatch);
            // Readers older than 31.0 expect a Dictionary and a List under "map" and
            // "ignoredColumns", so the collection type written depends on the target version.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(31, 0))
            {
                info.AddValue("map", map);
                info.AddValue("ignoredColumns", ignoredColumns);
            }
            else
            {
                //Must be made for backwards compatibility.
                info.AddValue("map", new Dictionary<DataColumnSignature, DataColumnSignature>(map));
                info.AddValue("ignoredColumns", new List<DataColumnSignature>(ignoredColumns));
            }
        }

        /// <summary>
        /// Creates a copy of this add rows setting using another DataColumnSignature map. 
        /// Useful for instance if some of the target columns in the map has been deleted 
        /// and you would like an updated AddRowsSetting with the target removed.
        /// </summary>
        /// <param name="map">The new map to use.</param>
        /// <returns>A new AddRowsSetting with the new map.</returns>
        [ApiVersionAttribute("7.10.0")]
        public AddRowsSettings WithMap(IDictionary<DataColumnSignature, DataColumnSignature> map)
        {
            // performAutomaticMatch is cleared because an explicitly supplied map replaces any
            // automatic matching.
            return new AddRowsSettings(map, ignoredColumns, rowSourceColumnName, newRowSourceValue, originalRowSourceValue, createNewSourceColumn, false);
        }

        /// <summary>
        /// Creates a copy of this add rows setting that will trigger automatic matching of the DataColumnSignature
        /// map when add rows action is called.
        /// </summary>
        internal AddRowsSettings WithPerformAutomaticMatching()
        {
            // The map is emptied because it is to be filled by automatic matching before the add
            // rows operation.
            return new AddRowsSettings(new Dictionary<DataColumnSignature, DataColumnSignature>(), ignoredColumns, rowSourceColumnName, newRowSourceValue, originalRowSourceValue, createNewSourceColumn, true);
        }

        /// <summary>
        /// Creates a copy of this add rows setting using another list of ignored columns. 
        /// </summary>
        /// <param name="ignoredColumns">The new list to use.</param>
        /// <returns>A new AddRowsSetting with the new ignored columns list.</returns>
        [ApiVersionAttribute("7.10.0")]
        public AddRowsSettings WithIgnoredColumns(IEnumerable<DataColumnSignature> ignoredColumns)
        {
            return new AddRowsSettings(map, ignoredColumns, rowSourceColumnName, newRowSourceValue, originalRowSourceValue, createNewSourceColumn, performAutomaticMatch);
        }

        /// <summary>
        /// Creates a copy of this add rows setting using existing row source column settings.
        /// </summary>
        /// <param name="rowSourceColumnName">The column to mark with rowSourceValue.</param>
        /// <param name="newRowSourceValue">Value of the marking that will be created.</param>
        /// <returns>A new AddRowsSetting with the row source column settings.</returns>
        [ApiVersionAttribute("7.10.0")]
        public AddRowsSettings WithExistingRowSourceColumn(string rowSourceColumnName, string newRowSourceValue)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("rowSourceColumnName", rowSourceColumnName);
            Robustness.ValidateArgumentNotNullOrEmptyString("newRowSourceValue", newRowSourceValue);
            // Passing createNewSourceColumn as false and originalRowSourceValue as null makes
            // UseExistingOriginColumn true, since both strings were validated as non-empty.
            return new AddRowsSettings(map, ignoredColumns, rowSourceColumnName, newRowSourceValue, null, false, performAutomaticMatch);
        }

        /// <summary>
        /// Creates a copy of this add rows setting using created row source column settings.
        /// </summary>
        /// <param name="rowSourceColumnName">The new column to be created that will be marked with rowSourceValue for all rows.</param>
        /// <param name="newRowSourceValue">Value for the marking in the new source column.</param>
        /// <param name="originalRowSourceValue">Value for the marking in the new source column for all rows that already existed in the table.</param>
        /// <returns>A new AddRowsSetting with the row source column settings.</returns>
        [ApiVersionAttribute("7.10.0")]
        public AddRowsSettings WithCreatedRowSourceColumn(string rowSourceColumnName, string newRowSourceValue, string originalRowSourceValue)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("rowSourceColumnName", rowSourceColumnName);
            // Unlike the existing-column case, empty strings are accepted here; only null is
            // rejected for the two values.
            Robustness.ValidateArgumentNotNull("newRowSourceValue", newRowSourceValue);
            Robustness.ValidateArgumentNotNull("originalRowSourceValue", originalRowSourceValue);
            return new AddRowsSettings(map, ignoredColumns, rowSourceColumnName, newRowSourceValue, originalRowSourceValue, true, performAutomaticMatch);
        }

        /// <summary>
        /// Creates a copy of this add rows setting removing any row source column settings.
        /// </summary>
        /// <returns>A new AddRowsSetting without any row source column settings.</returns>
        [ApiVersionAttribute("7.10.0")]
        public AddRowsSettings WithoutRowSourceColumn()
        {
            // With null name and values and no new column, UseExistingOriginColumn evaluates to
            // false.
            return new AddRowsSettings(map, ignoredColumns, null, null, null, false, performAutomaticMatch);
        }

        /// <summary>
        /// Automatically matches columns from a table to another data source.
        /// </summary>
        /// <param name="table">The table columns are looked up from.</param>
        /// <param name="dataSource">The data source columns are matched to.</param>
        [DoNotUseOutsideAssembly]
        internal static Dictionary<DataColumnSignature, DataColumnSignature> AutomaticMatch(DataTable table, DataSource dataSource)
        {
            // The false argument is passed through unchanged; the constructors that take a table
            // and data source compute the map eagerly through this method.
            return DataColumnSignature.AutomaticMatch(table, dataSource, false);
        }

        /// <summary>
        /// Creates a copy of this AddRowsSetting but using the new map dictionary and leaving the other settings unchanged.
        /// </summary>
        /// <param name="newMap">The new map to use.</param>
        /// <returns>A new AddRowsSetting with the new map dictionary.</returns>
        internal AddRowsSettings ReplaceMap(Dictionary<DataColumnSignature, DataColumnSignature> newMap)
        {
            // Unlike WithMap, this keeps the current performAutomaticMatch flag.
            return new AddRowsSettings(newMap, ignoredColumns, rowSourceColumnName, newRowSourceValue, originalRowSourceValue, createNewSourceColumn, performAutomaticMatch);
        }
    }
}
