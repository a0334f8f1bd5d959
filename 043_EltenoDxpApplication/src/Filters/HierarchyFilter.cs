using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using IndexSet = Elteno.Dxp.Data.IndexSet;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A filter attached to a single data column, held through an undoable cross-reference property
    /// typed with DataColumn and RemovedDataColumn. The hierarchy and the native hierarchy
    /// implementation are derived from that column on every access. The filtered rows come from the
    /// filter selection for the column's table. Modified status for external tables depends only on
    /// symbol changes. The generic property lookup reports no values for any name.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(3, 0)]
    [Elteno.Dxp.Application.Tools.ToolContext]
    public abstract class HierarchyFilter : FilterBase, IColumnFilter
    {
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : FilterBase.PropertyNames
        {
            [Protected]
            internal PropertyNames() { }
            internal static readonly PropertyName
                HierarchyName = DocumentNode.PropertyNames.CreatePropertyName("HierarchyName");
            internal static readonly PropertyName
                DataColumnReference = DocumentNode.PropertyNames.CreatePropertyName("DataColumn");
        }

        private readonly UndoableZombieCrossReferenceProperty<DataColumn, RemovedDataColumn> dataColumn;

        [DoNotUseOutsideAssembly]
        internal HierarchyFilter(DataColumn dataColumn)
        {
            // The column is stored under DataColumnReference, the same name that GetObjectData
            // writes and the deserialization constructor reads.
            CreateProperty(PropertyNames.DataColumnReference, out this.dataColumn, dataColumn);
            InitRuntimeProperties();
        }

        private static void InitRuntimeProperties()
        {
        }

        [DoNotUseOutsideAssembly]
        internal HierarchyFilter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.DataColumnReference, out this.dataColumn);
            InitRuntimeProperties();
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, dataColumn, null);
        }

        /// <summary>
        /// Chains through HierarchyColumnImpl to the column's hierarchy implementation,
        /// re-evaluating from the current column each time.
        /// </summary>
        internal CxxDataHierarchyImpl CxxDataHierarchy
        {
            get { return HierarchyColumnImpl.CxxDataHierarchyImpl; }
        }

        internal IHierarchyColumnImpl HierarchyColumnImpl
        {
            get { return DataColumnReference.AsHierarchyColumnImpl(); }
        }

        /// <summary>
        /// Gets the hierarchy to which this filter is attached.
        /// </summary>
        public DataHierarchy Hierarchy
        {
            [ApiVersion("2.0")]
            get
            {
                return DataColumnReference.Hierarchy;
            }
        }

        public DataColumn DataColumnReference
        {
            [ApiVersion("2.0")]
            get { return dataColumn.Value; }
            internal set { dataColumn.Value = value; }
        }

        public sealed override IndexSet FilteredRows
        {
            get
            {

                // The table is found as an ancestor of the column's context, and the current
                // filter selection is then turned into that table's row index set.
                DataTable table = DataColumnReference.Context.GetAncestor<DataTable>();
                return FilterSelection.GetIndexSet(table);
            }
        }

        /// <summary>
        /// The explicit interface member returns the same column, typed as IDataColumn.
        /// </summary>
        IDataColumn IColumnFilter.DataColumnReference
        {
            get { return DataColumnReference; }
        }

        internal override bool Modified
        {
            get
            {
                // For an external table, only symbol changes count as a modification. Otherwise
                // the base rule applies.
                if (DataColumnReference.GetAncestor<DataTable>().IsExternal)
                {
                    return ModifiedSymbols;
                }
                else
                {
                    return base.Modified;
                }
            }
        }

        internal override string NameForLogging
        {
            get
            {
                // With no column, the base name is used for logging.
                if (DataColumnReference == null)
                {
                    return base.NameForLogging;
                }
                return DataColumnReference.Name;
            }
        }

        [ApiVersion("2.0")]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns null for every property name, which matches HasPropertyValue returning false
            // for all names.
            return null;
        }

        [ApiVersion("2.0")]
        public override bool HasPropertyValue(string propertyName)
        {
            return false;
        }
    }
}
