/*
 * Holds one table of the document: its identity, name, column collection, primary key and the
 * column producers that supply its data, all stored as document-node properties. The two internal
 * constructors chain to a private one that creates every persisted property with a default value.
 * They then register the producer and call InitRuntimeProperties last, once all persisted
 * properties exist. The deserialization constructor reads the same properties back and supplies
 * defaults for fields missing from data persisted by older versions. Most derived members
 * (TableType, IsExternal, Capabilites, RowCount, LowLevelId) are computed on each access from the
 * current producer held in columnProducer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
    ///<summary>
    /// Containing the structure and the data for a table.
    /// </summary>
    [Serializable,
     ApiVersion("2.0"),
     PersistenceVersion(57, 0),
     ExcludeSubtreeFromState,
     PersistenceCompatibilityFieldAdded(20, 0, "PreferredSorting", typeof(ImmutablePair<DataTableSortMode, SortOrder>)),
     PersistenceCompatibilityFieldAdded(29, 0, "InDbConnection", typeof(ManagedDataConnection)),
     DebuggerDisplay("DataTable {Name}"),
     PersistenceCompatibilityFieldAdded(57, 0, "ShowColumnMatchPrompt", typeof(bool))]
    public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
    {
        /// <summary>
        /// Created once with Guid.NewGuid in the private constructor or read back on
        /// deserialization; exposed both as Id and as the data property owner identifier.
        /// </summary>
        readonly Guid id;
        readonly UndoableProperty<string> name;
        /// <summary>
        /// Created as an empty collection and registered as a read-only property, so the collection
        /// object itself is never replaced after construction.
        /// </summary>
        readonly DataColumnCollection columns;
        /// <summary>
        /// Holds column references rather than columns; starts out null, and the getters below
        /// treat null as an empty key.
        /// </summary>
        readonly UndoableProperty<PrimaryKeyColumns> primaryKey;
        /// <summary>
        /// Runtime property filled by InitRuntimeProperties; TableGroup unwraps its handle to the
        /// node.
        /// </summary>
        readonly RuntimeProperty<DocumentNodeHandle<DataTableGroup>> tableGroup;
        readonly RuntimeProperty<ImmutableList<DataColumnSignature>> externalPrimaryKey;

        readonly DataPropertyContainer dataPropertyContainer;
        /// <summary>
        /// Cross-reference to the current producer that Producer returns; TableType, LowLevelId,
        /// RowCount and the refresh queries all start from it.
        /// </summary>
        readonly UndoableCrossReferenceProperty<DataColumnProducer> columnProducer;
        /// <summary>
        /// Owned list of producers; it can hold producers outside the current producer's tree, and
        /// StructureChangedTrigger fires when this list changes.
        /// </summary>
        readonly UndoableList<DataColumnProducer> columnProducers;
        /// <summary>
        /// Replaced by a fresh context inside the same transaction whenever PrimaryKey is assigned.
        /// </summary>
        readonly UndoableProperty<PrivateEmbeddedDataContext> primaryKeyProducerContext;
        /// <summary>
        /// Counter rather than a flag, so nested refreshes can overlap; Refreshing reports true
        /// while it is above zero.
        /// </summary>
        readonly HighlightProperty<int> refreshing;
        readonly UndoableProperty<DataUpdateSchedule> updateSchedule;
        readonly UndoableProperty<bool> autoCreateFilters;
        readonly UndoableProperty<bool> includeInAxisControls;
        readonly UndoableProperty<bool> showColumnMatchPrompt;
        /// <summary>
        /// Starts at 0 in new tables and is persisted under the ExternalTableRefresh property name.
        /// </summary>
        readonly UndoableProperty<int> externalTableReferesh;
        /// <summary>
        /// Stores mode Default (with Ascending) whenever the chosen mode equals DefaultSorting's
        /// mode; see PreferredSorting.
        /// </summary>
        readonly UndoableProperty<ImmutablePair<DataTableSortMode, SortOrder>> preferredSorting;
        /// <summary>
        /// Only read back on deserialization that is not persistence serialization; otherwise it
        /// starts out null.
        /// </summary>
        readonly UndoableProperty<CxxTableId> lowLevelId;
        /// <summary>
        /// Null in new tables and in data persisted before version 29.
        /// </summary>
        readonly UndoableCrossReferenceProperty<ManagedDataConnection> inDbConnection;

        /// <summary>
        /// This and the following non-serialized runtime properties are recreated by
        /// InitRuntimeProperties at the end of each non-private constructor.
        /// </summary>
        [NonSerialized]
        readonly RuntimeProperty<DataTableProperties> properties;

        [NonSerialized]
        readonly RuntimeProperty<bool> hasValidPrimaryKey;

        [NonSerialized]
        readonly RuntimeProperty<bool> isPrimaryKeyDefined;

        [NonSerialized]
        readonly RuntimeProperty<bool> isRefreshableByNeed;
        [NonSerialized]
        readonly RuntimeProperty<bool> needsRefresh;
        [NonSerialized]
        readonly RuntimeProperty<HashValue> hashValue;
        [NonSerialized]
        readonly RuntimeProperty<HashValue> hashValuePre50;
        [NonSerialized]
        private SelectionUpdateArgument rowSelectionUpdateArgument;
        [NonSerialized]
        private IBag<InternalEventHandlerConnection> rowSelectionEventHandlers;
        /// <summary>
        /// Static, so a single overrides object is shared by every DataTable; it is built lazily on
        /// the first access to IDataPropertyContainerOwner.Overrides.
        /// </summary>
        private static DataPropertyContainerOverrides overrides;


        #region Constructors

        ///<summary>
        /// Creates a new instance of DataTable without prior knowledge on the internal table id.
        ///</summary>
        ///<param name="name">Table name</param>
        ///<param name="dataSource">Datasource</param>
        ///<param name="autoCreateFilters">Indicates if the table is to automtically create filters</param>
        ///<param name="includeInAxisControls">Indicates if the table is to be includede in axis controls (such as the X axis on scatter plots)</param>
        ///<param name="showColumnMatchPromptForNewDataTables">Determines whether changes of this data table will cause any column matching to occur or not.</param>
        [DoNotUseOutsideAssembly]
        internal DataTable(
            string name, DataSource dataSource, bool autoCreateFilters, bool includeInAxisControls, bool showColumnMatchPromptForNewDataTables)
            : this(name, autoCreateFilters, includeInAxisControls, showColumnMatchPromptForNewDataTables)
        {
            // The data source is required here, unlike the producer overload, which accepts null.
            Robustness.ValidateArgumentNotNull("dataSource", dataSource);
            // The producer built from the source is both added to the producer list and made the
            // current producer, so it appears in Producers and as Producer.
            SourceColumnProducer producer = SourceColumnProducerFactory.Create(dataSource);
            this.columnProducers.Add(producer);
            CreateProperty(PropertyNames.ColumnProducer, out this.columnProducer, producer);
            // Runs after every persisted property has been created, in the same position as in the
            // other constructors.
            InitRuntimeProperties(out properties, out hasValidPrimaryKey, out isPrimaryKeyDefined, out needsRefresh, out isRefreshableByNeed, out hashValue, out externalPrimaryKey, out hashValuePre50, out tableGroup);
        }

        ///<summary>
        /// Creates a new instance of DataTable without prior knowledge on the internal table id.
        ///</summary>
        ///<param name="name">Table name</param>
        ///<param name="columnProducer">Column producer</param>
        ///<param name="autoCreateFilters">Indicates if the table is to automtically create filters</param>
        ///<param name="includeInAxisControls">Indicates if the table is to be includede in axis controls (such as the X axis on scatter plots)</param>
        /// <param name="showColumnMatchPromptForNewDataTables">Determines whether changes of this data table will cause any column matching to occur or not.</param>
        [DoNotUseOutsideAssembly]
        internal DataTable(
            string name, DataColumnProducer columnProducer, bool autoCreateFilters, bool includeInAxisControls,
            bool showColumnMatchPromptForNewDataTables)
            : this(name, autoCreateFilters, includeInAxisControls, showColumnMatchPromptForNewDataTables)
        {
            // A null producer is not added to the list, but the cross-reference property is still
            // created and holds null.
            if (columnProducer != null)
            {
                this.columnProducers.Add(columnProducer);
            }

            CreateProperty(PropertyNames.ColumnProducer, out this.columnProducer, columnProducer);
            InitRuntimeProperties(out properties, out hasValidPrimaryKey, out isPrimaryKeyDefined, out needsRefresh, out isRefreshableByNeed, out hashValue, out externalPrimaryKey, out hashValuePre50, out tableGroup);
        }

        ///<summary>
        /// Creates a datatable which is a copy of another data table.
        ///</summary>
        ///<param name="info">Serialization info</param>
        ///<param name="context">Streaming context</param>
        protected DataTable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Property names must match the ones used when creating the properties, since
            // deserialization looks them up by name.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out this.id);
            DeserializeProperty(info, context, PropertyNames.Name, out this.name);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, out this.columns);
            DeserializeProperty(info, context, PropertyNames.PrimaryKey, out primaryKey);
            DeserializeProperty(info, context, PropertyNames.ColumnProducer, out this.columnProducer);
            DeserializeProperty(info, context, PrivatePropertyNames.ColumnProducers, out this.columnProducers);
            DeserializeProperty(info, context, PrivatePropertyNames.UpdateSchedule, out this.updateSchedule);
            DeserializeProperty(info, context, PrivatePropertyNames.PrimaryKeyProducerContext, out this.primaryKeyProducerContext);
            DeserializeProperty(info, context, PropertyNames.Refreshing, out this.refreshing);

            // The persisted version decides which properties exist in info; each field added later
            // is read only from versions that have it.
            PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(DataTable));

            // Data older than 20.0 has no sorting stored, so it gets the same default as a new
            // table: mode Default, Ascending.
            if (version.IsLessThan(20, 0))
            {
                CreateProperty(PropertyNames.PreferredSorting, out preferredSorting, new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Default, SortOrder.Ascending));
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.PreferredSorting, out preferredSorting);
            }
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataPropertyContainer, out dataPropertyContainer);
            DeserializeProperty(info, context, PropertyNames.AutoCreateFilters, out this.autoCreateFilters);
            DeserializeProperty(info, context, PropertyNames.ExternalTableRefresh, out externalTableReferesh);

            // Data older than 13.0 has no axis-control flag; such tables are included in axis
            // controls by default.
            if (version.IsLessThan(13, 0))
            {
                this.CreateProperty(PropertyNames.IncludeInAxisControls, out includeInAxisControls, true);
            }
            else
            {

                DeserializeProperty(info, context, PropertyNames.IncludeInAxisControls, out includeInAxisControls);
            }
            // Data older than 14.0 gets a compatibility marker recorded in the streaming context
            // for later processing.
            if (version.IsLessThan(14,0))
            {
                AddCompatibilityItem(context, "pre_6_5", true);
            }
            // The low-level id is only carried over for non-persistence serialization; a table
            // loaded from persisted data starts with a null id.
            if (!context.IsPersistenceSerialization())
            {
                DeserializeProperty(info, context, PrivatePropertyNames.LowLevelId, out lowLevelId);
            }
            else
            {
                CreateProperty(PrivatePropertyNames.LowLevelId, out lowLevelId, null);
            }

            if (version.IsLessThan(29, 0))
            {
                CreateProperty(PrivatePropertyNames.InDbConnection, out inDbConnection, null);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.InDbConnection, out inDbConnection);
            }

            // Before version 57 the column-match prompt was not stored, so loaded tables default
            // to showing it.
            if (version.IsLessThan(57, 0))
            {
                CreateProperty(PropertyNames.ShowColumnMatchPrompt, out showColumnMatchPrompt, true);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ShowColumnMatchPrompt, out showColumnMatchPrompt);
            }

            // Runtime state is never serialized and is rebuilt after all properties have been
            // read.
            InitRuntimeProperties(out properties, out hasValidPrimaryKey, out isPrimaryKeyDefined, out needsRefresh, out isRefreshableByNeed, out hashValue, out externalPrimaryKey, out hashValuePre50, out tableGroup);
        }

        // For internal use
        private DataTable(string name, bool autoCreateFilters, bool includeInAxisControls, bool showColumnMatchPromptForNewDataTables)
        {
            // Only null is rejected here, while the Name setter also rejects empty strings.
            Robustness.ValidateArgumentNotNull("name", name);
            // A new Guid per construction gives every newly created table a distinct id;
            // deserialized tables keep their stored one.
            this.CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out this.id);
            CreateReadOnlyProperty(PrivatePropertyNames.Columns, new DataColumnCollection(), out this.columns);
            CreateProperty(PropertyNames.Name, out this.name, name);
            CreateProperty(PropertyNames.PrimaryKey, out primaryKey, default(PrimaryKeyColumns));
            // The data property container is bound to this table as its owner.
            CreateReadOnlyProperty(PrivatePropertyNames.DataPropertyContainer, new MultipleInstanceDataPropertyContainer<DataTable>(this), out dataPropertyContainer);
            CreateProperty(PrivatePropertyNames.ColumnProducers, out this.columnProducers);
            CreateProperty(PrivatePropertyNames.PrimaryKeyProducerContext, out this.primaryKeyProducerContext, default(PrivateEmbeddedDataContext));
            // New tables start with the update schedule for volatile data.
            CreateProperty(PrivatePropertyNames.UpdateSchedule, out updateSchedule, DataUpdateSchedule.CreateUpdateScheduleForVolatileData());
            CreateProperty(PropertyNames.AutoCreateFilters, out this.autoCreateFilters, autoCreateFilters);
            this.CreateProperty(PropertyNames.IncludeInAxisControls, out this.includeInAxisControls, includeInAxisControls);
            CreateProperty(PropertyNames.ShowColumnMatchPrompt, out this.showColumnMatchPrompt, showColumnMatchPromptForNewDataTables);
            CreateProperty(PropertyNames.ExternalTableRefresh, out externalTableReferesh, 0);
            // The refreshing counter starts at its default, so a new table does not report
            // Refreshing.
            CreateHighlightProperty(PropertyNames.Refreshing, out refreshing);
            CreateProperty(PropertyNames.PreferredSorting, out preferredSorting, new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Default, SortOrder.Ascending));
            CreateProperty(PrivatePropertyNames.LowLevelId, out lowLevelId, null);
            CreateProperty(PrivatePropertyNames.InDbConnection, out inDbConnection, null);
        }
        #endregion



        #region Public Data Members

        /// <summary>
        /// Gets the unique identifier of this table.
        /// </summary>
        public Guid Id
        {
            [ApiVersion("2.0")]
            get { return id; }
        }

        /// <summary>
        /// Gets or sets the name of this table.
        /// </summary>
        public string Name
        {
            [ApiVersion("2.0")]
            get { return name.Value; }
            [ApiVersion("2.0")]
            set
            {
                // Empty and null names are rejected before the undoable property changes.
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                name.Value = value;
            }
        }

        /// <summary>
        /// Gets the name escaped for expression.
        /// </summary>
        public string NameEscapedForExpression
        {
            [ApiVersion("3.1.0")]
            get
            {
                // Computed on every access from the current name, so it follows renames.
                return ExpressionUtilities.EscapeIdentifier(Name);
            }
        }

        /// <summary>
        /// All columns of this data table.
        /// </summary>
        public DataColumnCollection Columns
        {
            [ApiVersion("2.0")]
            get { return columns; }
        }

        /// <summary>
        /// Properties of this data table.
        /// </summary>
        public DataTableProperties Properties
        {
            [ApiVersion("2.0")]
            get { return properties.Value; }
        }

        /// <summary>
        /// Returns if this data table has valid primary key or not.
        /// </summary>
        public bool HasValidPrimaryKey
        {
            [ApiVersion("2.0")]
            get { return hasValidPrimaryKey.Value; }
        }

        /// <summary>
        /// Iterator, so IsExternal and the key are read when enumeration starts, not when the
        /// property is read.
        /// </summary>
        internal IEnumerable<DataColumnReference> ConfiguredPrimaryKeyColumns
        {
            get
            {
                // External tables never report configured key columns, whatever is stored.
                if (this.IsExternal)
                {
                    yield break;
                }

                var pk = primaryKey.Value;
                if (pk == null)
                {
                    yield break;
                }
                // Unlike PrimaryKey, this yields references whose target column may be null.
                foreach (DataColumnReference column in pk)
                {
                    yield return column;
                }
            }
        }

        /// <summary>
        /// Entries without a reference are skipped; a null key gives false.
        /// </summary>
        internal bool PrimaryKeyContains(DataColumn column)
        {
            return PrimaryKeyColumns != null && PrimaryKeyColumns.Any(pkc => pkc.HasReference && pkc.Reference == column);
        }

        /// <summary>
        /// Gets or sets the primary key of this table.
        /// </summary>
        /// <value></value>
        /// <remarks>
        /// <para>This is a list of column references. The columns must be at most once in the list, and all columns must exist in the table.</para>
        /// <para>If at least one column does not exist in the table, a <see cref="InvalidOperationException"/> is thrown.</para>
        /// </remarks>
        /// <exception cref="ArgumentException">If the specified columns fail to pass the validation.</exception>
        public IList<DataColumn> PrimaryKey
        {
            [ApiVersion("2.0")]
            get
            {
                // Builds a new read-only list on each call; references with a null target are
                // dropped, so a key of three references where one target is null returns two
                // columns.
                PrimaryKeyColumns primaryKeyColumnReferences = this.primaryKey.Value;
                List<DataColumn> result = new List<DataColumn>();
                if (primaryKeyColumnReferences != null)
                {
                    foreach (DataColumnReference column in primaryKeyColumnReferences)
                    {
                        if (column != null && column.Reference != null)
                        {
                            result.Add(column.Reference);
                        }
                    }
                }

                return result.AsReadOnly();
            }

            [ApiVersion("2.0")]
            set
            {
                // All columns are validated before anything changes, so a rejected column leaves
                // the existing key and producer context untouched.
                var list = new PrimaryKeyColumns();
                foreach (DataColumn column in value)
                {
                    // A column of another table raises InvalidOperationException, whereas
                    // hierarchy and non-simple types raise ArgumentException.
                    if (column.Context.GetAncestor<DataTable>() != this)
                    {
                        throw ExceptionHelper.InvalidOperation("The referenced column is not part of this table.");
                    }

                    if (column.IsHierarchyColumn)
                    {
                        throw ExceptionHelper.Argument("Hierarchy columns may not be part of the primary key.");
                    }

                    if (!column.Properties.DataType.IsSimple)
                    {
                        throw ExceptionHelper.Argument("Columns of datatype {0} is not allowed as primarykey.", column.Properties.DataType);
                    }

                    list.Add(new DataColumnReference(column));
                }

                // The new producer context and the new key are applied together in one
                // transaction.
                Transactions.ExecuteTransaction(() =>
                {
                    this.PrimaryKeyProducerContext = new PrivateEmbeddedDataContext();
                    this.primaryKey.Value = list;
                });
            }
        }



        /// <summary>
        /// Gets the number of rows in this data table.
        /// </summary>
        public int RowCount
        {
            [ApiVersion("2.0")]
            get
            {
                // A table without source columns reports 0 rows without asking the producer.
                if (!Columns.HasSourceColumns)
                {
                    return 0;
                }

                // Takes the row count of the first column the producer enumerates; a producer with
                // no columns gives 0.
                foreach (IDataColumn column in Producer)
                {
                    return column.RowValues.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns true if this table is being refreshed.
        /// </summary>
        /// <remarks>
        /// <para>If this property returns true, no data should be modified, since it might be overwritten by the refresh.</para>
        /// </remarks>
        public bool Refreshing
        {
            [ApiVersion("2.0")]
            get { return refreshing.Value > 0; }
            [DoNotUseOutsideAssembly]
            internal set
            {
                // Each change is logged when debug logging is enabled.
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Setting refreshing on table {0} to {1}.", Name, value);
                }
                // Increment on true, decrement on false: two true calls then one false leave 1, so
                // Refreshing stays true until every refresh has ended.
                int currentValue = refreshing.UnsafeGetValue();
                if (value)
                {
                    currentValue++;
                }
                else
                {
                    currentValue--;
                }
                refreshing.Value = currentValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the data table needs to be refreshed.
        /// </summary>
        /// <remarks>
        /// <para>A table can needs refresh if</para>
        /// <list type="bullet">
        /// <item><description>An imported file has been modified.</description></item>
        /// <item><description>A database connection has been used that is a snapshot.</description></item>
        /// <item><description>A database connection has been modified.</description></item>
        /// <item><description>It is a table created from a template and thus created offline.</description></item>
        /// </list>
        /// <para>Call <see cref="DataManager.RefreshDataTables(IList{DataTable}, bool, bool)"/> to refresh the data.</para>
        /// </remarks>
        [ApiVersion("2.0")]
        public bool NeedsRefresh
        {
            [ApiVersion("2.0")]
            get { return needsRefresh.Value; }
        }

        /// <summary>
        /// Indicates whether this table supports refreshing.
        /// </summary>
        [ApiVersion("2.0")]
        [Obsolete("Use CanReloadAllData, CanReloadLinkedData or NeedsRefresh instead.")]
        public virtual bool IsRefreshable
        {
            // Obsolete; asks the current producer, passing the result of EmbedAllSourceData.
            [ApiVersion("2.0")]
            get { return this.Producer.IsRefreshable(EmbedAllSourceData()); }
        }


        /// <summary>
        /// Indicates whether this table supports refreshing by need.
        /// </summary>
        /// <remarks>
        /// <para>This property returns true if source data is from a file or from a database.</para>
        /// </remarks>
        [ApiVersion("2.0")]
        public virtual bool IsRefreshableByNeed
        {
            [ApiVersion("2.0")]
            get { return isRefreshableByNeed.Value; }
        }

        /// <summary>
        /// Returns true if the data table is an external in-database table.
        /// </summary>
        public bool IsExternal
        {
            [ApiVersion("7.0.0")]
            get { return this.TableType == DataTableType.External; }
        }

        /// <summary>
        /// Returns true if the data source is an external datasource with a continuous query
        /// </summary>
        internal bool IsContinuousStreaming
        {
            // Each access builds a new capabilities object through Capabilites.
            get { return Capabilites.SupportsContinuousQueries; }
        }

        #endregion

        #region IDataTable implementation members
        string IDataTable.Name
        {
            get { return Name; }
        }

        bool IDataTable.SupportsUnaggregatedQueries
        {
            get { return Capabilites.SupportsUnaggregatedQueries; }
        }

        int IDataTable.ColumnCount
        {
            get { return this.Columns.Count; }
        }

        IMethodRegistry IDataTable.MethodRegistry
        {
            get { return Capabilites.MethodRegistry; }
        }

        GlobalMethodRegistry IDataTable.GlobalMethodRegistry
        {
            // The registry, data manager and session below come from the document context services
            // rather than from the table.
            get { return Context.GetService<GlobalMethodRegistry>(); }
        }

        IDataPropertyRegistry IDataTable.PropertyRegistry
        {
            get { return Context.GetService<DataManager>().Properties; }
        }

        CxxSession IDataTable.CxxSession
        {
            get { return Context.GetService<CxxSession>(); }
        }

        #endregion

        #region IDataPropertyContainer implementation members
        IEnumerable<string> IDataPropertiesAccessor.PropertyNames
        {
            // Delegates to the owned data property container.
            get { return ((IDataPropertiesAccessor)DataPropertyContainer).PropertyNames; }
        }


        DataPropertyClass IDataPropertyContainerOwner.DataPropertyClass
        {
            get { return DataPropertyClass.Table; }
        }

        Guid IDataPropertyContainerOwner.OwnerIdentifier
        {
            get { return Id; }
        }

        DataPropertyContainerOverrides IDataPropertyContainerOwner.Overrides
        {
            get
            {
                // Built from this instance's override methods on first use and then reused by
                // every table because the field is static.
                return overrides ?? (overrides = new DataPropertyContainerOverrides(
                    GetPropertyValueOverrides(),
                    GetPropertyDefaultOverrides(),
                    GetPropertyBackupContainerOverrides()));
            }
        }

        #endregion

        internal ImmutablePair<DataTableSortMode, SortOrder> PreferredSorting
        {
            get
            {
                // A stored mode of Default stands for whatever DefaultSorting currently returns.
                return (preferredSorting.Value.First == DataTableSortMode.Default ? DefaultSorting : preferredSorting.Value);
            }
            set
            {
                // A value whose mode equals DefaultSorting's mode is stored as (Default,
                // Ascending): setting (that mode, Descending) stores the default pair, and the
                // getter then returns DefaultSorting, not Descending.
                if (DefaultSorting.First.Equals(value.First))
                {
                    preferredSorting.Value = new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Default, SortOrder.Ascending);
                }
                else
                {
                    preferredSorting.Value = value;
                }
            }
        }

    /// <summary>
        /// Returns a boolean value indicating whether the table contains any data from a file.
        /// </summary>
        /// <value></value>
        internal bool ContainsFileData
        {
            get
            {
                // Only source producers in the producer list are inspected, and one file data
                // source is enough.
                foreach (SourceColumnProducer producer in Producers.OfType<SourceColumnProducer>())
                {
                    if (producer.DataFlow.DataSource is FileDataSource)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        internal Trigger ProducerSettingsTrigger
        {
            // Fires when the settings of any producer in this table's subtree change.
            get { return Trigger.CreateSubTreeTrigger(this, typeof(DataColumnProducer), DataColumnProducer.PropertyNames.SettingsChanged); }
        }

        internal Trigger StructureChangedTrigger
        {
            // Fires when the producer list itself changes, for example when a producer is added.
            get { return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.ColumnProducers); }
        }

        internal DataTableCapabilites Capabilites
        {
            // A new capabilities object is created on every access, chosen by whether the table is
            // external.
            get { return (IsExternal ? (DataTableCapabilites)(new ExternalDataTableCapabilities(this)) : new CxxDataTableCapabilities(this)); }
        }

        internal SelectionUpdateArgument UpdateArgument
        {
            // Forwards to the internal row selection update argument.
            get { return InternalRowSelectionUpdateArgument; }
        }

        internal DataTableGroup TableGroup
        {
            // Returns the node behind the runtime group handle.
            get { return tableGroup.Value.Node; }
        }

        internal DataColumnProducer Producer { get { return columnProducer.Value; } }

        internal IList<DataColumnProducer> Producers
        {
            get
            {
                // Returns a fresh copy, so changing the returned list does not change the table's
                // producers.
                IList<DataColumnProducer> producers = new List<DataColumnProducer>();
                foreach (DataColumnProducer producer in columnProducers)
                {
                    producers.Add(producer);
                }

                return producers;
            }
        }

        /// <summary>
        /// Gets all producers in this table which are not part of the tree in the <see cref="Producer"/> property.
        /// </summary>
        internal IList<DataColumnProducer> AllProducersExcludingFrozenChildren
        {
            get
            {
                // Frozen children of the current producer are left out of the result, but still
                // recorded as seen so the column pass does not add them.
                var frozenChildren = Producer.GetAllFrozenChildren();
                var result = new List<DataColumnProducer>();
                // Reference equality, so distinct producers that compare equal are still treated
                // as separate entries.
                var producers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
                foreach (DataColumnProducer producer in columnProducers)
                {
                    producers.Add(producer);
                    if (frozenChildren.Contains(producer) == false)
                    {
                        result.Add(producer);
                    }
                }

                //add all producers from columns that are not included in columnProducers.
                foreach (var column in Columns)
                {
                    // Picks up producers that columns reference but that are missing from the
                    // producer list.
                    if (column.Source.Producer != null && producers.Contains(column.Source.Producer) == false)
                    {
                        result.Add(column.Source.Producer);
                    }
                }

                return result;
            }
        }

        internal ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
        {
            var producers = new List<DataColumnProducer>();
            // The current producer's tree comes first; other listed producers are only considered
            // if that tree yields at least one.
            producers.AddRange(Producer.GetRefreshableProducers(refreshEmbeddedSources));
            if (producers.Count > 0)
            {
                // Adds listed producers outside the current producer's tree that are refreshable
                // under the same embedding flag; if the tree yields none, the result stays empty.
                producers.AddRange(from p in columnProducers.Except(Producer.AllProducersInTree) where p.IsRefreshable(refreshEmbeddedSources) select p);
            }
            return producers;
        }

        internal bool AnyProducerLoadsDataOnDemand
        {
            get
            {
                // Frozen children of the current producer are ignored when checking for on-demand
                // loading.
                var frozenChildren = Producer.GetAllFrozenChildren();
                return columnProducers.Where(p => !frozenChildren.Contains(p))
                    .Any(p => p.LoadsDataOnDemand);
            }
        }

        internal CxxTableId LowLevelId
        {
            get
            {
                // Read from the current producer, not from the lowLevelId field.
                return Producer.LowLevelId;
            }
        }

        internal IList<DataSource> DataSources
        {
            get
            {
                var dataSources = new List<DataSource>();
                // Collects the data flow of each source producer in list order; other producer
                // kinds contribute nothing.
                foreach (SourceColumnProducer producer in columnProducers.OfType<SourceColumnProducer>())
                {
                    dataSources.Add(producer.DataFlow);
                }
                return dataSources;
            }
        }

        internal DataTableType TableType
        {
            get
            {
                // Order matters: a calculation producer wins first, then an in-database connector,
                // then the DataView subtype, so a DataView with a calculation producer reports
                // Calculated.
                if (Producer is CalculationColumnProducer)
                {
                    return DataTableType.Calculated;
                }

                if (Producer is IConnectorInDbColumnProducer)
                {
                    return DataTableType.External;
                }

                if (this is DataView)
                {
                    return DataTableType.Aggregated;
                }

                return DataTableType.Imported;
            }
        }

        /// <summary>
        /// Gets/sets a flag indicating if filters should be automatically created for this data table, where appropriate.
        /// </summary>
        public bool AutoCreateFilters
        {
            [ApiVersion("10.1.0")]
            get { return !this.IsExternal && autoCreateFilters.Value; }
            [ApiVersion("10.1.0")]
            set
            {
                // Setting is refused for external tables and data views before the stored flag
                // changes.
                ValidateNotExternal("AutoCreateFilters");
                ValidateNotDataView();
                autoCreateFilters.Value = value;
            }
        }
    }
}
