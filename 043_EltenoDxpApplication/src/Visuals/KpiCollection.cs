using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a list of <see cref="KpiContent"/> visualizations.
    /// </summary>
    [PersistenceVersionAttribute(25, 0)]
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [ApiVersionAttribute("7.8.0")]
    [Serializable]
    public sealed class KpiCollection : DocumentNode, IEnumerable<KpiContent>
    {
        /// <summary>
        /// Holds the property names used by this type.
        /// </summary>
        [ApiVersionAttribute("7.8.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The items in this KpiCollection.
            /// </summary>
            [ApiVersionAttribute("7.8.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        readonly UndoableList<KpiContent> items;

        /// <summary>
        /// This constructor exists in order to make Activator.CreateInstance(type) be able
        /// to find a public constructor. The constructor must still only be internally accessible.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal KpiCollection()
        {
            CreateProperty(PropertyNames.Items, out items);
        }

        #region serialization

        private KpiCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Items, out items);
        }

        #endregion

        /// <summary>
        /// Gets the number of KPI contents in the collection.
        /// </summary>
        public int Count
        {
            [ApiVersionAttribute("7.8.0")]
            get { return items.Count; }
        }

        /// <summary>
        /// Gets the KPI content at the given index.
        /// </summary>
        public KpiContent this[int index]
        {
            [ApiVersionAttribute("7.8.0")]
            get { return items[index]; }
        }

        /// <summary>
        /// Creates a new KpiContent instance, adds it to the end of the collection, sets the added 
        /// indicator to be the currently selected one, and returns the new KpiContent instance.
        /// </summary>
        /// <returns>The newly created KpiContent instance.</returns>
        [ApiVersionAttribute("7.8.0")]
        public KpiContent AddNew()
        {
            // Fails early when the document has no VisualRegistry, since the next line calls it
            // directly.
            Robustness.ValidateServiceAvailable(typeof(VisualRegistry), Context.GetService<VisualRegistry>());
            VisualFactory factory = Context.GetService<VisualRegistry>().LookupFactory(typeof (KpiVisualization));
            // A registry without a KPI factory is reported as an argument error naming the
            // visualization type.
            if (factory == null)
            {
                throw new ArgumentException(
                    Localization.Format("The VisualFactory for the type \"{0}\" could not be found.",
                                             typeof (KpiVisualization).Name));
            }

            // Creating the tile, initializing it and selecting it run as one transaction, so a
            // failure in any step leaves no half-added tile.
            Transactions.ExecuteTransaction(() =>
                                                {
                                                    // The factory creates the visualization with this
                                                    // collection as its context, and the tile wraps that
                                                    // same instance.
                                                    KpiVisualization viz = (KpiVisualization) factory.Create(this);
                                                    KpiContent item = new KpiContent(viz);
                                                    items.Add(item);
                                                    // Initialize runs only after the tile has been added
                                                    // to the list, so the visualization is already
                                                    // attached to the document when the factory
                                                    // configures it.
                                                    factory.Initialize( viz);
                                                    var kpiChart = Context.GetAncestor<KpiChart>();
                                                    // GetAncestor can return null when this collection
                                                    // has no KpiChart above it, and then this line
                                                    // throws inside the transaction.
                                                    kpiChart.ActiveKpi = viz;
                                                });

            // The transaction above appended the new tile at the end, so the last item is the one
            // it created.
            return items.Last();
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        [ApiVersionAttribute("7.8.0")]
        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Removes the first occurrence of a specific KpiContent from this collection, if present.
        /// </summary>
        /// <param name="item">The KpiContent to remove from the collection.</param>
        /// <returns>true if item is successfully removed; otherwise, false. This method also returns false if item was not found.</returns>
        [ApiVersionAttribute("7.8.0")]
        public bool Remove(KpiContent item)
        {
            return items.Remove(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection of KpiContent instances.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        [ApiVersionAttribute("7.8.0")]
        public IEnumerator<KpiContent> GetEnumerator()
        {
            return items.GetEnumerator();
        }
        /// <summary>
        /// Determines the index of a specific item in the collection.
        /// </summary>
        /// <param name="item">The item to locate.</param>
        /// <returns>The index of item if found in the collection; otherwise, -1.</returns>
        [ApiVersionAttribute("7.8.0")]
        public int IndexOf(KpiContent item)
        {
            return items.IndexOf(item);
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        [ApiVersionAttribute("7.8.0")]
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        /// <summary>
        /// Adds a duplicate of a KpiContent as a new item in the collection.
        /// To determine where to insert the new duplicate item in relation to other items already in the collection;
        /// the index at the given <see cref="KpiContent"/> is used plus one. If the <see cref="KpiContent"/> doesn't belong
        /// to this collection the new duplicate KpiContent is added to the end of the collection.
        /// </summary>
        /// <param name="kpiContent">The <see cref="KpiContent"/> to duplicate.</param>
        /// <returns>The added duplicate of the given <see cref="KpiContent"/>.</returns>
        [ApiVersionAttribute("7.8.0")]
        public KpiContent AddDuplicate(KpiContent kpiContent)
        {
            Robustness.ValidateArgumentNotNull("kpiContent", kpiContent);
            // Duplicating works on the document subtree, so the source must already be attached.
            if (!kpiContent.IsAttached)
            {
                throw ExceptionHelper.Argument("The KPI must be attached to the document to be duplicated.");
            }

            KpiContent duplicate = kpiContent.InternalDuplicate();

            // The default is to append. A source that is attached but not held by this collection
            // puts the copy at the end.
            int newKpiIndex = Count;

            int index = items.IndexOf(kpiContent);
            if (index >= 0)
            {
                // The copy goes directly after its source. For example, duplicating the item at
                // index 2 inserts the copy at index 3.
                newKpiIndex = index + 1;
            }

            // The chart is looked up before the transaction, so the same ancestor gets the new
            // active tile.
            var kpiChart = Context.GetAncestor<KpiChart>();
            InternalTransaction(() =>
            {
                items.Insert(newKpiIndex, duplicate);
                kpiChart.ActiveKpi = duplicate.Visualization;
                // The title is made unique after the insert. EnsureUniqueTitle skips only the copy
                // itself, so the source's title counts as taken.
                EnsureUniqueTitle(duplicate);
            });

            // newKpiIndex was fixed before the insert, and nothing else inserts ahead of it, so
            // this returns the duplicate.
            return items[newKpiIndex];
        }

        private void EnsureUniqueTitle(KpiContent kpiContent)
        {
            // Null titles are left out of the comparison set. Every other title in the list,
            // including duplicates among themselves, counts as taken.
            var existingNames = items.Where(c => c != kpiContent && c.Title != null).Select(c => c.Title).ToArray();
            bool expressionChange;
            // The flag reporting whether the name was changed is not used. Only the resulting
            // title matters here.
            kpiContent.Title = NameString.CreateUniqueNameAllowEmpty(kpiContent.Title, existingNames, out expressionChange);
        }

        /// <summary>
        /// Removes the item at <paramref name="fromIndex"/> and inserts it at item <paramref name="toIndex"/>.
        /// </summary>
        /// <param name="fromIndex">The index of the item to start from.</param>
        /// <param name="toIndex">The index of the item to insert.</param>
        [ApiVersionAttribute("7.8.0")]
        public void Move(int fromIndex, int toIndex)
        {
            // The move runs in a transaction, so observers see one change.
            InternalTransaction(() => items.Move(fromIndex, toIndex));
        }

        /// <summary>
        /// Inserts a new visualization into this collection.
        /// </summary>
        /// <param name="index">The zero-based index at which the visualization should be inserted. 
        /// The value is limited to the range from zero to the number of contents in the collection.
        /// </param>
        [ApiVersionAttribute("7.8.0")]
        public KpiContent InsertNew(int index)
        {
            // The index is clamped to the range 0 to Count. For example, with 3 items, -5 becomes
            // 0 and 9 becomes 3, which means append.
            index = Math.Max(0, index);
            index = Math.Min(Count, index);

            Transactions.ExecuteTransaction(() =>
            {
                // The new tile is always appended first and then moved from the last slot to the
                // clamped index, so the index must be checked against the count before the add.
                AddNew().Visualization.AutoConfigure();
                Move(Count - 1, index);
                KpiChart kpiChart = Context.GetAncestor<KpiChart>();
                // AddNew already selected the new tile. Selecting it again at its final position
                // keeps the selection on the same tile after the move.
                kpiChart.ActiveKpi = kpiChart.KpiCollection[index].Visualization;
            });
            // The tile now sits at the clamped index, because Move has placed it there.
            return items[index];
        }

        internal void OnDropDataColumn(DataColumn dataColumn)
        {
            DataTable dataTable = dataColumn.Context.GetAncestor<DataTable>();
            // A column that does not belong to a DataTable is ignored, and no tile is created for
            // it.
            if( dataTable == null)
            {
                return;
            }

            Transactions.ExecuteTransaction(() =>
                                                {
                                                    KpiVisualization kpi = AddNew().Visualization;
                                                    // The table reference is set before the data and the
                                                    // visualization auto-configure, so both configure
                                                    // against the dropped column's table.
                                                    kpi.Data.DataTableReference = dataTable;
                                                    kpi.Data.AutoConfigure();
                                                    kpi.AutoConfigure();
                                                    // The suggested aggregation is computed against the
                                                    // Y axis after auto-configuration. The empty string
                                                    // and false are passed as fixed arguments.
                                                    string aggregation = ColumnCategories.GetSuggestedAggregationMethod(dataColumn, string.Empty, kpi.YAxis, false);
                                                    // The plot expression is set last, so it replaces
                                                    // whatever Y expression AutoConfigure chose.
                                                    kpi.YAxis.PlotExpression = PlotExpressionParsed.SingleColumnMethodContinuousUnqualified(aggregation, dataColumn.Name);
                                                }
                    );
        }
        #region serialization

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The items list is written under the same property name that the deserializing
            // constructor reads.
            SerializeProperty(info, context, items);
        }

        #endregion

    }

    /// <summary>
    /// Represents an axis in a KPI visualization.
    /// </summary>
    [PersistenceCompatibilityTypeAdded(27, 0)]
    [PersistenceVersionAttribute(27, 0)]
    [ApiVersionAttribute("7.8.0")]
    [Serializable]
    public sealed class KpiComparativeAxis : Axis, IFormattingAxis, IFormattingHost
    {
        internal KpiComparativeAxis(string name)
            : base(name, AxisConfiguration.ContinuousAxis())
        {
            // The axis accepts every data type except complex ones.
            Configuration.SetSupportsAllDataTypesExceptComplex();

            // Both formatting objects start as new, separate instances. Formatting holds the
            // user's settings and DefaultFormatting holds the defaults.
            CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new ContinuousAxis(Configuration), out continuousAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.Formatting, new Formatting(), out formatting);
            CreateReadOnlyProperty(PrivatePropertyNames.DefaultFormatting, new Formatting(), out defaultFormatting);
        }        

        /// <summary>
        /// Holds the property names used by this type.
        /// </summary>
        [ApiVersionAttribute("7.8.0")]
        public abstract new class PropertyNames : Axis.PropertyNames
        {
        }

        abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");
            public static readonly PropertyName Formatting = CreatePropertyName("Formatting");
            public static readonly PropertyName DefaultFormatting = CreatePropertyName("DefaultFormatting");
        }

        private readonly ContinuousAxis continuousAxis;
        private readonly Formatting formatting;
        private readonly Formatting defaultFormatting;

        #region serialization

        private KpiComparativeAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read-only properties are looked up by name, so the order of the reads does not have
            // to match the order of the writes in GetObjectData.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, out defaultFormatting);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, out formatting);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, this.continuousAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, this.formatting);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, this.defaultFormatting);    
        }

        #endregion

        #region IFormattingHost Members

        /// <summary>
        /// Gets the formatting for this axis.
        /// </summary>
        public Formatting Formatting
        {
            [ApiVersionAttribute("7.8.0")]
            get { return formatting; }
        }

        /// <summary>
        /// Gets the value of the <see cref="Formatting"/> property. This member is explicitly
        /// implemented to reduce the class interface complexity.
        /// </summary>
        Formatting IFormattingHost.Formatting
        {
            get { return formatting; }
        }

        /// <summary>
        /// Gets the default formatting. This member is 
        /// explicitly implemented to reduce the class interface complexity.
        /// </summary>
        Formatting IFormattingHost.DefaultFormatting
        {
            get { return defaultFormatting; }
        }

        /// <summary>
        /// Gets the display name of this axis. This member is 
        /// explicitly implemented to reduce the class interface complexity.
        /// </summary>
        string IFormattingHost.GetName(CategoryKey key)
        {
            // Every category key gives the same name, namely the axis display name.
            return ((IDataAxis)this).DisplayName;
        }

        #endregion

        #region IFormattingAxis Members

        /// <summary>
        /// Gets the <see cref="IFormattingHost"/> that should be used for this axis.
        /// This member is explicitly implemented to reduce the class interface complexity.
        /// </summary>
        /// <returns>A reference to this instance of <see cref="KpiComparativeAxis"/>.</returns>
        IFormattingHost IFormattingAxis.GetFormattingHost()
        {
            return this;
        }

        /// <summary>
        /// Attempts at retrieving a <see cref="DataType"/> from the axis associated with this 
        /// instance of <see cref="KpiComparativeAxis"/>. This member is explicitly implemented to
        /// reduce the class interface complexity.
        /// </summary>
        /// <param name="dataType">The <see cref="DataType"/> result.</param>
        /// <returns>true if successful else false.</returns>
        bool IFormattingAxis.TryGetFormattingDataType(out DataType dataType)
        {
            return TryGetFormattingDataType(out dataType);
        }

        /// <summary>
        /// Gets a list of features that are used within the formatting tabs for the
        /// axis represented by this instance of <see cref="KpiComparativeAxis"/>. This
        /// member is explicitly implemented to reduce the class interface complexity.
        /// </summary>
        /// <returns>
        /// A list of features that are used within the formatting tabs for the
        /// axis represented by this instance of <see cref="KpiComparativeAxis"/>.
        /// </returns>
        IEnumerable<Feature> IFormattingAxis.GetFeatures()
        {
            return GetFeatures();
        }

        #endregion

        internal override ICategoricalAxis GetCategoricalAxis()
        {
            // This axis has no categorical part and is continuous only.
            return null;
        }

        internal override IContinuousAxis GetContinuousAxis()
        {
            return continuousAxis;
        }
    }
}
