using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a collection of <see cref="TablePlotColumn"/> instances that are used in a <see cref="Table"/> or a <see cref="RadarPlot"/>.
    /// It allows you to add and remove columns and modify sorting information.
    /// </summary>
    [Serializable]
    [ApiVersion(ApiVersions.V2_0)]
    [PersistenceVersion(4, 0)]
    [Obsolete("Use TableColumnCollection or TableSortInfoCollection instead depending on which concrete implementation class this matches.")]
    public abstract class TablePlotColumnCollection<T> : DocumentNode, IEnumerable<T> where T: TablePlotColumn
    {
        private readonly UndoableKeyedCollection<string, T> columns;

        #region Public API

        /// <summary>
        /// Gets the number of <see cref="TablePlotColumn"/>s that are contained in this collection.
        /// </summary>
        public int Count { [ApiVersion(ApiVersions.V2_0)] get { return this.GetCount(); } }

        /// <summary>
        /// Adds a new column to the end of the <see cref="TablePlotColumn"/> collection.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public T Add(string columnName)
        {
            DataColumn column = ValidateColumnName(columnName);
            Add(column);
            return CreateTablePlotColumn(columnName, null);
        }

        /// <summary>
        /// Adds new columns to the end of the <see cref="TablePlotColumn"/> collection.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public void AddRange(IEnumerable<string> columnNames)
        {
            Robustness.ValidateArgumentNotNull("columnNames", columnNames);

            Transactions.ExecuteTransaction(
                () =>
                    {
                        Set<DataColumn> columnList = new Set<DataColumn>();
                        foreach (string columnName in columnNames)
                        {
                            DataColumn column = ValidateColumnName(columnName);
                            if (columnList.Contains(column))
                                throw ExceptionHelper.Argument("{0} cannot be added twice to the tableplotcolumncollection", columnName);
                            columnList.Add(column);
                        }
                        AddRangeInternal(columnList);
                    });
        }

        /// <summary>
        /// Removes all <see cref="TablePlotColumn"/> objects from this collection.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public void Clear()
        {
            ClearCore();
        }

        /// <summary>
        /// Determines whether the specified column name is present in the list.
        /// </summary>
        /// <param name="columnName">The column name to look for in the list.</param>
        /// <returns><c>true</c> if the specified column name is present in the list, otherwise 
        ///          <c>false</c></returns>
        [ApiVersion(ApiVersions.V2_0)]
        public bool Contains(string columnName)
        {
            if (columnName == null)
                return false;

            return ContainsCore(columnName);
        }

        /// <summary>
        /// Gets the index of the specified column name.
        /// </summary>
        /// <param name="columnName">The column name to look for.</param>
        /// <returns>The index of the specified column name if found, otherwise -1</returns>
        [ApiVersion(ApiVersions.V2_0)]
        public int IndexOf(string columnName)
        {
            Robustness.ValidateArgumentNotNull("columnName", columnName);
            return IndexOfCore(columnName);
        }

        /// <summary>
        /// Inserts a <see cref="TablePlotColumn"/> at the specified index in the collection.
        /// </summary>
        /// <param name="index">The index to put the <see cref="TablePlotColumn"/>.</param>
        /// <param name="columnName">Name of the column to insert</param>
        /// <exception cref="ArgumentException">If the column name already exists.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If index is less than 0 or index is greater than
        /// <see cref="Count"/></exception>
        [ApiVersion(ApiVersions.V2_0)]
        public T Insert(int index, string columnName)
        {
            ValidateIndexForInsert(index);
            DataColumn column = ValidateColumnName(columnName);
            InsertCore(index, column);
            return CreateTablePlotColumn(columnName, null);
        }

        /// <summary>
        /// Moves a <see cref="TablePlotColumn"/> from one index to another.
        /// </summary>
        /// <param name="fromIndex">From where to move the <see cref="TablePlotColumn"/>.</param>
        /// <param name="toIndex">To where to move the <see cref="TablePlotColumn"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">If fromIndex or toIndex is less than 
        /// 0 or greater or equal to <see cref="Count"/></exception>
        [ApiVersion(ApiVersions.V2_0)]
        public void Move(int fromIndex, int toIndex)
        {
            MoveCore(fromIndex, toIndex);
        }

        /// <summary>
        /// Removes the first occurrence of the specified column name, if existing.
        /// </summary>
        /// <param name="columnName">The column name to remove.</param>
        /// <returns><c>true</c> if the specified dataColumn was successfully removed from the list, otherwise
        ///          <c>false</c>.</returns>
        [ApiVersion(ApiVersions.V2_0)]
        public bool Remove(string columnName)
        {
            DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;
            DataColumn dataColumn;
            return
                columnName != null &&
                dataTable != null &&
                dataTable.Columns.TryGetValue(columnName, out dataColumn) &&
                RemoveCore(dataColumn);
        }

        /// <summary>
        /// Removes the <see cref="TablePlotColumn"/> present at the specified index.
        /// </summary>
        /// <param name="index">The index of the item to be removed.</param>
        [ApiVersion(ApiVersions.V2_0)]
        public void RemoveAt(int index)
        {
            RemoveAtCore(index);
        }

        /// <summary>
        /// Gets a <see cref="TablePlotColumn"/> with for a specified column.
        /// </summary>
        public T this[string columnName]
        {
            [ApiVersion(ApiVersions.V2_0)]
            get
            {
                Robustness.ValidateArgumentNotNull("columnName", columnName);
                DataTable dataTable = this.Context.GetService<VisualizationData>().DataTableReference;
                if (dataTable != null)
                {
                    DataColumn dc = null;
                    if (dataTable.Columns.TryGetValue(columnName, out dc))
                    {
                        return CreateTablePlotColumn(columnName, dc);
                    }
                }

                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Returns a collection enumerator.
        /// </summary>
        /// <returns>A collection enumerator.</returns>
        [ApiVersion(ApiVersions.V2_0)]
        public IEnumerator<T> GetEnumerator()
        {
            return GetEnumeratorCore();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The property names.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
#if !DOT_NET_FRAMEWORK
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The Items property.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
#if !DOT_NET_FRAMEWORK
            [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        #endregion

        #region Must be implemented by clients

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <returns> The collection count.</returns>
        [Protected]
        internal abstract int GetCount();

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="dc">Column to add.</param>
        [Protected]
        internal abstract void Add(DataColumn dc);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="cols">Columns to add.</param>
        [Protected]
        internal abstract void AddRangeInternal(IEnumerable<DataColumn> cols);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        [Protected]
        internal abstract void ClearCore();

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="columnName">Name of column.</param>
        /// <returns><c>true</c> if the TablePlot contains this column, otherwise <c>false</c></returns>
        [Protected]
        internal abstract bool ContainsCore(string columnName);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="columnName">Name of column.</param>
        /// <returns><c>-1</c> if the TablePlot doesn't contains this column.</returns>
        [Protected]
        internal abstract int IndexOfCore(string columnName);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="index">Index where the column should be inserted.</param>
        /// <param name="dc">the column.</param>
        [Protected]
        internal abstract void InsertCore(int index, DataColumn dc);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="fromIndex">From where to move the item.</param>
        /// <param name="toIndex">to where to move the item.</param>
        [Protected]
        internal abstract void MoveCore(int fromIndex, int toIndex);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="dataColumn">Column to remove.</param>
        /// <returns><c>true</c> if the removal succeeded.</returns>
        [Protected]
        internal abstract bool RemoveCore(DataColumn dataColumn);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <param name="index">Index to remove at.</param>
        [Protected]
        internal abstract void RemoveAtCore(int index);

        /// <summary>
        /// Implementation hook.
        /// </summary>
        /// <returns>An enumerator.</returns>
        [Protected]
        internal abstract IEnumerator<T> GetEnumeratorCore();

        #endregion

        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal TablePlotColumnCollection()
        {
            this.InitRuntimeProperties();
        }

        private void InitRuntimeProperties()
        {
            this.CreateEventRelay(PropertyNames.Items, StaticDelegates.ItemsTrigger);
        }
        private static class StaticDelegates
        {
            internal static readonly StatelessDependencyDeclarer ItemsTrigger = ItemsTrigger_;
        }
        private static Trigger ItemsTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(
                node.Context.GetAncestor<TablePlotBase>().TableColumns, TableColumnCollection.PropertyNames.Items);
        }

        /// <summary>
        /// The property names.
        /// </summary>
#if !DOT_NET_FRAMEWORK
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The BackwardsCompabilityItems property.
            /// </summary>
#if !DOT_NET_FRAMEWORK
            [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This abstract class is a namespace and its nested type PropertyNames is meant to be accessible to clients.")]
#endif
            public static readonly PropertyName BackwardsCompabilityItems = CreatePropertyName("Items");
        }

        #region Copy/Serialization

        /// <summary>
        /// Basic serialization constructor.
        /// </summary>
        /// <param name="info">Serializtion format.</param>
        /// <param name="context">Serialization context.</param>
        [DoNotUseOutsideAssembly]
        internal TablePlotColumnCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            bool backwardsCompabilityItemsExist = false;
            if (!context.IsPersistenceSerialization())
            {
                var enumerator = info.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Name == PrivatePropertyNames.BackwardsCompabilityItems.Internals.Name)
                    {
                        backwardsCompabilityItemsExist = true;
                        break;
                    }
                }
            }

            if (backwardsCompabilityItemsExist)
            {
                this.DeserializeProperty(info, context, PrivatePropertyNames.BackwardsCompabilityItems, TablePlotColumn.PropertyNames.DataColumnName, out this.columns);
            }
            InitRuntimeProperties();
        }

        /// <summary>
        /// Basic serialization callback.
        /// </summary>
        /// <param name="info">Serialization format.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (!context.IsPersistenceSerialization() && this.columns != null)
            {
                this.SerializeProperty(info, context, this.columns);
            }
        }

        #endregion

        internal abstract T CreateTablePlotColumn(string dataColumnName, DataColumn column);
        private DataColumn ValidateColumnName(string columnName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("columnName", columnName);
            if (Contains(columnName))
                throw new ArgumentException(columnName + " already exists in the collection.");
            VisualizationData viz = Context.GetService<VisualizationData>();
            DataColumn dc = null;
            if (viz.DataTableReference == null)
                throw ExceptionHelper.Argument("There's no data table set");
            if (!viz.DataTableReference.Columns.TryGetValue(columnName, out dc))
            {
                throw new ArgumentException(columnName + " is not a column in the " + viz.DataTableReference.Name + " table.");
            }
            return dc;
        }

        private void ValidateIndexForInsert(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("Index: " + index + " has to be positive.");
            }

            if (index > Count)
            {
                throw new ArgumentOutOfRangeException("Index: " + index +
                                                      " needs to be smaller than the collection count: " + Count);
            }
        }
    }
}
