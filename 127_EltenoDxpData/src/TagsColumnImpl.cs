using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Implementation of Tags columns.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class TagsColumnImpl : DataColumnImpl
    {
        #region static fields...

        private static readonly ILog Log = LogManager.GetLogger(typeof(TagsColumnImpl));

        private static readonly StatelessDependencyDeclarer ColumnTrigger =
            ColumnTrigger_;

        private static readonly StatelessPropertyComputer<ProducerResult> ColumnCompute =
            ColumnCompute_;

        private static readonly DataPropertyContainerOverrides PropertyOverrides =
            CreateOverridesStatic();

        #endregion

        #region class PropertyNames
        /// <summary>
        /// Contains the names of the properties of the TagsColumn type.
        /// </summary>
        public abstract class PropertyNames : DataColumnImpl.PropertyNames
        {
            /// <summary>
            /// Prevent external subtypes.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Value property.
            /// </summary>
            public static readonly PropertyName TagValues = DocumentNode.PropertyNames.CreatePropertyName("TagValues");

            /// <summary>
            ///  Tags property.
            /// </summary>
            public static readonly PropertyName Tags = DocumentNode.PropertyNames.CreatePropertyName("Tags");

            /// <summary>
            /// Column property.
            /// </summary>
            public static readonly PropertyName Column = DocumentNode.PropertyNames.CreatePropertyName("Column");
        }
        #endregion

        #region Fields...

        private readonly UndoableList<string> tagValues;
        private readonly UndoableDictionary<string, IndexSet> tags;

        [NonSerialized]
        private readonly RuntimeProperty<ProducerResult> column;

        #endregion

        #region Constructors...

        /// <summary>
        /// Constructs a TagsColumnImpl.
        /// </summary>
        public TagsColumnImpl(IList<string> tagValues, int rowCount)
        {
            // Parameters
            Robustness.ValidateArgumentNotNull("tagValues", tagValues);

            CreateProperty(PropertyNames.TagValues, out this.tagValues);
            this.tagValues.AddRange(CloneAndValidate(tagValues));

            CreateProperty(PropertyNames.Tags, out tags);
            // With zero rows, no set is created, because an empty set is never stored as a tag.
            // With rows, every row starts untagged.
            if (rowCount != 0)
            {
                // The empty string is the untagged tag, and all rows start in it.
                tags.Add(string.Empty, new IndexSet(rowCount, true));
            }

            // This ought to be a virtual method, but cannot be because that messes up the constructor excecution order.
            InitRuntimeProperties(out this.column);
        }

        #endregion

        #region Serialization...

        private TagsColumnImpl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Fields are restored in the same order GetObjectData writes them, before the runtime
            // column property is created.
            DeserializeProperty(info, context, PropertyNames.TagValues, out tagValues);
            DeserializeProperty(info, context, PropertyNames.Tags, out tags);

            // This ought to be a virtual method, but cannot be because that messes up the constructor excecution order.
            InitRuntimeProperties(out this.column);
        }

        #endregion

        #region Visitors...

        /// <summary>
        /// Accepts a visitor.
        /// </summary>
        /// <typeparam name="TOutput">The output type of the visitor.</typeparam>
        /// <param name="visitor">The visitor to accept.</param>
        /// <returns>The result of invoking the visitor on this object.</returns>
        public override TOutput Accept<TOutput>(Columns.IDataColumnImplVisitor<TOutput> visitor)
        {
            return visitor.Visit(this);
        }

        #endregion

        #region Public methods...

        #region Tagging

        /// <summary>
        /// Gets and sets the values of the tags memberships.
        /// </summary>
        public IList<string> TagValues
        {
            get
            {
                return tagValues.AsReadOnly();
            }

            set
            {
                Robustness.ValidateArgumentNotNull("value", value);

                InternalTransaction(new Executor(() =>
                    {
                        // CloneAndValidate always appends the empty "untagged" value when it is
                        // missing, so the list can never lose it.
                        List<string> list = CloneAndValidate(value);

                        var hashSet = new HashSet<string>();
                        foreach (var item in list)
                        {
                            hashSet.Add(item);
                        }

                        // Tags whose value is no longer in the new list lose their row sets. Those
                        // rows then belong to no tag, and the derived column shows them as the
                        // empty string.
                        foreach (string oldValue in tagValues)
                        {
                            if (!hashSet.Contains(oldValue) && tags.ContainsKey(oldValue))
                            {
                                tags.Remove(oldValue);
                            }
                        }

                        tagValues.Clear();
                        tagValues.AddRange(list);

                        return;
                    }));
            }
        }

        /// <summary>
        /// Gets the column name of the column producer.
        /// </summary>
        internal override string ColumnProducerColumnName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataColumnProducer"/> of this derived columns
        /// </summary>
        internal override DataColumnProducer Producer
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating if this column is a derived column.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool IsDerivedColumn
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The data type trigger.
        /// </summary>
        internal override Trigger DataTypeTrigger
        {
            get
            {
                return Trigger.NeverTrigger;
            }
        }

        /// <summary>
        /// Returns the associated CxxDataColumn.
        /// </summary>
        private CxxDataColumn Column
        {
            // The computed result holds one column, the text column built in ColumnCompute_, which
            // is why index 0 is used.
            get { return column.Value.Columns[0]; }
        }

        /// <summary>
        /// Get the rowcount as defined by the surrounding table.
        /// </summary>
        private int RowCount
        {
            get
            {
                return Context.GetAncestor<DataTable>().RowCount;
            }
        }

        /// <summary>
        /// Get a copy of tags.
        /// </summary>
        internal Dictionary<string, IndexSet> TagsShallowCopy
        {
            get
            {
                return new Dictionary<string, IndexSet>(tags);
            }
        }

        #endregion

        #region DataHistory

        /// <summary>
        /// Generates a menu path that can be followed to generate this object.
        /// </summary>
        /// <param name="includeChildProducers">True to include child producers, otherwise false.</param>
        /// <returns>The data history builder.</returns>
        public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            // We chose the path for generating an empty Tags or Mask column since the TagsColumn may not have anything tagged with
            // a tag at the time of this being a project and creating a recreation script.
            var result = DataHistoryBuilder.CreateMenuPath((this.Properties.ColumnType == DataColumnType.Tags) ? (UIPath.Entry)UIPath.View.Tags : UIPath.PlotContextMenu.MarkedRows.FilterOut);

            // Store detailed properties for the tags
            result.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_Name, Name);
            result.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_Type, this.Properties.ColumnType == DataColumnType.Tags ? Elteno.Dxp.Data.Properties.Resources.DataTableHistory_Tags : Elteno.Dxp.Data.Properties.Resources.DataTableHistory_Mask);
            result.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_Values, new ImmutableList<string>(TagValues));

            return result;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Renames a tag value.
        /// </summary>
        /// <param name="oldValue">the old tag value, required.</param>
        /// <param name="newValue">the new tag value, required.</param>
        public void RenameTagValue(string oldValue, string newValue)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("oldValue", oldValue);
            Robustness.ValidateArgumentNotNullOrEmptyString("newValue", newValue);
            
            InternalTransaction(new Executor(() =>
                {
                    // if they are the same we ignore
                    if (oldValue.EqualsOrdinal(newValue))
                    {
                        return;
                    }
                    
                    // if the new value already exists that is an error
                    if (tagValues.Contains(newValue))
                    {
                        throw new ArgumentException("All the values in the tag values collection have to be unique.", nameof(newValue));
                    }

                    // The same 150-character limit as CloneAndValidate. This check runs only after
                    // the uniqueness check.
                    if (newValue.Length > 150)
                    {
                        throw new ArgumentException(Localization.FormatInvariant("The length of tag value '{0}' is greater than 150 characters", newValue));
                    }

                    // find the value
                    var index = tagValues.IndexOf(oldValue);
                    // set it.
                    tagValues[index] = newValue;

                    // update the tags as well
                    if (tags.ContainsKey(oldValue))
                    {
                        // The row set moves to the new key unchanged, so the rows stay tagged
                        // under the renamed value.
                        var markeding = tags[oldValue];
                        tags.Remove(oldValue);
                        tags.Add(newValue, markeding);
                    }
                }));
        }

        /// <summary>
        /// Marks rows as being part of the tag value.
        /// </summary>
        /// <param name="value">Tag value, required.</param>
        /// <param name="rowMask">Set of rows in question, required. The number of elements must equal the underlying DataTable RowCount.</param>
        public void Tag(string value, RowSelection rowMask)
        {
            Robustness.ValidateArgumentNotNull("value", value);
            Robustness.ValidateArgumentNotNull("rowMask", rowMask);
            
            InternalTransaction(new Executor(() =>
                {
                    var indexset = new IndexSet(rowMask.AsIndexSet());

                    // The mask must cover exactly the table's rows. Otherwise the Or and Subtract
                    // calls would combine sets of different capacity.
                    if (indexset.Capacity != RowCount)
                    {
                        throw new ArgumentException("The row mask capacity does not match the number of rows in this table.");
                    }

                    // An empty mask changes nothing. It returns before the value check, so an
                    // unknown value with an empty mask does not throw.
                    if (indexset.IsEmpty)
                    {
                        return;
                    }

                    if (!tagValues.Contains(value))
                    {
                        throw new ArgumentException("The value must be part of the TagValues.", nameof(value));
                    }

                    // get the indexset for this value
                    if (tags.ContainsKey(value))
                    {
                        // Just modify the existing one.
                        tags[value] = new IndexSet(indexset).Or(tags[value]);
                    }
                    else
                    {
                        tags.Add(value, indexset);
                    }

                    // remove the ones from any other column, need to copy the tags dictionary because it may be modified in the loop.
                    foreach (var pairs in new Dictionary<string, IndexSet>(tags))
                    {
                        if (pairs.Key != value)
                        {
                            // A row belongs to only one tag. The newly tagged rows are taken out
                            // of every other tag, and a tag left with no rows is dropped from the
                            // dictionary.
                            IndexSet otherIndexSet = new IndexSet(tags[pairs.Key]).Subtract(indexset);
                            if (otherIndexSet.IsEmpty)
                            {
                                tags.Remove(pairs.Key);
                            }
                            else
                            {
                                tags[pairs.Key] = otherIndexSet;
                            }
                        }
                    }

                    return;
                }));
        }

        /// <summary>
        /// Marks rows as being part of the tag value.
        /// </summary>
        /// <param name="value">Tag value, required.</param>
        /// <param name="rowMask">Set of rows in question, required.</param>
        public void Tag(string value, Selections.Selection rowMask)
        {
            Robustness.ValidateArgumentNotNull("value", value);
            Robustness.ValidateArgumentNotNull("rowMask", rowMask);

            // Unlike the RowSelection overload, the checks and the index set resolution run
            // outside the transaction. The set's capacity is not compared with RowCount here.
            if (rowMask.IsEmpty())
            {
                return;
            }

            if (!tagValues.Contains(value))
            {
                throw new ArgumentException("The value must be part of the TagValues.", nameof(value));
            }

            var table = Context.GetAncestor<DataTable>();
            var indexset = rowMask.GetIndexSet(table);

            InternalTransaction(new Executor(() =>
                {
                    // get the indexset for this value
                    if (tags.ContainsKey(value))
                    {
                        // Just modify the existing one.
                        tags[value] = new IndexSet(indexset).Or(tags[value]);
                    }
                    else
                    {
                        tags.Add(value, indexset);
                    }

                    // remove the ones from any other column, need to copy the tags dictionary because it may be modified in the loop.
                    foreach (var pairs in new Dictionary<string, IndexSet>(tags))
                    {
                        if (pairs.Key != value)
                        {
                            IndexSet otherIndexSet = new IndexSet(tags[pairs.Key]).Subtract(indexset);
                            if (otherIndexSet.IsEmpty)
                            {
                                tags.Remove(pairs.Key);
                            }
                            else
                            {
                                tags[pairs.Key] = otherIndexSet;
                            }
                        }
                    }

                    return;
                }));
        }

        #endregion

        #region Protected methods...

        /// <summary>
        /// Validate the ability to compute
        /// </summary>
        /// <returns>returns valid.</returns>
        internal override ValidationResult IsValidCompute()
        {
            return ValidationResult.Valid;
        }

        /// <summary>
        /// Gets the trigger for recomputing the validity.
        /// </summary>
        /// <returns>the validity recompute trigger.</returns>
        internal override Trigger IsValidTrigger()
        {
            return Trigger.NeverTrigger;
        }

        #endregion

        #region Canonical members

        /// <summary>
        /// Computes the CoreHierarchy.
        /// </summary>
        /// <returns>The hierarchy of the core column.</returns>
        internal override DataHierarchy HierarchyCompute()
        {
            return new CachedDataColumn(Column).Hierarchy;
        }

        /// <summary>
        /// Handle updates when rows are removed.
        /// </summary>
        /// <param name="removedRows">rows removed.</param>
        [DoNotUseOutsideAssembly]
        internal void HandleRowsRemoved(IndexSet removedRows)
        {
            //// Generate a map that can remap from the row index to the row index after the removal.
            var notRemovedRows = new IndexSet(removedRows).Not();

            // This dataproperty builder will have a value at each of the old indices.
            // It will either map the old rowindex to the new rowindex after the removal or -1 if it was removed.
            var mappingBuilder = Collections.DataBufferBuilder<int>.CreateCompactIntBuilder(-1, notRemovedRows.Capacity, false);

            // Builds the old-to-new index map. For example, removing row 1 of 4 rows gives the map
            // [0, -1, 1, 2].
            using (var enumerator = notRemovedRows.GetBooleanEnumerator())
            {
                int newIndex = 0;
                //// we are going to enumerate all items we find ones that should be kept we assign the range otherwise -1.
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current)
                    {
                        mappingBuilder.Add(newIndex);
                        newIndex++;
                    }
                    else
                    {
                        mappingBuilder.Add(-1);
                    }
                }
            }

            var mapping = mappingBuilder.Build();

            //// Now use the map to take every row index is map it into a new row space.
            using (var enumerator = new Dictionary<string, IndexSet>(tags).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var key = enumerator.Current.Key;
                    var newIndexSet = new IndexSet(notRemovedRows.Count, false);
                    var oldRows = enumerator.Current.Value;
                    //// There is no point in trying this if the indexset has a different size since that is an error situation,
                    //// we can assume only inconsistently sized indexsets (compared to the rowcount because that it what this method does).

                    if (oldRows.Capacity != notRemovedRows.Capacity)
                    {
                        tags.Remove(key);
                        continue;
                    }

                    // Each kept old row is translated to its new index. Rows mapped to -1 were
                    // removed and are skipped.
                    foreach (var oldRowIndex in mapping.EnumerateForwards(oldRows))
                    {
                        if (oldRowIndex >= 0)
                        {
                            newIndexSet.AddIndex(oldRowIndex);
                        }
                    }

                    if (newIndexSet.IsEmpty)
                    {
                        tags.Remove(key);
                        continue;
                    }

                    tags[key] = newIndexSet;
                }
            }
        }

        /// <summary>
        /// Handle updates when rows are added.
        /// </summary>
        /// <param name="rowCount">the rowcount of the table. It is the rowcount after add.</param>
        [DoNotUseOutsideAssembly]
        internal void HandleRowsAdded(int rowCount)
        {
            // we are going to make a new indexset for all the columns,
            // and any rows after they maxindex will be set to none of the tags

            int previousRowCount = 0;
            using (var enumerator = new Dictionary<string, IndexSet>(tags).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var key = enumerator.Current.Key;
                    var oldValue = enumerator.Current.Value;
                    // previousRowCount ends up as the capacity of the last set enumerated. This
                    // relies on all sets sharing the old row count.
                    previousRowCount = oldValue.Capacity;

                    var indexSet = new IndexSet(rowCount, false);
                    // A set larger than the new row count cannot be widened, so the tag is
                    // dropped. previousRowCount is then reset, which makes every row a candidate
                    // for untagging.
                    if (previousRowCount > rowCount)
                    {
                        // this should not happen, but as a fallback onto something meaningful remove the tag
                        tags.Remove(key);
                        previousRowCount = 0;
                    }
                    else
                    {
                        // keep all the old ones, that still exists.
                        foreach (var index in oldValue)
                        {
                            indexSet.AddIndex(index);
                        }

                        tags[key] = indexSet;
                    }
                }
            }

            var markedRows = new IndexSet(rowCount, false);
            // The appended rows are the indices from previousRowCount to rowCount-1. For example,
            // going from 5 to 8 rows marks rows 5, 6 and 7.
            if (previousRowCount < rowCount)
            {
                markedRows.AddIndexes(previousRowCount, rowCount - previousRowCount);
            }

            if (!markedRows.IsEmpty)
            {
                // tag these rows with untagged.
                Tag(string.Empty, new RowSelection(markedRows));
            }
        }

        /// <summary>
        /// Handle updates when the table is the result of a join.
        /// </summary>
        /// <param name="joinRowIndex">The join row index.</param>
        [DoNotUseOutsideAssembly]
        internal void HandleJoinResult(CxxDataColumn<int> joinRowIndex)
        {
            int newRowCount = joinRowIndex.RowCount;

            var dataPropertyRegistry = Context.GetService<DataProperties.IDataPropertyRegistry>();
            var globalMethodRegistry = Context.GetService<Computations.GlobalMethodRegistry>();
            // Iterate over the old row values and set the value in the new table in the tags indexset
            var builder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(dataPropertyRegistry, globalMethodRegistry, joinRowIndex));

            ExpressionCursor<int> rowIndexCursor = builder.Create<int>(joinRowIndex);

            using (var cursor = builder.Build())
            {
                foreach (var item in new Dictionary<string, IndexSet>(tags))
                {
                    var oldIndexset = item.Value;
                    var newIndexSet = new IndexSet(newRowCount, false);

                    int newindex = 0;
                    // Each cursor row is one row of the joined table. newindex counts those rows
                    // whether or not the left index is valid, so positions stay aligned.
                    while (cursor.MoveNext())
                    {
                        // We might not have a valid left rowindex for this row since it could have been
                        // removed by a filter, that join row index is invalid and we just ignore it.
                        if (rowIndexCursor.IsCurrentValueValid)
                        {
                            int oldIndex = rowIndexCursor.CurrentValue;
                            // The join outer row index can point outside the table of newer information.
                            // This can happen if for instance that table with new information has been built to small.
                            if (oldIndex >= 0 && oldIndex < oldIndexset.Capacity && oldIndexset.HasIndex(oldIndex))
                            {
                                newIndexSet.AddIndex(newindex);
                            }
                        }

                        newindex++;
                    }

                    if (newIndexSet.IsEmpty)
                    {
                        tags.Remove(item.Key);
                    }
                    else
                    {
                        tags[item.Key] = newIndexSet;
                    }

                    // The cursor is reset after each tag so that the next tag scans the join from
                    // its first row.
                    cursor.Reset();
                }
            }

            // If every tag ends up empty, all joined rows are put in the untagged tag so the
            // column still has a valid set.
            if (tags.Count == 0)
            {
                // Fallback to having all rows untagged in the case everything was removed.
                tags.Add(string.Empty, new IndexSet(newRowCount, true));
            }
        }

        /// <summary>
        /// Handle updates when rows are added with data maps.
        /// </summary>
        /// <param name="primaryKeyMapping">Column mapping providing the primary key mapping.</param>
        /// <param name="resultRowCount">The number of rows in the resulting table.</param>
        internal void HandleReplaceData(PrimaryKeyColumnsMapping primaryKeyMapping, int resultRowCount)
        {
            // The mapping works on a copy, and the result is applied in one ReplaceAll.
            var newTags = new Dictionary<string, IndexSet>(tags);
            HandleReplaceData(primaryKeyMapping, resultRowCount, newTags);
            ReplaceTags(newTags);
        }

        /// <summary>
        /// Forceably sets the tags. This is dangerous, may result in undefined behavior.
        /// </summary>
        /// <param name="newTags">the data map.</param>
        [DoNotUseOutsideAssembly]
        internal void ReplaceTags(Dictionary<string, IndexSet> newTags)
        {
            // This overwrites the whole dictionary with no capacity or disjointness checks.
            // Callers must pass sets sized to the current row count.
            tags.ReplaceAll(newTags);
        }

        [DoNotUseOutsideAssembly]
        internal static void HandleReplaceData(PrimaryKeyColumnsMapping primaryKeyMapping, int resultRowCount, Dictionary<string, IndexSet> tags)
        {
            if (primaryKeyMapping != null)
            {
                foreach (var item in new Dictionary<string, IndexSet>(tags))
                {
                    var oldIndexset = item.Value;

                    // There is no point in trying this if the indexset has a different size
                    // since that is an error situation
                    if (primaryKeyMapping.OldRowCount != oldIndexset.Capacity)
                    {
                        tags.Remove(item.Key);
                        continue;
                    }

                    var newIndexSet = primaryKeyMapping.GetNewRowIndexes(oldIndexset);

                    if (newIndexSet.IsEmpty)
                    {
                        tags.Remove(item.Key);
                        continue;
                    }

                    tags[item.Key] = newIndexSet;
                }
            }
            else
            {
                // Without a key mapping, no old row can be matched to a new one, so all tags are
                // discarded.
                tags.Clear();
            }

            // the base tagvalue is always around to support tagging in case everything gets merged away.
            if (tags.Count == 0 && resultRowCount != 0)
            {
                // Fallback to having all rows untagged in the case everything was removed.
                tags.Add(string.Empty, new IndexSet(resultRowCount, true));
            }
        }

        /// <summary>
        /// Given a list of values we create an indexset that represents it.
        /// </summary>
        /// <param name="values">values to tag.</param>
        /// <returns>the aggregate index set of tags.</returns>
        internal IndexSet GetIndexSet(List<string> values)
        {
            IndexSet result = new IndexSet(RowCount, false);

            foreach (string v in values)
            {
                IndexSet tag;
                // Sets of the wrong size are ignored rather than combined, because Or requires
                // matching capacity. Unknown values add nothing.
                if (tags.TryGetValue(v, out tag) && tag.Capacity == result.Capacity)
                {
                    result.Or(tag);
                }
            }

            return result;
        }

        /// <summary>
        /// There are bugs that makes invalid tag columns.
        /// This asserts the column is correctly set up.
        /// </summary>
        internal void EnsureConsistency()
        {
            int rowCount = this.RowCount;
            foreach (var item in new Dictionary<string, IndexSet>(tags))
            {
                // Sets that do not match the current row count are removed before the untagged set
                // is rebuilt.
                if (item.Value.Capacity != rowCount)
                {
                    if (Log.IsWarnEnabled)
                    {
                        Log.WarnFormat("Inconsistent tags the rowcount {0} does not match the tags rowcount {1}.", rowCount, item.Value.Capacity);
                    }

                    tags.Remove(item.Key);
                }
            }

            // When the untagged tag is absent, it is recreated as the complement of all remaining
            // tags. It is added only if some row is left uncovered.
            if (!tags.ContainsKey(string.Empty))
            {
                IndexSet untaggedIndexSet = new IndexSet(rowCount, false);
                foreach (var tag in tags)
                {
                    untaggedIndexSet.Or(tag.Value);
                }
                untaggedIndexSet.Not();

                if (!untaggedIndexSet.IsEmpty)
                {
                    tags.Add(string.Empty, untaggedIndexSet);
                }
            }
        }

        /// <summary>
        /// Clone and update the properties of an underlying CachedHierarchyColumn.
        /// </summary>
        /// <param name="coreColumn">Core DataColumn</param>
        /// <returns>Updated CachedHierarchyColumn</returns>
        protected override CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn)
        {
            throw ExceptionHelper.InvalidOperation("Tags is not a hierarchy");
        }

        /// <summary>
        /// Gets the core column based on the current contained tag values.
        /// </summary>
        /// <returns>The objects core DataColumn.</returns>
        protected override IDataColumn GetCoreColumn()
        {
            return new CachedDataColumn(Column);
        }

        /// <summary>
        /// Gets the DataColumnType for this column.
        /// </summary>
        /// <returns>DataColumnType of this column.</returns>
        protected override DataColumnType? GetColumnType()
        {
            return (DataColumnType?)DataPropertyContainer.GetProperty("ColumnType");
        }

        /// <summary>
        /// Gets the trigger for recompute of the core column.
        /// </summary>
        /// <returns>A trigger signalling when CoreColumn needs recompute.</returns>
        protected override Trigger GetCoreColumnTrigger()
        {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.Column);
        }

        /// <inheritdoc />
        protected override DataPropertyContainerOverrides GetOverrides()
        {
            return PropertyOverrides;
        }

        /// <summary>
        /// Populates the given <see cref="SerializationInfo"/> with the data
        /// needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, tagValues);
            SerializeProperty(info, context, tags);
        }

        #endregion

        /// <summary>
        /// Column trigger.
        /// </summary>
        /// <param name="node">this</param>
        /// <returns>the trigger.</returns>
        private static Trigger ColumnTrigger_(DocumentNode node)
        {
            // The derived column is recomputed when the tag sets or the tag value list change, and
            // also when the table's row count changes, because the column length follows RowCount.
            var tagsTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Tags, PropertyNames.TagValues);
            var rowCountTrigger = Trigger.CreatePropertyTrigger(node.Context.GetAncestor<DataTable>(), DataTable.PropertyNames.RowCount);
            return Trigger.CreateCompositeTrigger(tagsTrigger, rowCountTrigger);
        }

        /// <summary>
        /// Create the overrides.
        /// </summary>
        /// <returns>the object.</returns>
        private static DataPropertyContainerOverrides CreateOverridesStatic()
        {
            var windowsProperties = DataColumnImpl.GetDefaultPropertyOverridesStatic();

            // Override the ColumnType property of the base class to be a runtime property
            windowsProperties["ColumnType"] = new DataPropertyOverride<DataColumnType>(DataColumnType_, Trigger.StatelessNeverTrigger);

            return new DataPropertyContainerOverrides(DataColumnImpl.GetValuePropertyOverridesStatic(), windowsProperties, DataColumnImpl.containerOverrides);
        }

        #region ColumnCompute
        private static ProducerResult ColumnCompute_(DocumentNode node)
        {
            CorePerformanceCounters.Data.IncrementTagsExecutionCount();
            var tags = (TagsColumnImpl)node;
            var session = node.Context.GetService<CxxSession>();
            var methodRegistry = node.Context.GetService<Computations.GlobalMethodRegistry>();
            var rowCount = tags.RowCount;

            CxxTableId cxxTable;
            using (var builder = new CxxTableBuilder(session))
            {
                // Make a string out the string of tags.
                var writer = builder.GetRowValuesWriter(CxxDataType.String);
                //get the rowinfo for each of the valid tags.
                List<string> foundTags = new List<string>(tags.tags.Count);
                List<IndexSet> indexSets = new List<IndexSet>(tags.tags.Count);

                foreach (var item in tags.tags)
                {
                    // Sets whose capacity differs from the table's row count are skipped, so
                    // indexing them with row numbers up to rowCount cannot go out of range. Empty
                    // sets are skipped because they contribute no rows.
                    if (item.Value.Capacity == rowCount && !item.Value.IsEmpty)
                    {
                        foundTags.Add(item.Key);
                        indexSets.Add(item.Value);
                    }
                }

                var offsetForFoundTag = new ulong[foundTags.Count];
                writer.GetStringOffsets(0, foundTags, offsetForFoundTag, (ulong)foundTags.Count);

                // The offset of the empty string is looked up only when some row matched no tag.
                // It is computed at most once.
                var untaggedOffset = new Lazy<ulong>(() =>
                {
                    string[] templateUntagged = new string[1] { string.Empty };
                    ulong[] setOffset = new ulong[1];
                    writer.GetStringOffsets(0, templateUntagged, setOffset, 1);
                    return setOffset[0];
                });

                // Write each of the tags directly into the buffer
                ulong[] offsets = new ulong[writer.Available];

                // Rows are written in chunks no larger than the writer's free space; each pass
                // fills offsets[0..count) and then advances the writer. For example, with 10 000
                // rows and room for 4 096, the passes write 4 096, 4 096 and 1 808 rows.
                for (int offset = 0; offset < rowCount;)
                {
                    int count = Math.Min(rowCount - offset, (int)writer.Available);

                    for (int i = 0; i < count; i++)
                    {
                        offsets[i] = ulong.MaxValue;

                        // The first tag in dictionary enumeration order that contains the row
                        // wins. Tag keeps the sets disjoint, so normally at most one tag matches.
                        for (int ix = 0; ix < indexSets.Count; ix++)
                        {
                            if (indexSets[ix][offset + i])
                            {
                                // found matching tag.
                                offsets[i] = offsetForFoundTag[ix];
                                break;
                            }
                        }

                        // ulong.MaxValue marks "no tag matched". A row covered by no valid set is
                        // written as the empty string, the same text as the untagged tag.
                        if (offsets[i] == ulong.MaxValue)
                        {
                            // Failed to find a match, use the empty string instead
                            offsets[i] = untaggedOffset.Value;
                        }
                    }

                    writer.WriteStringOffsets(0, offsets, (ulong)count);
                    writer.Advance((ulong)count);

                    offset += count;
                }

                cxxTable = builder.BuildTable();
            }

            // Create the DataColumnProperties cache so it can be passed directly to create view
            var dataColumnProperties = new DataColumnProperties(tags.Context.GetService<DataManager>().Properties.GetStandardProperties());

            dataColumnProperties.Name = tags.Name;
            dataColumnProperties.DataType = DataType.String;
            dataColumnProperties.Formatter = StdfFormatterFactory.CreateAnnotationFormatter();

            // Prepare the tag comparer so that the column will sort according to the tag value order
            List<string> orderedTagValues = new List<string>();
            ImmutableListBuilder<ColumnOrigin> orderedTagValueOrigins = new ImmutableListBuilder<ColumnOrigin>();
            // The comparer lists tag values in TagValues order and only for values that currently
            // have rows. This makes the text column sort in the user's tag order instead of
            // alphabetically.
            foreach (var value in tags.tagValues)
            {
                if (tags.tags.ContainsKey(value))
                {
                    orderedTagValues.Add(value);
                    orderedTagValueOrigins.Add(ColumnOrigin.ValidConstant<string>(DataType.String, value));
                }
            }
            dataColumnProperties.Comparer = new Collections.ListComparer<string>(orderedTagValues, DataType.String);

            dataColumnProperties.ColumnType = DataColumnType.Tags;

            CxxCreateViewResult addedColumn = new CxxCreateViewResult(
                cxxTable,
                tags.Name,
                session.ColumnManager.Tables.GetFirstColumnId(cxxTable),
                dataColumnProperties,
                ColumnOrigin.Combine(orderedTagValueOrigins.Build()));

            return CxxAddedColumnsResult.CreateAndRemoveView(
                tags.Context.GetAncestor<DataTable>(),
                addedColumn,
                new ResultProperties(),
                session,
                methodRegistry);
        }
        #endregion

        /// <summary>
        /// Clone and validate the incoming values.
        /// </summary>
        /// <param name="tagValues">the incoming tag values.</param>
        /// <returns>the shallow copy of those values.</returns>
        private static List<string> CloneAndValidate(IList<string> tagValues)
        {
            // A copy is validated and returned, so later changes to the caller's list do not
            // affect the column.
            var result = new List<string>(tagValues);

            var hashSet = new HashSet<string>();
            bool foundEmptyString = false;

            foreach (var value in result)
            {
                if (value == null)
                {
                    throw new ArgumentException("The tag values collection contains null values.", nameof(tagValues));
                }

                if (value.Length == 0)
                {
                    foundEmptyString = true;
                }

                // Values are compared ordinally by the default string comparer, so strings that
                // differ only in case count as different values.
                if (hashSet.Contains(value))
                {
                    throw new ArgumentException("All the values in the tag values collection have to be unique.", nameof(tagValues));
                }

                hashSet.Add(value);

                if (value.Length > 150)
                {
                    throw new ArgumentException(Localization.FormatInvariant("The length of tag value '{0}' is greater than 150 characters", value));
                }
            }

            // force the presence of the untagged string since tag/colorbytag needs it.
            if (!foundEmptyString)
            {
                result.Add(string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Returns the ColumnType.
        /// </summary>
        /// <param name="node">This.</param>
        /// <returns>Returns the ColumnType</returns>
        private static DataColumnType DataColumnType_(DocumentNode node)
        {
            return DataColumnType.Tags;
        }

        // This ought to be a virtual method, but cannot be because that messes up the constructor excecution order.
        private void InitRuntimeProperties(out RuntimeProperty<ProducerResult> column)
        {
            CreateRuntimeProperty(PropertyNames.Column, out column, ColumnTrigger, ColumnCompute);
        }
    }
}
