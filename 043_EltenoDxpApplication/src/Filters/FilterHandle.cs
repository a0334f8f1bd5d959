/*
 * Holds a cross-reference to a Filter plus a cached copy of the data column that filter targets,
 * taken from a ColumnFilter or a HierarchyFilter and null otherwise. Reassigning the filter throws
 * when a column is cached and the new filter resolves to a different one, which keeps the two
 * references consistent. The cached column is serialized only when the streaming context is not
 * Persistence; after a persistence load it starts as null and ResolveCompatibility recomputes it
 * from the filter. MatchesSearchCriteria asks whether the filter's column id is among the
 * enclosing panel's matching column identifiers.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A handle for a filter referencing the filter in a FilterPanel.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class FilterHandle : FilterGroupItem
    {
        /// <summary>
        /// A base class for containing the property names for <see cref="FilterHandle"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : FilterGroupItem.PropertyNames
        {
            /// <summary>
            /// Used internally
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName FilterReference = CreatePropertyName("Filter");
            internal static readonly PropertyName DataColumnReference = CreatePropertyName("DataColumnReference"); 
        }
        /// <summary>
        /// Holds the filter, which may be null; IsValid tests exactly that.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<Filter> filter;
        /// <summary>
        /// Cached column from GetColumnForFilter at construction or at compatibility resolution;
        /// the FilterReference setter checks against it but never updates it.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataColumn> dataColumnReference;
        
        /// <summary>
        /// A reference to the filter.
        /// </summary>
        [ApiVersion("2.0")]
        public Filter FilterReference
        {
            [ApiVersion("2.0")]
            get { return filter.Value; }
            internal set
            {
                // The check runs only when a column is cached, so a handle built for a filter with
                // no column accepts any filter. For example, a handle cached on column A throws if
                // given a filter on column B.
                if (DataColumnReference != null && GetColumnForFilter(value) != DataColumnReference)
                {
                    throw new InvalidOperationException(Localization.Format("Inconsistent assignment of FilterHandle.FilterReference."));
                }
                filter.Value = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the handle refers to a filter.
        /// </summary>
        internal bool IsValid
        {
            get { return FilterReference != null; }
        }

        internal bool MatchesSearchCriteria
        {
            get 
            {
                if (FilterReference == null)
                {
                    return false;
                }
                // Uses the filter's own column, not the cached one, so this works even before the
                // cache is recomputed.
                DataColumn column = FilterReference.DataColumnReference;
                if (column == null)
                {
                    return false;
                }
                return Container.MatchingColumnIdentifiers.Contains(column.Id);
            }
        }

        internal DataColumn DataColumnReference
        {
            get { return dataColumnReference.Value; }
            private set { dataColumnReference.Value = value; }
        }
        
        /// <summary>
        /// The column is resolved from the same filter, so the handle starts consistent.
        /// </summary>
        internal FilterHandle(Filter filter)
        {
            CreateProperty(PropertyNames.FilterReference, out this.filter, filter);
            DataColumn dataColumn = GetColumnForFilter(filter);
            CreateProperty(PropertyNames.DataColumnReference, out dataColumnReference, dataColumn);
        }

        /// <summary>
        /// ColumnFilter is tried first, then HierarchyFilter; a null filter or one of neither kind
        /// yields null.
        /// </summary>
        internal static DataColumn GetColumnForFilter(Filter filter)
        {
            DataColumn column = null;
            if (filter != null)
            {
                var columnFilter = filter.As<ColumnFilter>();
                if (columnFilter != null)
                {
                    column = columnFilter.DataColumnReference;
                }
                else
                {
                    var hierarchyFilter = filter.As<HierarchyFilter>();
                    if (hierarchyFilter != null)
                    {
                        column = hierarchyFilter.DataColumnReference;
                    }
                }
            }
            return column;
        }

        #region Serialization
        /// <summary>
        /// Used internally.
        /// </summary>
        internal FilterHandle(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.FilterReference, out this.filter);
            // Persistence loads skip the column; loads under any other streaming state restore it
            // as written.
            if (context.State != StreamingContextStates.Persistence)
            {
                DeserializeProperty(info, context, PropertyNames.DataColumnReference, out dataColumnReference);
            }
            else
            {
                // Placeholder null column; ResolveCompatibility later fills it from the filter.
                CreateProperty(PropertyNames.DataColumnReference, out dataColumnReference, (DataColumn)null);
            }
        }
        
        /// <summary>
        /// Used internally.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, filter);
            // Must use the same condition as the deserialization constructor, or reads and writes
            // of the column would not match.
            if (context.State != StreamingContextStates.Persistence)
            {
                SerializeProperty(info, context, dataColumnReference);
            }
        }
        #endregion Serialization

        #region Reference Fixing
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // Runs after the base resolution, then rebuilds the cache from the current filter so a
            // persistence load ends with a consistent column.
            DataColumnReference = GetColumnForFilter(FilterReference);
        }
        #endregion Reference Fixing
    }
}
