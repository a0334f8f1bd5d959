using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// An implementation of <see cref="DataColumnValues"/> that does not depend on any
    /// external data source. The data values for such a column is normally in-memory.
    /// </summary>
    [PersistenceVersion(36, 0)]
    [PersistenceCompatibilityTypeAdded(36, 0)]
    [Serializable]
    internal sealed class InMemoryDataColumnValues : DataColumnValues
    {
        /// <summary>
        /// This holds the view that joins each distinct value with its label. It is null when there
        /// is no label provider or label view.
        /// </summary>
        private readonly RuntimeProperty<ViewHandle> valuesAndLabelsView;

        #region Constructors

        /// <summary>
        /// Creates a new instance of this class. All relevant runtime properties are
        /// initialized.
        /// </summary>
        public InMemoryDataColumnValues()
        {
            // Both constructors have to register the runtime property and the event relays, since
            // deserialization does not run the default constructor.
            InitRuntimeNodes(out valuesAndLabelsView);
        }

        /// <summary>
        /// Creates a new data object from its serialized data, in a convenient manner.
        /// This constructor is needed by the serialization and copy mechanism.
        /// </summary>
        /// <param name="info">The data to create the object from.</param>
        /// <param name="context">The context in which the object is deserialized.</param>
        InMemoryDataColumnValues(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            InitRuntimeNodes(out valuesAndLabelsView);
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Gives the value corresponding to a certain key.
        /// </summary>
        /// <param name="key">The key of a value.</param>
        /// <returns>The value corresponding to the key.</returns>
        public override object GetValueForKey(object key)
        {
            // The values are in memory and the keys are the values themselves, so a key maps to
            // itself.
            return key;
        }

        /// <summary>
        /// Gives the formatted value corresponding to a certain key.
        /// </summary>
        /// <param name="key">The key of a value.</param>
        public override string GetFormattedValueForKey(object key)
        {
            return DistinctKeysSnapshot.GetFormattedValueForKey(key);
        }

        /// <summary>
        /// Gets a column which contains the keys in a form that can be used for sorting and
        /// selection.
        /// </summary>
        /// <param name="isDistinctAndSorted">A parameter that is set to <c>true</c> if the returned
        /// column has been computed to be distinct and sorted.</param>
        public override CxxDataColumn GetKeysColumn(out bool isDistinctAndSorted)
        {
            // The keys column is the data column itself, and nothing proves it distinct or sorted,
            // so the flag is always reported as false.
            isDistinctAndSorted = false;
            return DataColumn.AsCxxDataColumn();
        }

        /// <summary>
        /// Creates a range with the min and the max of the values of this
        /// data column.
        /// </summary>
        /// <returns>Returns a range or null if the data column does not contain
        /// any numeric values such as Integer, Double or Currency.</returns>
        public override Range FindNumericRange()
        {
            return DataColumn.AsCxxDataColumn().FindNumericRange(null);
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// <para>
        /// Gets the distinct keys within <see cref="DataColumnValues.DataColumn"/>. In other
        /// words, this is the list of all distinct values (or labels, in case <see cref="DataColumnValues.LabelProvider"/>
        /// is not null) in that column.
        /// </para>
        /// <para>
        /// The keys are generally sorted according to sort order, and the sort order
        /// is respected when looking up a key by its index. In case the data column
        /// has its values loaded in sorted order, and does not have any 'invalid'
        /// values (see the notes below), then the index in this collection is equal to
        /// the row indices in the data column.
        /// </para>
        /// <para>
        /// Since version 5.5 the distinct keys refer to the formatted values (as opposed to what
        /// happened in earlier versions.) This is important to acknowledge for I/O-adapters
        /// that are using the header category labels as code lists.
        /// </para>
        /// </summary>
        public override DistinctKeys DistinctKeys2
        {
            // Returns a new snapshot on each read, so repeated reads in one operation should reuse
            // a local copy.
            get { return DistinctKeysSnapshot; }
        }

        public override DistinctKeys DistinctKeysSnapshot
        {
            get
            {
                // This happens to materialize a value in case LabelProvider takes LabelColumn as argument
                DataColumnValues.LabelColumnProvider labelProvider = this.LabelProvider;
                ViewHandle joinView = this.valuesAndLabelsView.Value;
                // Without a join view, the keys come from the raw values. With one, they come from
                // the joined value and label rows.
                return joinView == null ? DistinctKeys.CreateFromValueColumn(DataColumn) : DistinctKeys.CreateFromView(DataColumn, joinView);
            }
        }

        /// <summary>
        /// <para>
        /// Gets whether <see cref="DataColumnValues.DataColumn"/> has any 'invalid' rows.
        /// </para>
        /// <para>
        /// This means that the distinct keys are not a strictly increasing sequence when
        /// compared to their index in <see cref="DataColumnValues.DistinctKeys2"/>.
        /// </para>
        /// <para>
        /// A example of this is a column with values sorted as this: null, null, 3, 2, 1, 1.
        /// The T-table has four distinct keys: null, 1, 2, 3. Null is followed by an 'invalid'
        /// row, because the key at index 2 (the number 3) is greater than the key at
        /// index 3 (the number 2).
        /// </para>
        /// <para>
        /// Generally, when a column has some 'invalid' rows, most operations will be slow.
        /// It is especially important to spend some time on sorting the column. That way,
        /// almost all columns will be well-behaved.
        /// </para>
        /// <para>
        /// Since the distinct keys are sorted and do not have invalid rows after a clean-up with
        /// <see cref="DataColumn.Sort(DataSortType)"/>, <see cref="SortOrder"/> and 
        /// sort-order providers, the code may take some shortcuts when this property is false.
        /// </para>
        /// </summary>
        public override bool HasInvalidRows
        {
            get { return DataColumn.InternalRowValues.HasInvalidRows; }
        }

        /// <summary>
        /// <para>
        /// Gets whether <see cref="DataColumnValues.DataColumn"/> has any 'valid' rows.
        /// </para>
        /// <para>
        /// This means that the distinct keys are a strictly increasing sequence when
        /// compared to their index in <see cref="DataColumnValues.DistinctKeys2"/>.
        /// </para>
        /// <para>
        /// A example of this is a column with values sorted as this: null, null, 1, 2, 3.
        /// The T-table has four distinct keys: null, 1, 2, 3.
        /// </para>
        /// <para>
        /// Since the distinct keys are sorted and do not have invalid rows after a clean-up with
        /// <see cref="DataColumn.Sort(DataSortType)"/>, <see cref="SortOrder"/> and 
        /// sort-order providers, the code may take some shortcuts when this property is true.
        /// For example, <see cref="DataNodeCollection.IndexOf(object)"/> will be faster.
        /// </para>
        /// </summary>
        public override bool HasValidRows
        {
            get { return DataColumn.InternalRowValues.HasValidRows; }
        }

        /// <summary>
        /// Gets whether this is a <see cref="DataColumnValues"/>'s set of distinct keys is already
        /// materialized in memory. This is normally the case for an in-memory data
        /// column, but for other implementations it depends on their functionality.
        /// </summary>
        public override bool IsDistinctKeysMaterialized
        {
            // Reports false even though the values are in memory, because the keys are rebuilt on
            // each access to DistinctKeysSnapshot.
            get { return false; }
        }

        /// <summary>
        /// Gets whether additional source data exists outside of the memory that is
        /// used by the Elteno Analytics Client.
        /// This property returns <b>false</b> for this type of data column values.
        /// </summary>
        public override bool IsExternal
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the min and max values of this <see cref="DataColumnValues"/>.
        /// </summary>
        public override Collections.MinAndMax MinAndMax2
        {
            get { return DataColumn.AsCxxDataColumn().FindMaxAndMin(); }
        }

        /// <summary>
        /// Gets whether the values are distinct, which is the case for all
        /// columns without transformations. This property returns true for this
        /// type of data column values.
        /// </summary>
        public override bool SupportsDistinctValues
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether <see cref="DataColumnValues.DataColumn"/> uses a sort order which
        /// was provided by an external system. This property returns false for this
        /// type of data column values.
        /// </summary>
        public override bool UseSortOrderDefinedByExternalSystem
        {
            get { return false; }
        }

        #endregion Public properties

        #region Private/internal properties

        /// <summary>
        /// See <see cref="DataColumnValues.SupportsMinMaxMethod"/>.
        /// </summary>
        protected override bool SupportsMinMaxMethod
        {
            get { return true; }
        }

        #endregion Private/internal properties

        #region Protected methods

        protected override string GetCubeEntityType()
        {
            // A null return means this column maps to no cube entity.
            return null;
        }

        #endregion Protected methods

        #region Triggers

        private static readonly StatelessDependencyDeclarer MinAndMaxTrigger = MinAndMaxTrigger_;
        private static Trigger MinAndMaxTrigger_(DocumentNode node)
        {
            // Min and max, invalid rows and distinct keys all depend on the same two properties of
            // the column: a change to either the row values or the column properties raises all
            // three.
            return Trigger.CreatePropertyTrigger(((InMemoryDataColumnValues)node).DataColumn,
                DataColumn.PropertyNames.RowValues,
                DataColumn.PropertyNames.Properties);
        }

        private static readonly StatelessDependencyDeclarer HasInvalidRowsTrigger = HasInvalidRowsTrigger_;
        private static Trigger HasInvalidRowsTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((InMemoryDataColumnValues)node).DataColumn,
                DataColumn.PropertyNames.RowValues,
                DataColumn.PropertyNames.Properties);
        }

        private static readonly StatelessDependencyDeclarer DistinctKeysTrigger = DistinctKeysTrigger_;
        private static Trigger DistinctKeysTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((InMemoryDataColumnValues)node).DataColumn,
                DataColumn.PropertyNames.RowValues,
                DataColumn.PropertyNames.Properties);
        }

        private static readonly StatelessDependencyDeclarer JoinViewTrigger = JoinViewTrigger_;
        private static Trigger JoinViewTrigger_(DocumentNode node)
        {
            InMemoryDataColumnValues c = (InMemoryDataColumnValues)node;
            // The join view is rebuilt when the distinct keys change, or when the label provider
            // is replaced or its LabelColumnView changes.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(c, DataColumnValues.PropertyNames.DistinctKeys2Impl),
                Trigger.CreateMutablePropertyTrigger<DataColumnValues.LabelColumnProvider>(c,
                    DataColumnValues.PropertyNames.LabelColumnProvider,
                    DataColumnValues.LabelColumnProvider.PropertyNames.LabelColumnView));
        }

        private static readonly StatelessPropertyComputer<ViewHandle> ComputeJoinView =
            ComputeJoinView_;

        private static ViewHandle ComputeJoinView_(DocumentNode node)
        {
            InMemoryDataColumnValues data = (InMemoryDataColumnValues)node;
            DataColumnValues.LabelColumnProvider provider = data.LabelProvider;
            // With no provider, or a provider without a label view, there is nothing to join, and
            // the null drives DistinctKeysSnapshot back to the plain values.
            ViewHandle valueView = provider?.LabelColumnView;
            if (valueView == null)
            {
                return null;
            }
            DataTable table = data.DataTable;
            QuerySourceFromTable aggregation = new QuerySourceFromTable(table,
                new QualifiedTypeCheckContext(table, null));
            // A new GUID names the query on each computation, so that each rebuilt view gets a
            // name that doesn't clash with earlier ones.
            QueryBuilder builder = QueryBuilder.CreateAggregated(System.Guid.NewGuid().ToString(), aggregation);
            builder.AddColumn(data.DataColumn.QualifiedName, ValueColumnName);
            // Grouping by the column itself collapses the rows to one per distinct value, so the
            // label join yields one row per key.
            builder.AddGroupByColumn(data.DataColumn.QualifiedName);
            QuerySource aggregationSourceElement = new QuerySourceFromSubQuery(builder.Build());
            return provider.JoinWithKeyValueView(aggregationSourceElement);
        }

        #endregion Triggers

        #region Runtime properties

        private void InitRuntimeNodes(out RuntimeProperty<ViewHandle> valuesAndLabelsView)
        {
            CreateRuntimeProperty<ViewHandle>(PropertyNames.JoinView, out valuesAndLabelsView,
                JoinViewTrigger, ComputeJoinView);
            CreateEventRelay(PropertyNames.MinAndMax2, MinAndMaxTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.HasInvalidRows, HasInvalidRowsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.DistinctKeys2Impl, DistinctKeysTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            // DistinctKeys2 is raised when the raw distinct keys change or when the join view
            // changes, because the snapshot reads both.
            CreateEventRelay(PropertyNames.DistinctKeys2, node =>
                Trigger.CreatePropertyTrigger((DocumentNode)node,
                    PropertyNames.DistinctKeys2Impl,
                    PropertyNames.JoinView)
            , EventRelayMode.PropagateEventsInAffectedViews);
        }

        #endregion Runtime properties

        #region Public property names class

        /// <summary>
        /// Contains the property names of this class and the types that used
        /// to derive this class.
        /// </summary>
        public new abstract class PropertyNames : DataColumnValues.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Gets a property name to access the view that joins the values with their labels.
            /// </summary>
            public static readonly PropertyName JoinView =
                DocumentNode.PropertyNames.CreatePropertyName(nameof(JoinView));
        }
        #endregion Public property names class
    }
}
