/*
 * Forms the base of column producers whose output columns are the ones a subclass computes, with
 * duplicate names made unique, columns the user removed filtered out, and column heuristics
 * applied. Columns is a runtime property. It is recomputed when RemovedColumns changes or when the
 * subclass's own trigger fires. NameMap is derived from Columns and serves TryGetColumn. The list
 * of removed column signatures is the only state this class persists; HandleColumnRemoval adds to
 * it. RemoveErroneusExternalIds repairs stored signatures and pivot settings by stripping external
 * ids from columns that calculated-column transformations produce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers
{
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal abstract class FilteredColumnProducer : DataColumnProducer
    {
        #region Nested type: PropertyNames

        /// <summary>
        /// Property keys shared by subclasses; RemovedColumns is persisted, while NameMap names a
        /// runtime property.
        /// </summary>
        public new abstract class PropertyNames : DataColumnProducer.PropertyNames
        {
            protected PropertyNames()
            {
            }

            public static readonly PropertyName ColumnsCore = DocumentNode.PropertyNames.CreatePropertyName("ColumnsCore");
            public static readonly PropertyName RemovedColumns = DocumentNode.PropertyNames.CreatePropertyName("RemovedColumns");
            public static readonly PropertyName NameMap = DocumentNode.PropertyNames.CreatePropertyName("NameMap");
        }

        #endregion

        #region Static members

        /// <summary>
        /// Static delegates that receive the node as an argument, so a single instance is shared
        /// across all producers.
        /// </summary>
        private static new readonly StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;
        private static new readonly StatelessPropertyComputer<ImmutableList<IDataColumn>> ColumnsCompute = ColumnsCompute_;

        /// <summary>
        /// Combines changes to RemovedColumns with the subclass's core trigger, so Columns is
        /// recomputed when either fires.
        /// </summary>
        private static Trigger ColumnsTrigger_(DocumentNode node)
        {
            var fcp = (FilteredColumnProducer)node;

            Trigger columnsTrigger = Trigger.CreatePropertyTrigger(fcp, new[] { FilteredColumnProducer.PropertyNames.RemovedColumns });
            Trigger columnsCoreTrigger = fcp.ColumnsCoreTrigger(fcp);

            return Trigger.CreateCompositeTrigger(new[] { columnsTrigger, columnsCoreTrigger });
        }

        /// <summary>
        /// Runs the pipeline in order: the subclass computes its columns, duplicate names are made
        /// unique and removed columns are dropped, then heuristics run, and the result is wrapped
        /// as IDataColumn.
        /// </summary>
        private static ImmutableList<IDataColumn> ColumnsCompute_(DocumentNode node)
        {
            var fcp = (FilteredColumnProducer)node;

            IList<CxxDataColumn> columns = fcp.ColumnsCoreCompute();
            IList<CxxDataColumn> columnsWithoutRemoved = fcp.RemoveRemovedColumns(columns);
            // Because of the short-circuit, the ancestor DataTable is only looked up for table
            // producers; heuristics run for a table producer only when it is that table's current
            // producer.
            if (!fcp.IsTableProducer || fcp.Context.GetAncestor<DataTable>().Producer == fcp)
            {
                columnsWithoutRemoved = fcp.ComputeHeuristics(columnsWithoutRemoved);
            }
            return new ImmutableList<IDataColumn>(columnsWithoutRemoved.ConvertToIDataColumn());
        }

        private static readonly StatelessDependencyDeclarer NameMapTrigger = NameMapTrigger_;
        private static readonly StatelessPropertyComputer<IDictionary<string, IDataColumn>> NameMapCompute = NameMapCompute_;

        private static Trigger NameMapTrigger_(DocumentNode node)
        {
            // NameMap depends only on Columns, so it is rebuilt whenever Columns is recomputed.
            return Trigger.CreatePropertyTrigger(node, DataColumnProducer.PropertyNames.Columns);
        }

        private static IDictionary<string, IDataColumn> NameMapCompute_(DocumentNode node)
        {
            var fcp = (FilteredColumnProducer)node;

            var newMap = new Dictionary<string, IDataColumn>();
            foreach (var column in fcp.columns.Value)
            {
                // Dictionary.Add throws on a repeated name, so this relies on the names in Columns
                // being distinct; ColumnsCompute_ makes them unique before heuristics run.
                newMap.Add(column.Properties.Name, column);
            }

            return newMap;
        }

        #endregion

        /// <summary>
        /// Signatures of columns the user removed; persisted, and used to filter the subclass's
        /// columns.
        /// </summary>
        private readonly UndoableList<DataColumnSignature> removedColumns;

        #region Runtime properties

        /// <summary>
        /// Not serialized, because it is recomputed from the subclass and removedColumns.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableList<IDataColumn>> columns;

        [NonSerialized]
        private readonly RuntimeProperty<IDictionary<string, IDataColumn>> nameMap;

        #endregion

        protected FilteredColumnProducer()
        {
            // The constructor and the deserialization constructor register the same properties in
            // the same order.
            CreateProperty(FilteredColumnProducer.PropertyNames.RemovedColumns, out this.removedColumns);

            InitRuntimeProperties(out columns, out nameMap);
        }

        protected FilteredColumnProducer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, FilteredColumnProducer.PropertyNames.RemovedColumns, out removedColumns);

            InitRuntimeProperties(out columns, out nameMap);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only removedColumns is written here; columns and nameMap are rebuilt after loading.
            SerializeProperty(info, context, removedColumns);
        }

        protected abstract CxxViewResult GetViewResultCore();

        protected abstract IList<CxxDataColumn> ColumnsCoreCompute();

        #region Access columns

        internal IEnumerable<DataColumnSignature> RemovedColumns => removedColumns;

        #endregion

        protected override Trigger SettingsTrigger =>
            Trigger.CreatePropertyTrigger(this, FilteredColumnProducer.PropertyNames.RemovedColumns);

        protected abstract Trigger ColumnsCoreTrigger(DocumentNode node);

        public sealed override bool TryGetColumn(string name, out IDataColumn column)
        {
            // The lookup uses the exact column name under the dictionary's default string
            // comparison, which is ordinal and case-sensitive.
            return nameMap.Value.TryGetValue(name, out column);
        }

        public override IEnumerator<IDataColumn> GetEnumerator()
        {
            return columns.Value.GetEnumerator();
        }

        public override CxxTableId LowLevelId => GetViewResultCore().TableId;

        internal sealed override CxxViewResult GetViewResult()
        {
            // Expects every enumerated column to be a CachedDataColumn, otherwise the cast throws;
            // the unwrapped columns replace those in the core result, so the view reflects renames
            // and removals.
            List<CxxDataColumn> cols = this.Select(col => ((CachedDataColumn)col).ImplementationColumn).ToList();
            return GetViewResultCore().WithUpdatedColumns(cols);
        }

        internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns)
        {
            // Appends without deduplicating; changing this property fires the Columns trigger.
            this.removedColumns.AddRange(removedColumns);
        }
        
        protected static HashSet<string> GetApproximateSetOfCalculatedColumnsWithWrongExternalIdPre50(IList<DataTransformation> transformations)
        {
            var result = new HashSet<string>();
            // Walks backwards from the last transformation and stops at the first one that does
            // not add a calculated column. For [Pivot, Calc A, Calc B] the result is {B, A}; for
            // [Calc A, Pivot] it is empty, as it is for an empty list.
            for (int i = transformations.Count; --i >= 0;)
            {
                var actr = transformations[i] as AddCalculatedColumnTransformation;
                if (actr == null)
                {
                    break;
                }

                result.Add(actr.ResultColumnName);
            }

            return result;
        }

        protected void GenerateRemovedColumnsEntry(DataHistoryBuilder entry)
        {
            GenerateRemovedColumnsEntry(entry, removedColumns);
        }
    
        /// <summary>
        /// In the forward pass, calcolumns holds the names of calculated columns added since the
        /// last other transformation, so each pivot is repaired against the columns calculated just
        /// before it.
        /// </summary>
        protected void RemoveErroneusExternalIds(IList<DataTransformation> transformations)
        {
            var calcolumns = new HashSet<string>();
            foreach (var transformation in transformations)
            {
                var pivotTransformation = transformation as PivotTransformation;

                // A pivot is not a calculated-column transformation, so after it is repaired the
                // set is cleared by the else branch below.
                if (pivotTransformation != null)
                {
                    // The sequences are materialized before the pivot receives them. A null input
                    // stays null.
                    pivotTransformation.TransferColumns = RemoveErroneusExternalIdsFromColumnAggregations(pivotTransformation.TransferColumns, calcolumns);
                    pivotTransformation.ValueColumns = RemoveErroneusExternalIdsFromColumnAggregations(pivotTransformation.ValueColumns, calcolumns);
                    pivotTransformation.IdentityColumns = RemoveErroneusExternalIdsFromColumnSignatures(pivotTransformation.IdentityColumns, calcolumns, sig => sig.Name);
                    pivotTransformation.CategoryColumns = RemoveErroneusExternalIdsFromColumnSignatures(pivotTransformation.CategoryColumns, calcolumns, sig => sig.Name);
                }

                var actr = transformation as AddCalculatedColumnTransformation;
                if (actr != null)
                {
                    // Falls back to the expression text when the result name is null or empty.
                    var columnName = string.IsNullOrEmpty(actr.ResultColumnName) ? actr.Expression : actr.ResultColumnName;
                    calcolumns.Add(columnName);
                }
                else
                {
                    calcolumns.Clear(); //all transformations can modify the set of available columns.
                }
            }

            // Removed-column signatures are repaired only against the trailing run of calculated
            // columns and are matched on ColumnProducerName rather than Name.
            var calcolumnsWithBadExternalId = GetApproximateSetOfCalculatedColumnsWithWrongExternalIdPre50(transformations);

            var repairedSignatures = new List<DataColumnSignature>(RemoveErroneusExternalIdsFromColumnSignatures(removedColumns, calcolumnsWithBadExternalId, sig => sig.ColumnProducerName));
            removedColumns.ReplaceAll(repairedSignatures);
        }
    


        private static IEnumerable<ColumnAggregation> RemoveErroneusExternalIdsFromColumnAggregations(
            IEnumerable<ColumnAggregation> columnAggregations,
            HashSet<string> names)
        {
            // A null input is returned as null, so a pivot setting that was never set stays unset.
            if (columnAggregations == null)
            {
                return null;
            }

            // Each aggregation is rebuilt with the same Aggregation and a repaired signature; a
            // null Column stays null.
            return
                columnAggregations.Select(columnAggregation => new { columnAggregation, signature = columnAggregation.Column })
                    .Select(a => new { a.columnAggregation, repairedSignature = a.signature == null ? null : a.signature.RemoveExternalIdForMatchingNames(names) })
                    .Select(a => new ColumnAggregation(a.repairedSignature, a.columnAggregation.Aggregation)).ToList();
        }

        /// <summary>
        /// nameGetter chooses which signature field is compared with the names, so the same routine
        /// serves pivot columns and removed columns.
        /// </summary>
        private static IEnumerable<DataColumnSignature> RemoveErroneusExternalIdsFromColumnSignatures(
            IEnumerable<DataColumnSignature> columnSignatures,
            HashSet<string> names,
            Func<DataColumnSignature, string> nameGetter)
        {
            if (columnSignatures == null)
            {
                return null;
            }

            return
                columnSignatures.Select(
                    identityColumn => identityColumn.RemoveExternalIdForMatchingNames(names, nameGetter)).ToList();
        }

        private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<IDataColumn>> columns, out RuntimeProperty<IDictionary<string, IDataColumn>> nameMap)
        {
            CreateRuntimeProperty(DataColumnProducer.PropertyNames.Columns, out columns, ColumnsTrigger, ColumnsCompute);
            CreateRuntimeProperty(PropertyNames.NameMap, out nameMap, NameMapTrigger, NameMapCompute);
        }

        /// <summary>
        /// Runs in two phases: UniqueNameGenerator renames repeated names, so two columns both
        /// named Sales keep the first name and the second gets a generated one; then columns
        /// matching a removed signature are dropped.
        /// </summary>
        private IList<CxxDataColumn> RemoveRemovedColumns(IList<CxxDataColumn> columns)
        {
            var uniqueNameTransformer = new UniqueNameGenerator();
            var columnsWithUniqueNames = new List<CxxDataColumn>();
            foreach (var column in columns)
            {
                var originalName = column.Properties.Name;
                var uniqueColumnName = uniqueNameTransformer.CreateUniqueName(originalName);
                if (originalName != uniqueColumnName)
                {
                    var newProperties = new ImmutableDataColumnPropertiesBuilder(column.Properties);
                    newProperties.Name = uniqueColumnName;
                    columnsWithUniqueNames.Add(column.WithNewProperties(newProperties.Build()));
                }
                else
                {
                    columnsWithUniqueNames.Add(column);
                }
            }
            columns = columnsWithUniqueNames;

            if (removedColumns.Count == 0)
            {
                // Even with nothing removed, the renamed list is returned, not the input.
                return columns;
            }

            List<DataColumnSignature> colSignatures = new List<DataColumnSignature>();
            // Maps each column instance to its signature so the matched set can be checked per
            // column after Match runs.
            Dictionary<CxxDataColumn, DataColumnSignature> map = new Dictionary<CxxDataColumn, DataColumnSignature>();
            foreach (var column in columns)
            {
                DataColumnSignature signature = DataColumnSignature.WithoutContentType(column);
                colSignatures.Add(signature);
                map[column] = signature;
            }

            Dictionary<DataColumnSignature, DataColumnSignature> dummy;
            HashSet<DataColumnSignature> matchedColSignatures, notMatchedRemovedColSignatures;
            // Matching requires equal data types and uses the producer name where applicable; only
            // the set of matched column signatures is used here.
            DataColumnSignature.Match(colSignatures, removedColumns,
                DataColumnSignature.MatchBehavior.DataTypeMustMatch | DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable,
                out dummy, out matchedColSignatures, out notMatchedRemovedColSignatures);

            var resultColumns = new List<CxxDataColumn>();
            foreach (var column in columns)
            {
                // Keeps the surviving columns in their original order.
                if (!matchedColSignatures.Contains(map[column]))
                {
                    resultColumns.Add(column);
                }
            }

            return resultColumns;
        }

        protected virtual IList<CxxDataColumn> ComputeHeuristics(IList<CxxDataColumn> columns)
        {
            // Fetches the registries and session from Context at each call; subclasses can
            // override this to change or skip the heuristics.
            var heuristicsRegistry = Context.GetService<Data.ColumnHeuristics.ColumnHeuristicsRegistry>();
            var methodRegistry = Context.GetService<Computations.GlobalMethodRegistry>();
            var cxxSession = Context.GetService<CxxSession>();

            return heuristicsRegistry.ComputeHeuristics(methodRegistry, cxxSession, columns);
        }
    }
}
