using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using static Elteno.Dxp.Data.DataColumnProperties;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data.Access;
using log4net;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a table of data.
    /// </summary>
    public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating if this table is capable of showing a prompt when reimporting the data in the table. This value also shows if the table
        /// in on the list of tables in the data connection from which the table was originally added.
        /// </summary>
        /// <value>
        /// If the data connection type has options for re-prompting for the original import settings, this option will determine if the data table
        /// can show the prompt during a reimport. This option will also determine if the data table is on the list of tables from the original import.
        /// </value>
        public bool ShowColumnMatchPrompt
        {
            [ApiVersion("12.1.0")]
            get { return showColumnMatchPrompt.Value; }
            [ApiVersion("12.1.0")]
            set { showColumnMatchPrompt.Value = value; }
        }

        internal bool IncludeInAxisControls
        {
            get { return this.includeInAxisControls.Value; }
            set { this.includeInAxisControls.Value = value; }
        }

        internal bool IsHiddenGeocodingTable
        {
            get
            {
                // Only tables that are hidden from axis controls can count as geocoding tables.
                // Any value other than a true bool, including a non-bool, counts as false.
                if (!IncludeInAxisControls)
                {
                    if (Properties.HasPropertyValue("MapChart.IsGeocodingTable"))
                    {
                        var value = Properties.GetProperty("MapChart.IsGeocodingTable");
                        return value is bool && (bool)value;
                    }
                }
                return false;
            }
        }

        internal DataUpdateSchedule UpdateSchedule
        {
            get
            {
                // When no schedule is stored, a new volatile-data schedule is returned. It is not
                // written back.
                return updateSchedule.Value ?? DataUpdateSchedule.CreateUpdateScheduleForVolatileData();
            }
            set
            {
                updateSchedule.Value = value;
            }
        }

        /// <summary>
        /// Gets the data tables depended on.
        /// </summary>
        /// <value>
        /// Other tables this table may depend on for some of its content. Please do not 
        /// modify the returned set.
        /// </value>
        internal ICollection<DataTable> DependsOnDataTables
        {
            get
            {
                // Reference equality keeps two distinct tables apart even if DataTable defines its
                // own equality.
                HashSet<DataTable> nodes = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
                foreach (DataColumnProducer producer in columnProducers)
                {
                    foreach (IDependentComponent dependency in ((IDependentComponent)producer).GetHardDependencies())
                    {
                        DocumentNode node = dependency as DocumentNode;
                        if (node != null)
                        {
                            // A dependency counts only if it lives inside some table. Dependencies
                            // on this same table are skipped, so a table never lists itself.
                            DataTable table = node.Context.GetAncestor<DataTable>();
                            if ((table != null) && (table != this) && (!nodes.Contains(table)))
                            {
                                nodes.Add(table);
                            }
                        }
                    }
                }
                return nodes;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the settings of this table can be edited.
        /// </summary>
        internal bool HasEditableSettings
        {
            get
            {
                foreach (DataColumnProducer producer in columnProducers)
                {
                    // Any frozen column makes the whole table read-only, whatever the main
                    // producer reports.
                    if (producer is FrozenColumnProducer)
                    {
                        return false;
                    }
                }

                return Producer.HasEditableSettings(EmbedAllSourceData());
            }
        }

        internal HashValue HashValue
        {
            get { return hashValue.Value; }
        }

        internal HashValue HashValuePre50
        {
            get { return hashValuePre50.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether this table can use linked data.
        /// </summary>
        internal virtual bool CanUseLinkedData
        {
            get { return Producer.CanUseLinkedData(); }
        }

        /// <summary>
        /// Gets or sets whether the settings of the data sources and data connections
        /// of this table are reused without prompting.
        /// </summary>
        internal bool ReuseSettingsWithoutPrompting
        {
            get
            {
                // This is true only when every data source and every producer connection reuses
                // settings. A table with neither returns true.
                foreach (DataSource dataSource in DataSources)
                {
                    if (!dataSource.ReuseSettingsWithoutPrompting)
                    {
                        return false;
                    }
                }

                foreach (DataColumnProducer producer in this.Producers)
                {
                    if (producer.DataConnectionReference != null
                        && !producer.DataConnectionReference.GetReuseSettingsWithoutPrompting(producer.PromptCollectionId))
                    {
                        return false;
                    }
                }

                return true;
            }
            set
            {
                foreach (DataSource dataSource in DataSources)
                {
                    dataSource.ReuseSettingsWithoutPrompting = value;
                }

                foreach (DataColumnProducer producer in this.Producers)
                {
                    if (producer.DataConnectionReference != null)
                    {
                        // Settings are stored per prompt collection, so producers that share a
                        // connection reference but have different prompt collection ids are saved
                        // separately.
                        producer.DataConnectionReference.SaveReuseSettingsWithoutPrompting(producer.PromptCollectionId, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether reusing settings without prompting applies to this table.
        /// </summary>
        internal bool EnableReuseSettingsWithoutPrompting
        {
            get
            {
                // This applies when there is at least one data source or one producer bound to a
                // data connection.
                if (DataSources.Count > 0)
                {
                    return true;
                }

                return this.Producers.Any(producer => producer.DataConnectionReference != null);
            }
        }

        internal DataPropertyContainer DataPropertyContainer
        {
            get { return dataPropertyContainer; }
        }

        /// <summary>
        /// Gets a value indicating whether the data source of the in-database connection is available.
        /// </summary>
        internal bool IsAvailable
        {
            get
            {
                // The producer is cast without a check, so this is only valid for tables whose
                // producer is an in-database connector; any other producer makes the cast throw.
                return ((IConnectorInDbColumnProducer)Producer).DataConnectionReference.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.IsAvailable;
            }
        }

        internal ImmutableList<DataColumnSignature> ExternalPrimaryKeyColumns
        {
            get { return externalPrimaryKey.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether this table is an external table whose data source
        /// performs implicit aggregation.
        /// </summary>
        internal bool IsExternalCube
        {
            get
            {
                if (!IsExternal)
                {
                    return false;
                }

                var connection = GetDataConnection();
                // Every link in the chain may be missing. Any gap is treated as "not a cube"
                // rather than an error.
                if (connection == null
                    || connection.ManagedDataConnectionLink == null
                    || connection.ManagedDataConnectionLink.ManagedDataSource == null
                    || connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink == null
                    || connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter == null)
                {
                    return false;
                }

                return connection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter.Capabilities.PerformsImplicitAggregation;
            }
        }

        private ImmutablePair<DataTableSortMode, SortOrder> DefaultSorting
        {
            get
            {
                // Cubes that aggregate implicitly default to structure order; every other table
                // uses categorized order. Both are ascending.
                if (IsExternalCube)
                {
                    return new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Structure, SortOrder.Ascending);
                }

                return new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Categorized, SortOrder.Ascending);
            }
        }

        private SelectionUpdateArgument InternalRowSelectionUpdateArgument
        {
            get
            {
                SelectionUpdateArgument result;
                // Shared nodes keep the selection state per session in the session overrides, so
                // one session cannot see another's state. The field is used only when the node is
                // not shared or no override exists yet.
                if (((INode)this).IsSharedNode && SessionOverrides.CurrentOverrides.TryGetValue(this, out result))
                {
                    return result;
                }

                return rowSelectionUpdateArgument;
            }
            set
            {
                // Writes on a shared node go only to the current session's override and leave the
                // field untouched.
                if (((INode)this).IsSharedNode)
                {
                    SessionOverrides.CurrentOverrides.SetValue(this, value);
                    return;
                }

                rowSelectionUpdateArgument = value;
            }
        }

        private IBag<InternalEventHandlerConnection> InternalRowSelectionEventHandlers
        {
            get
            {
                IBag<InternalEventHandlerConnection> result;
                // Same per-session split as the selection argument, but stored in the second
                // override slot.
                if (((INode)this).IsSharedNode && SessionOverrides.CurrentOverrides.TryGetValue2(this, out result))
                {
                    return result;
                }

                return rowSelectionEventHandlers;
            }
            set
            {
                if (((INode)this).IsSharedNode)
                {
                    SessionOverrides.CurrentOverrides.SetValue2(this, value);
                    return;
                }

                rowSelectionEventHandlers = value;
            }
        }

        private RowSelectionUpdateReason UpdateReason
        {
            get
            {
                // No pending update argument means no update reason.
                if (InternalRowSelectionUpdateArgument == null)
                {
                    return RowSelectionUpdateReason.None;
                }

                return InternalRowSelectionUpdateArgument.UpdateReason;
            }
        }

        internal bool IsPrimaryKeyDefined
        {
            get { return isPrimaryKeyDefined.Value; }
        }

        private PrivateEmbeddedDataContext PrimaryKeyProducerContext
        {
            get { return primaryKeyProducerContext.Value; }
            set { primaryKeyProducerContext.Value = value; }
        }

        private PrimaryKeyColumns PrimaryKeyColumns
        {
            get { return primaryKey.Value; }
        }

        #endregion

        #region IDataTable Members

        
        IDataColumn IDataTable.this[string columnName]
        {
            get { return Columns[columnName]; }
        }

        IDataColumn IDataTable.this[int index]
        {
            get { return Columns[index]; }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of <see cref="SourceView"/> for accessing the data in this table after the table has been
        /// modified (for example columns and rows added or removed). The source view will let you access the data in the state 
        /// that the table was in when the source view was created.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="SourceView"/> that lets you store the data in the table when it is modified.
        /// </returns>
        [ApiVersion("7.10.0")]
        public SourceView GenerateSourceView()
        {
            return new SourceView(this);
        }

        /// <summary>
        /// Creates a new instance of <see cref="DataRowCursor" /> for accessing the rows of this table.
        /// </summary>
        /// <param name="valueCursors">The value cursors.</param>
        [ApiVersion("2.0")]
        public IEnumerable<DataRow> GetRows(params DataValueCursor[] valueCursors)
        {
            // External tables hold no local rows, so an empty list is returned instead of a
            // cursor.
            if (IsExternal)
            {
                return new List<DataRow>();
            }

            if (!valueCursors.Any())
            {
                if (this.Columns.Count > 0)
                {
                    // With no cursors given, the first column is read only to drive the row
                    // iteration, so the caller still gets one DataRow per row.
                    DataValueCursor cursor = DataValueCursor.Create(this.Columns[0]);
                    return new DataRowCursor(DataRowCursorBuilderContext.Create(this), new[] { cursor });
                }
                else
                {
                    return new List<DataRow>();
                }
            }

            return new DataRowCursor(DataRowCursorBuilderContext.Create(this), valueCursors);
        }

        /// <summary>
        /// Creates a new <see cref="DataRowCursor" /> for accessing the selected rows of this table.
        /// </summary>
        /// <param name="rowIndexes">An enumeration of the row indexes to enumerate. Null indicates that all rows
        /// should be included.</param>
        /// <param name="valueCursors">The value cursors.</param>
        [ApiVersion("2.0")]
        public IEnumerable<DataRow> GetRows(IEnumerable<int> rowIndexes, params DataValueCursor[] valueCursors)
        {
            // External tables hold no local rows, so an empty list is returned instead of a
            // cursor.
            if (IsExternal)
            {
                return new List<DataRow>();
            }

            IndexSet indexSet = rowIndexes as IndexSet;

            if (!valueCursors.Any())
            {
                int rowCount;
                IEnumerable<int> rows;
                CxxDataColumn constantBoolean;

                if (this.Columns.Count > 0)
                {
                    if (indexSet == null)
                    {
                        // Any other enumeration, including null, which means every row, is turned
                        // into an IndexSet sized to the current row count.
                        indexSet = new IndexSet(this.RowCount, rowIndexes);
                    }
                    else
                    {
                        // A caller-supplied IndexSet is used as-is rather than rebuilt, so its
                        // capacity has to match the current row count; a set built before rows
                        // were added or removed is rejected here instead of yielding wrong rows.
                        Robustness.Validate(indexSet.Capacity == this.RowCount, "The index set capacity must be equal to the table row count");
                    }

                    DataValueCursor cursor = DataValueCursor.Create(this.Columns[0]);
                    return new DataRowCursor(indexSet, new[] { cursor });
                }
                else
                {
                    // If there are no columns, we must create a new constant column to know the row count
                    CxxSession cxxSession = this.Context.GetService<CxxSession>();
                    GlobalMethodRegistry registry = this.Context.GetService<GlobalMethodRegistry>();

                    if (indexSet != null)
                    {
                        rowCount = indexSet.Count;
                        rows = indexSet;
                    }
                    else
                    {
                        // The indexes are copied into a list so the enumeration is walked only
                        // once and its length is known before the constant column is sized. A null
                        // rowIndexes means every row.
                        List<int> listOfRowIndexes = new List<int>(rowIndexes ?? Enumerable.Range(0, this.RowCount));
                        rowCount = listOfRowIndexes.Count;
                        rows = listOfRowIndexes;
                    }

                    constantBoolean = ColumnFactory.CreateConstantColumn(cxxSession, registry, DataType.Boolean, rowCount, false);
                    // The constant column is passed to the cursor along with its value cursor, so
                    // the cursor holds the column it reads from.
                    return new DataRowCursor(rows, DataValueCursor.Create(constantBoolean), constantBoolean);
                }
            }
            else
            {
                if (indexSet == null)
                {
                    indexSet = new IndexSet(RowCount, rowIndexes);
                }
                else
                {
                    Robustness.Validate(indexSet.Capacity == RowCount, "The index set capacity must be equal to the table row count");
                }

                return new DataRowCursor(indexSet, valueCursors);
            }
        }

        /// <summary>
        /// Creates a new <see cref="DataRowCursor" /> for accessing distinct rows of this table.
        /// </summary>
        /// <param name="rowIndexes">The row indexes to enumerate. Null indicates that all rows
        /// should be included.</param>
        /// <param name="valueCursors">The value cursors.</param>
        /// <returns>
        /// An instance of <see cref="DataRowCursor" /> for accessing rows of this table.
        /// </returns>
        /// <exception cref="NotSupportedException">Thrown when getting rows from external data</exception>
        [ApiVersion("7.0.0")]
        public IEnumerable<DataRow> GetDistinctRows(IndexSet rowIndexes, params DataValueCursor[] valueCursors)
        {
            // Unlike GetRows, which returns an empty result for external tables, distinct rows
            // fail outright.
            if (IsExternal)
            {
                throw new NotSupportedException("GetDistinctRows is not supported for external data.");
            }

            // Distinctness is judged over the cursor values, so there has to be at least one
            // cursor; there is no first-column fallback as in GetRows.
            if (!valueCursors.Any())
            {
                throw new ArgumentException("At least one value cursor need to be provided.", "valueCursors");
            }

            DataRowCursorBuilder builder = new DataRowCursorBuilder(this);

            builder.Add(valueCursors);

            if (rowIndexes != null)
            {
                // A restricting set must be sized to the current row count. Null skips the Where
                // step, so every row is considered.
                Robustness.Validate(rowIndexes.Capacity == RowCount, "The index set capacity must be equal to the table row count");
                builder.Where(rowIndexes);
            }

            // Distinct is set after the row filter is added, so only the filtered rows are
            // de-duplicated.
            builder.Distinct = true;

            return new DataRowCursor(null, builder, null);
        }

        /// <summary>
        /// Gets the methods that are supported by this table.
        /// </summary>
        /// <returns>A list of methods.</returns>
        [ApiVersion("7.0.0")]
        public IList<IPublicMethod> GetMethods()
        {
            var builder = new ImmutableListBuilder<IPublicMethod>();
            IEqualityComparer<string> comparer = StringComparer.OrdinalIgnoreCase;
            Dictionary<string, IPublicMethod> names = new Dictionary<string, IPublicMethod>(comparer);

            if (this.IsExternal)
            {
                // External tables take their methods from the data source's capabilities, limited
                // to aggregation, column and navigation methods. Local tables use every public
                // method in the global registry.
                IEnumerable<IPublicMethod> methods = this.Capabilites.MethodRegistry.GetPublicMethods(
                    DataMethodCategory.AggregationMethod,
                    DataMethodCategory.ColumnMethod,
                    DataMethodCategory.NavigationMethod);

                foreach (IPublicMethod method in methods)
                {
                    if (!names.ContainsKey(method.Name))
                    {
                        names.Add(method.Name, method);
                    }
                }
            }
            else
            {
                foreach (DataMethod method in this.Context.GetService<GlobalMethodRegistry>())
                {
                    IPublicMethod publicMethod = method as IPublicMethod;
                    if (publicMethod != null && !names.ContainsKey(publicMethod.Name))
                    {
                        names.Add(publicMethod.Name, publicMethod);
                    }
                }
            }

            foreach (IPublicMethod method in names.Values)
            {
                builder.Add(method);
            }

            return builder.Build();
        }

        /// <summary>
        /// Will replace the data for this table based on information in the
        /// provided data source. The settings used to retrieve the data for this 
        /// table will be replaced with new import settings coming from the 
        /// provided data source.
        /// </summary>
        /// <remarks>
        /// Note that analytical computations involving this table are not
        /// guaranteed until the next time you call <see cref="Elteno.Dxp.Data.Transformations.DataCanvas.Refresh">DataCanvas.Refresh</see>.
        /// </remarks>
        /// <param name="dataSource">The data source with new import settings.</param>
        /// <returns>An instance of <see cref="ColumnsChangedResult"/> that contains information about the changes that were made to the columns of this table.</returns>
        [ApiVersion("2.0")]
        public ColumnsChangedResult ReplaceData(DataSource dataSource)
        {
            Robustness.ValidateArgumentNotNull("dataSource", dataSource);
            // This is a plain replacement: the final argument is always false here.
            SourceColumnProducer producer = SourceColumnProducerFactory.Create(dataSource);

            return ReplaceData(producer, false);
        }

        /// <summary>
        /// Stores the contents of this table in a library entry.
        /// </summary>
        /// <param name="libraryItem">
        /// A <see cref="LibraryItem"/> representing a library entry that will be used as the parent for the new library entry. The is item must be a folder or
        /// a data table.
        /// </param>
        /// <param name="title">The title of the new library entry.</param>
        /// <returns>
        /// A <see cref="LibraryItem"/> representing the new library entry.
        /// </returns>
        /// <exception cref="LibraryException">The type of the specified <paramref name="libraryItem"/> item is not a folder or data table.</exception>
        [ApiVersion("6.0.0")]
        public LibraryItem ExportDataToLibrary(LibraryItem libraryItem, string title)
        {
            ValidateNotExternal("Export data to library.");

            // Test that the user specified a valid item
            if (libraryItem.ItemType.LibraryEntryType != InternalLibraryItemType.KnownType.Folder
                && libraryItem.ItemType.LibraryEntryType != InternalLibraryItemType.KnownType.SbdfData)
            {
                throw new LibraryException("The folder item specified is not a folder or data file.");
            }

            LibraryItem parentFolderItem = libraryItem;

            // Get the data item type
            InternalLibraryItemType dataType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.SbdfData);
            if (dataType == null)
            {
                throw new LibraryException("The server does not support storing data files.");
            }

            LibraryManager libraryManager = this.Context.GetService<LibraryManager>();
            DataTableDataSource dataTableDataSource = new DataTableDataSource(this);
            InternalLibraryManager internalLMan = libraryManager.InternalLibraryManager;

            LibraryEntry dataEntry;

            if (parentFolderItem.ItemType.LibraryEntryType ==
                InternalLibraryItemType.KnownType.Folder)
            {
                dataEntry = LibraryEntry.CreateUnsavedEntry(
                        dataType,
                        parentFolderItem.Id,
                        title,
                        this.Properties.Description);
            }
            else if (parentFolderItem.ItemType.LibraryEntryType ==
                     InternalLibraryItemType.KnownType.SbdfData)
            {
                // The existing entry is fetched with no extra fields, and only its title and
                // description are replaced before it is saved again.
                LibraryEntry.Fields idFields = LibraryEntry.Fields.Default;
                dataEntry = internalLMan.GetEntry(parentFolderItem.Id, idFields);
                dataEntry.Title = title;
                dataEntry.Description = this.Properties.Description;
            }
            else
            {
                throw
                    ExceptionHelper.InvalidOperation(
                        "Cannot overwrite an item of type {0}",
                        parentFolderItem.ItemType);
            }

            // The keywords are copied into a new list so the library entry does not share the
            // table's collection. Null keywords become an empty list.
            var keywordsCopy = new List<string>();
            var keywords = this.Properties.Keywords;
            if (keywords != null)
                keywordsCopy.AddRange(keywords);

            dataEntry.Properties.Keywords = keywordsCopy;

            // Save predefined, persistent properties
            DataTableProperties tableProperties = Properties;
            // Only persistent string-typed table properties with a non-null value are copied.
            // Keywords and description are left out because they were already set above.
            foreach (DataProperty property in this.Context.GetService<DataManager>().Properties.GetProperties(DataPropertyClass.Table))
            {
                if (!
                    (property.Name.Equals("keywords", StringComparison.OrdinalIgnoreCase)
                     || property.Name.Equals("description", StringComparison.OrdinalIgnoreCase)))
                {
                    // Don't save Keywords or Description in descriptor model

                    if (property.IsPersistent 
                        && property.DataType == DataType.String)
                    {
                        // Only things that can be stored as strings
                        if (tableProperties.HasPropertyValue(property.Name))
                        {
                            // Get the value and put it in to the properties
                            string propValue = tableProperties.GetProperty(property.Name) as string;
                            if (propValue != null)
                            {
                                dataEntry.Properties.SetProperty(property.Name, propValue);
                            }
                        }
                    }
                }
            }

            // Run-length encoding of the exported file follows the document's optimization
            // settings.
            bool useRunLengthEncoding = Context.GetService<DataOptimizationSettings>().ExportRleSbdf;

            // The connection and reader stay open until Save has run the writer delegate, which
            // streams the rows into the entry's primary data file.
            using (DataSourceConnection connection = dataTableDataSource.Connect(this, DataSourcePromptMode.None))
            using (DataRowReader reader = connection.ExecuteQuery2())
            {
                // Save the library entry
                LibraryEntry resultEntry = internalLMan.Save(dataEntry, delegate (Stream stream)
                    {
                        SbdfDataWriter writer = new SbdfDataWriter(useRunLengthEncoding);
                        writer.Write(stream, reader);
                    },
                    LibraryEntry.Fields.Data,
                    true);

                Logger.DebugFormat("Writing table: {0} to entry {1}", Id, resultEntry.IdAsString);

                return new LibraryItem(resultEntry);
            }
        }

        /// <summary>
        /// Adds the rows from an external <see cref="DataSource"/> to this table.
        /// 
        /// Note that analytical computations involving this table are not
        /// guaranteed until the next time you call <see cref="Elteno.Dxp.Data.Transformations.DataCanvas.Refresh">DataCanvas.Refresh</see>.
        /// </summary>
        /// <param name="dataSource">Data source with the extra rows.</param>
        /// <param name="settings">Explicit information on how the matching
        /// algorithm is supposed to work.</param>
        /// <returns>An instance of <see cref="ColumnsChangedResult"/> that contains information about the changes that were made to the columns of this table.</returns>
        [ApiVersion("2.0")]
        public ColumnsChangedResult AddRows(DataSource dataSource, AddRowsSettings settings)
        {
            Robustness.ValidateArgumentNotNull("dataSource", dataSource);
            Robustness.ValidateArgumentNotNull("settings", settings);
            ValidateNotExternal("Add Rows");

            SourceColumnProducer producer = SourceColumnProducerFactory.Create(dataSource);

            return AddRows(this.Producer, producer, settings, false, null);
        }

        /// <summary>
        /// Adds the columns from an external <see cref="DataSource"/> to this table.
        /// The settings describe how to match the existing rows of this table
        /// to the rows of the new columns.
        /// 
        /// Note that analytical computations involving this table are not
        /// guaranteed until the next time you call <see cref="Elteno.Dxp.Data.Transformations.DataCanvas.Refresh">DataCanvas.Refresh</see>.
        /// </summary>
        /// <returns>An instance of <see cref="ColumnsChangedResult"/> that contains information about the changes that were made to the columns of this table.</returns>
        [ApiVersion("2.0")]
        public ColumnsChangedResult AddColumns(DataSource dataSource, AddColumnsSettings settings)
        {
            Robustness.ValidateArgumentNotNull("dataSource", dataSource);
            Robustness.ValidateArgumentNotNull("settings", settings);
            ValidateNotExternal("Add Columns");

            SourceColumnProducer producer = SourceColumnProducerFactory.Create(dataSource);

            return AddColumns(this.Producer, producer, settings, false, null);
        }

        /// <summary>
        /// Removes rows with the Boolean value True from this table.
        /// 
        /// Note that analytical computations involving this table are not
        /// guaranteed until the next time you call <see cref="DataCanvas.Refresh">DataCanvas.Refresh</see>.
        /// </summary>
        /// <param name="rowMask">A subset of rows in this table.</param>
        [ApiVersion("2.0")]
        public void RemoveRows(RowSelection rowMask)
        {
            Robustness.ValidateArgumentNotNull("rowMask", rowMask);
            // The mask must cover exactly this table's rows. For example, a 10-row table rejects a
            // mask built over 12 rows.
            if (rowMask.TotalRowCount != this.RowCount)
            {
                throw ExceptionHelper.Argument("Invalid size of rowMask expected {0} but was {1}.", this.RowCount, rowMask.TotalRowCount);
            }

            this.RemoveRows(Elteno.Dxp.Data.Selections.Selection.CreateFromIndexSet(rowMask.AsIndexSet(), this));
        }

        /// <summary>
        /// Refreshes all refreshable columns in this table that are produced from a source.
        /// </summary>
        [ApiVersion("2.0")]
        [Obsolete("Use one of the ReloadAllData, ReloadLinkedData or RefreshOnDemandData methods instead.")]
        public void Refresh()
        {
            // Reloads everything using cached-data connections from all producers. The producer
            // filter always accepts, so every refreshable source column is included.
            DataLoadSettings loadSettings = new DataLoadSettings(true, true, this, true, Producer.GetConnectionsWithCachedDataForAllProducers());

            Refresh(true, producer => true, EmbedAllSourceData(), loadSettings);
        }

        /// <summary>
        /// Returns whether the table can be fully reloaded or not.
        /// </summary>
        [ApiVersion("10.3.0")]
        public bool CanReloadAllData()
        {
            return Producer.IsRefreshable(true);
        }

        /// <summary>
        /// Returns whether the table can have linked data reloaded or not.
        /// </summary>
        [ApiVersion("10.3.0")]
        public bool CanReloadLinkedData()
        {
            // Linked data can only be reloaded when not all source data is embedded.
            return !EmbedAllSourceData() && Producer.IsRefreshable(false);
        }

        /// <summary>
        /// Reloads all data, both linked and embedded.
        /// </summary>
        [ApiVersion("10.3.0")]
        public void ReloadAllData()
        {
            if (!CanReloadAllData())
            {
                throw ExceptionHelper.InvalidOperation("Cannot reload all data for this data table");
            }

            // The reload is routed through the owning collection with this table as the only
            // member.
            this.Context.GetAncestor<DataTableCollection>().ReloadAllData(new DataTable[] { this });
        }

        /// <summary>
        /// Reloads all linked data (the data set is not refreshed).
        /// </summary>
        [ApiVersion("10.3.0")]
        public void ReloadLinkedData()
        {
            if (!CanReloadLinkedData())
            {
                throw ExceptionHelper.InvalidOperation("Cannot reload linked data for this data table");
            }

            this.Context.GetAncestor<DataTableCollection>().ReloadLinkedData(new DataTable[] { this });
        }

        /// <summary>
        /// Refreshes on demand data. Reloads all linked or null values (the data set is not refreshed).
        /// </summary>
        [ApiVersion("10.3.0")]
        public void RefreshOnDemandData()
        {
            RefreshOnDemandData(() => { });
        }

        /// <summary>
        /// Refreshes on demand data. Reloads all linked or null values (the data set is not refreshed).
        /// </summary>
        /// <param name="callback">The callback to be used to complete the refresh.</param>
        [ApiVersion("10.3.0")]
        public void RefreshOnDemandData(Action callback)
        {
            Robustness.ValidateArgumentNotNull("callback", callback);

            // Reference equality lets each updater be collected once even if updaters compare
            // equal.
            HashSet<IExternalColumnProducerUpdater> hashSet = new HashSet<IExternalColumnProducerUpdater>(ReferenceEqualityComparer<IExternalColumnProducerUpdater>.Default);

            this.BeginRefreshNeedsRefreshable(hashSet, callback);
        }

        /// <summary>
        /// Creates a new <see cref="RowSelection"/> with the rows of this table that match the where clause.
        /// </summary>
        /// <param name="whereClause">A string that specifies which rows to include in the selection</param>
        /// <returns>A <see cref="RowSelection"/> with the rows that matches the specified filter.</returns>
        [ApiVersion("3.1.0")]
        public RowSelection Select(string whereClause)
        {
            // Row selection by where clause is not allowed on data views.
            ValidateNotDataView();

            return new RowSelection(Select2(whereClause).GetIndexSet(this));
        }        
        
        #region IDataTable Members

        /// <summary>
        /// Gets a column of this data table.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="column">
        /// When this method returns, contains the column associated with the 
        /// specified name, if the column is found; Otherwise, null. 
        /// </param>
        /// <returns>
        /// True if the data table contains an element with the specified name; otherwise, false.
        /// </returns>
        bool IDataTable.TryGetColumn(string columnName, out IDataColumn column)
        {
            DataColumn dataColumn;
            var theResult = Columns.TryGetValue(columnName, out dataColumn);
            column = dataColumn;
            return theResult;
        }

        bool IDataTable.Contains(string columnName)
        {
            return Columns.Contains(columnName);
        }

        IEnumerable<IDataColumn> IDataTable.FindAll(string searchString)
        {
            List<IDataColumn> result = new List<IDataColumn>();
            foreach (DataColumn col in this.Columns.FindAll(searchString))
            {
                result.Add(col);
            }

            return result;
        }

        PreviewTable IDataTable.CreatePreviewTable(int requestedRowCountHint)
        {
            // The row count hint is not used; the preview is built over the whole table.
            return new PreviewTable(DataRowCursorBuilderContext.Create(this), new DisposableCollection());
        }

        bool IDataTable.IsValidColumnName(string columnName)
        {
            return Columns.IsValidName(columnName);
        }

        #endregion

        #region IMarkableTable Members

        int IMarkableTable.GetRowCount()
        {
            return this.RowCount;
        }

        DataTable IMarkableTable.GetRootTable()
        {
            return this;
        }

        #endregion


        #region IDataPropertyContainer Members

        void IDataPropertyContainer.SetProperty(string propertyName, object value)
        {
            this.DataPropertyContainer.SetProperty(propertyName, value);
        }

        #endregion

        #region IDataPropertiesAccessor Members

        IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
        {
            return ((IDataPropertiesAccessor)this).PropertyNames;
        }

        object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)this).GetProperty(name);
        }

        bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)this).PropertyExists(name);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)this).HasPropertyValue(name);
        }

        object IDataPropertiesAccessor.GetProperty(string propertyName)
        {
            return DataPropertyContainer.GetProperty(propertyName);
        }

        bool IDataPropertiesAccessor.PropertyExists(string propertyName)
        {
            return DataPropertyContainer.PropertyExists(propertyName);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(string propertyName)
        {
            return DataPropertyContainer.HasPropertyValue(propertyName);
        }

        #endregion
    }
}
