using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Contains the current filter values for a single <see cref="FilteringScheme"/>.
	/// </summary>
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    [PersistenceVersion(2, 0)]
    internal sealed class FilteringSchemeSnapshot : DocumentNode
	{
		private readonly TableFilterSetSnapshotCollection tableFilterSetSnapshots; 	

		/// <summary>
		/// Gets the collection containing the snapshots for the <see cref="TableFilterSet">TableFilterSets</see> of the current filtering scheme.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
        internal TableFilterSetSnapshotCollection TableFilterSetSnapshots
        {
            get { return tableFilterSetSnapshots; }
        }

        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        /// <returns>The copied instance.</returns>
        [DoNotUseOutsideAssemblyAttribute]
        internal DocumentNodeCopy<FilteringSchemeSnapshot> Copy()
        {
            // The copy is of the whole subtree, so the table filter set snapshots are copied along
            // with this node.
            return CopySubtree<FilteringSchemeSnapshot>();
        }		

        [DoNotUseOutsideAssemblyAttribute]
        internal FilteringSchemeSnapshot()
		{
            // The child collection is created once and is read-only, so the snapshot always owns
            // the same collection instance.
            CreateReadOnlyProperty(PrivatePropertyNames.TableFilterSetSnapshots, new TableFilterSetSnapshotCollection(), out tableFilterSetSnapshots);
        }

        /// <summary>
        /// Deserialization constructor for FilteringSchemeSnapshot.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private FilteringSchemeSnapshot(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TableFilterSetSnapshots, out tableFilterSetSnapshots);
		}

		/// <summary>
		/// Exposing base GetObjectData for inheritors.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TableFilterSetSnapshots, tableFilterSetSnapshots);
		}

        /// <summary>
        /// Names of the child and other related nodes.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
        }

        /// <summary>
        /// The property names for the node and relational properties.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Gets a property name token identifying the TableFilterSetSnapshots child property.
            /// </summary>
            public static readonly PropertyName TableFilterSetSnapshots = CreatePropertyName("TableFilterSetSnapshots");
        }
    }
}

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A selection provider that applies all filters of a <see cref="TableFilterSetSnapshot"/>.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class FilteringSnapshotSelectionProvider : DataSelectionProvider
    {
        /// <summary>
        /// Create a new DataSelectionProvider.
        /// </summary>
        public FilteringSnapshotSelectionProvider()
        {
        }

        private FilteringSnapshotSelectionProvider(SerializationInfo info, StreamingContext context) : base (info, context) {}

        /// <summary>
        /// Gets a collection of DataColumns that the DataSelectionProvider has filters for in the current context.
        /// This could be columns from multiple tables.
        /// </summary>
        public override IList<DataColumn> CurrentModifiedFilterColumns
        {
            get 
            {
                // A fresh list is built on every read, so callers get a snapshot that later
                // changes do not affect.
                List<DataColumn> columns = new List<DataColumn>();
                foreach (var filter in this.TableFilterSetSnapshot.Filters)
                {
                    // Only filters whose symbols have been modified contribute columns; unmodified
                    // filters are skipped.
                    if (filter.ModifiedSymbols)
                    {
                        // Column and hierarchy filters are the only kinds that report a column;
                        // any other filter type adds nothing.
                        var columnFilter = filter as ColumnFilter;
                        if (columnFilter != null)
                        {
                            // A filter whose column reference is missing is skipped, so the list
                            // never holds null entries.
                            if (columnFilter.DataColumnReference != null)
                            {
                                columns.Add(columnFilter.DataColumnReference);
                            }
                        }
                        else
                        {
                            var hierarchyFilter = filter as HierarchyFilter;
                            if (hierarchyFilter != null)
                            {
                                if (hierarchyFilter.DataColumnReference != null)
                                {
                                    columns.Add(hierarchyFilter.DataColumnReference);
                                }
                            }
                        }
                    }
                }
                return columns;
            }  
        }

        private TableFilterSetSnapshot TableFilterSetSnapshot
        {
            // The provider holds no snapshot itself; it must sit below a table filter set snapshot
            // in the document tree, and each read looks it up again.
            get { return Context.GetAncestor<TableFilterSetSnapshot>(); }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <returns>A <see cref="Elteno.Dxp.Data.Selections.Selection"/> instance.</returns>
        public override Elteno.Dxp.Data.Selections.Selection GetQuery()
        {
            // The selection comes from the owning snapshot, so every provider under the same
            // snapshot returns the same selection.
            return TableFilterSetSnapshot.Selection;
        }

        /// <summary>
        /// Tries to get the selection if it is valid in live mode. 
        /// Delegates to the owning <see cref="TableFilterSetSnapshot"/>.
        /// </summary>
        /// <param name="selection">Will be null if this method returns false.</param>
        /// <returns>true if a selection valid in live mode was found; otherwise false.</returns>
        public override bool TryGetQueryValidInLive(out Elteno.Dxp.Data.Selections.Selection selection)
        {
            return TableFilterSetSnapshot.TryGetSelectionValidInLive(out selection);
        }

        /// <summary>
        /// Exposing base GetObjectData for inheritors.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #region DataSelectionProvider implemenation

        /// <summary>
        /// Creates a property trigger on the filtered rows of the owning snapshot.
        /// Used for tracking when the selection has been changed.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override Trigger SelectionTrigger(DocumentNode node)
        {
            // The node is cast to this provider type, so the trigger is only valid for nodes of
            // this class; it fires when the owning snapshot's filtered rows change.
            return Trigger.CreatePropertyTrigger(
                ((FilteringSnapshotSelectionProvider)node).TableFilterSetSnapshot,
                TableFilterSetSnapshot.PropertyNames.FilteredRows);
        }
        #endregion
    }
}
