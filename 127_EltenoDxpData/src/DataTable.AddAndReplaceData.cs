/*
 * Changes where a table's rows and columns come from by wrapping, splicing or swapping column
 * producers: appending rows, joining columns, applying transformations, replacing the data (also
 * with an external producer) and freezing a calculated column. Most mutating methods follow one
 * order inside Transactions.ExecuteTransaction and InternalTransaction: snapshot the primary key
 * columns, register the new producer in columnProducers, make it the root via columnProducer.Value
 * or splice it in with ReplaceChildWith, call ColumnProducerChanged, send a replace or update
 * event, refresh additional producers, then resolve data types in dependency order.
 * UpdateRowSelection remaps a selection according to UpdateReason and UpdateArgument, whose
 * argument types match those sent here. Measure calculation and a simple table hash round it out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.DataOperations;

namespace Elteno.Dxp.Data
{
    public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
    {
        /// <summary>
        /// Wraps originalProducer and newProducer in an AddRowsColumnProducer. If originalProducer
        /// is the root, the wrapper becomes the root and selections are extended by the appended
        /// row count. Otherwise the wrapper replaces originalProducer inside the tree and the
        /// change is reported as a data replacement. The returned result carries the wrapper as
        /// AddedProducer.
        /// </summary>
        internal ColumnsChangedResult AddRows(DataColumnProducer originalProducer, DataColumnProducer newProducer,
            AddRowsSettings settings, bool suppressDataSourcePrompting = false, string addRowsProducerKey = null)
        {
            Robustness.ValidateArgumentNotNull(nameof(originalProducer), originalProducer);
            Robustness.ValidateArgumentNotNull(nameof(newProducer), newProducer);
            Robustness.ValidateArgumentNotNull(nameof(settings), settings);
            // originalProducer is either compared with the root or replaced as a child, so it must
            // already be somewhere in the current producer tree.
            Robustness.Validate(Producer.AllProducersInTree.Contains(originalProducer), "The original producer must exist in the table.");
            ValidateNotExternal("Add Rows");

            // Assigned inside the nested lambdas and only read after both transactions have run.
            ColumnsChangedResult result = null;
            Transactions.ExecuteTransaction((() =>
            {
                InternalTransaction((() =>
                {
                    // True when rows are appended to the table's root producer itself rather than
                    // to a nested producer.
                    var replacingProducer = originalProducer == Producer;
                    // The primary key snapshot is taken only for the nested case and only with a
                    // valid primary key; otherwise it is null and the column list stays empty. The
                    // using block disposes it after SendReplaceDataEvent has received its columns.
                    using (var oldData = !replacingProducer && HasValidPrimaryKey ? GetPrimaryKeyForRefresh() : null)
                    {
                        //add old data columns in the refresh result if old data is present (replacing producer or new columns)
                        var columns = new List<CxxDataColumn>();
                        if (oldData != null)
                        {
                            for (var i = 0; i<oldData.ColumnCount; i++)
                                columns.Add(oldData.GetColumn(i));
                        }
                        // Captured before the producer change so the number of appended rows can
                        // be computed afterwards.
                        var changedCountBefore = RowCount;

                        var addRowsProducer = new AddRowsColumnProducer(originalProducer, newProducer, settings, addRowsProducerKey);

                        // Both producers are registered before either becomes part of the tree,
                        // with prompting suppressed when requested.
                        SuppressPrompting(suppressDataSourcePrompting, () =>
                        {
                            columnProducers.Add(newProducer);
                            columnProducers.Add(addRowsProducer);
                        });
                        if (replacingProducer)
                        {
                            columnProducer.Value = addRowsProducer;
                        }
                        else
                        {
                            addRowsProducer.ForceColumnsRuntimeProperty();
                            Producer.ReplaceChildWith(originalProducer, addRowsProducer);
                        }
                        // Called only after the new producer has been placed under the wrapper.
                        newProducer.EmbedIfNeeded();
                        // ColumnsChangedBehavior.None keeps existing names and order, unlike
                        // AddTransformations and ReplaceData, which rename and reorder to match
                        // the producer.
                        result = ColumnProducerChanged(ColumnsChangedBehavior.None, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
                        result.AddedProducer = addRowsProducer;

                        if (replacingProducer)
                        {
                            // Example: 100 rows before and 130 after sends an
                            // AddRowsSelectionUpdateArgument of 30. If the count dropped, no event
                            // is sent.
                            if (RowCount>=changedCountBefore)
                            {
                                SendUpdateArgumentEvent(new AddRowsSelectionUpdateArgument(RowCount-changedCountBefore), true);
                            }
                        }
                        else
                        {
                            // Passes the old primary key columns and the new row count so existing
                            // selections can be mapped onto the replaced rows.
                            SendReplaceDataEvent(columns, RowCount);
                        }

                        RefreshAdditionalProducers();
                    }
                    // Runs after the snapshot is disposed but still inside InternalTransaction, so
                    // data types are resolved against the final column set.
                    EnsureAllDataTypeInvariants();
                }));
                // Runs after the inner transaction completes but still inside the outer one.
                result.AddInvalidColumns(Columns);
                TryCacheDistinctValueCount();
            }));
            // Runs after both transactions have finished.
            ValidateColumnOwnership();
            return result;
        }

        /// <summary>
        /// Joins columns from newProducer through an AddColumnsColumnProducer, with the same root
        /// versus nested split as AddRows. For the root case a join mapping column is built from
        /// the producer's view result and sent as an AddColumnsSelectionUpdateArgument. Here the
        /// event is sent before ColumnProducerChanged, whereas AddRows sends it after.
        /// </summary>
        internal ColumnsChangedResult AddColumns(DataColumnProducer originalProducer, DataColumnProducer newProducer,
            AddColumnsSettings settings, bool suppressDataSourcePrompting = false, string addColumnsProducerKey = null)
        {
            Robustness.ValidateArgumentNotNull(nameof(originalProducer), originalProducer);
            Robustness.ValidateArgumentNotNull(nameof(newProducer), newProducer);
            Robustness.ValidateArgumentNotNull(nameof(settings), settings);
            Robustness.Validate(Producer.AllProducersInTree.Contains(originalProducer), "The original producer must exist in the table.");
            ValidateNotExternal("Add Columns");

            ColumnsChangedResult result = null;
            Transactions.ExecuteTransaction((() =>
            {
                InternalTransaction((() =>
                {
                    var replacingProducer = originalProducer == Producer;

                    using (var oldData = !replacingProducer && HasValidPrimaryKey ? GetPrimaryKeyForRefresh() : null)
                    {
                        //add old data columns in the refresh result if old data is present (replacing producer or new columns)
                        var columns = new List<CxxDataColumn>();
                        if (oldData != null)
                        {
                            for (var i = 0; i < oldData.ColumnCount; i++)
                                columns.Add(oldData.GetColumn(i));
                        }

                        var addColumnsProducer = new AddColumnsColumnProducer(originalProducer, newProducer, settings, addColumnsProducerKey);

                        SuppressPrompting(suppressDataSourcePrompting, () =>
                        {
                            columnProducers.Add(newProducer);
                            columnProducers.Add(addColumnsProducer);
                        });
                        if (replacingProducer)
                        {
                            columnProducer.Value = addColumnsProducer;
                        }
                        else
                        {
                            addColumnsProducer.ForceColumnsRuntimeProperty();
                            Producer.ReplaceChildWith(originalProducer, addColumnsProducer);
                        }
                        newProducer.EmbedIfNeeded();

                        if (replacingProducer)
                        {
                            // The view result supplies the session, column id, table id and origin
                            // of the join mapping column, which is wrapped as an integer column.
                            var viewResult = addColumnsProducer.GetViewResult();
                            // The Guid suffix gives every call a distinct column name, so repeated
                            // joins never collide.
                            var joinMappingColumn =
                                (CxxDataColumn<int>)CxxDataColumn.Create(viewResult.Session,
                                    Context.GetService<GlobalMethodRegistry>(), DataType.Integer.DefaultProperties,
                                    viewResult.JoinMappingColumnId, viewResult.TableId, "JoinRemapping" + Guid.NewGuid(),
                                    viewResult.JoinMappingOrigin);
                            SendUpdateArgumentEvent(new AddColumnsSelectionUpdateArgument(joinMappingColumn), true);
                        }
                        else
                        {
                            //decorate refreshed data columns in the store with original column info to avoid unncessary invalidation
                            //after the producer to store refresh. When this refresh runs it will not contain some of the renamed 
                            //columns returned by the new producer. If the original columns appear i the refresh new indentifiers
                            //are created for the columns in the store. This can trigger unnecessary invalidation to the update
                            //of the the active run time colums.
                            SendReplaceDataEvent(columns, RowCount);
                        }

                        // Columns are matched without renaming or reordering, so names from the
                        // joined producer are kept as they are.
                        result = ColumnProducerChanged(ColumnsChangedBehavior.None, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
                        result.AddedProducer = addColumnsProducer;

                        RefreshAdditionalProducers();
                    }
                    EnsureAllDataTypeInvariants();
                }));
                result.AddInvalidColumns(Columns);
                TryCacheDistinctValueCount();
            }));

            return result;
        }

        /// <summary>
        /// Forces every column to resolve its data type now, in hard-dependency order, so a column
        /// is resolved only after the columns it depends on.
        /// </summary>
        internal void EnsureAllDataTypeInvariants()
        {
            //We want to make sure that our columns resolve the data type in the order of the hard dependency and not be lazily evaluated.
            List<IDependentComponent> sortedComponents;
            IEnumerable<DataColumn> columns;
            // If the sort reports failure, the columns are processed in their existing order
            // instead.
            if (TopologicalSort.SortTopologically(Columns, component => component.GetHardDependencies(), out sortedComponents))
            {
                columns = sortedComponents.Cast<DataColumn>().ToList();
            }
            else
            {
                columns = Columns;
            }
            foreach (var col in columns)
            {
                // Example: if column C hard-depends on A and B, a successful sort places A and B
                // before C, so their types are settled when C's is checked.
                col.EnsureInvariantHolds(DataColumn.PropertyNames.DataType);
            }
        }

        /// <summary>
        /// Adds a new transformation to this table. If there are rows selected in the table when this is done,
        /// only the rows selected in the original columns will be retrieved through the transformation.
        /// </summary>
        /// <param name="transformation">The transformation to add.</param>
        /// <returns>The result of the changes to the table.</returns>
        [ApiVersion("7.8.0")]
        public ColumnsChangedResult AddTransformation(DataTransformation transformation)
        {
            Robustness.ValidateArgumentNotNull("transformation", transformation);
            // A single transformation goes through the same path as a list with one element.
            return AddTransformations(new List<DataTransformation>() { transformation });
        }

        /// <summary>
        /// Adds a set of new transformations to this table. If there are rows selected in the table when this is done,
        /// only the rows selected in the original columns will be retrieved through the transformations.
        /// </summary>
        /// <param name="transformations">The transformations to add.</param>
        /// <returns>The result of the changes to the table.</returns>
        [ApiVersion("7.8.0")]
        public ColumnsChangedResult AddTransformations(IEnumerable<DataTransformation> transformations)
        {
            Robustness.ValidateArgumentNotNull("transformations", transformations);            
            ValidateNotExternal("Add Transformations");
            // The flow reads from the current root producer and is named after the table. Passing
            // Producer as originalProducer makes the transformation producer the new root.
            return AddTransformations(Producer, new DataFlow(new DataColumnProducerDataSource(Producer), transformations, Name));
        }

        /// <summary>
        /// Services are resolved eagerly here, but the producer itself is built later by the
        /// callback, inside the transaction.
        /// </summary>
        internal ColumnsChangedResult AddTransformations(DataColumnProducer originalProducer, DataFlow flow)
        {           
            Robustness.ValidateArgumentNotNull("flow", flow);
            var pool = Context.GetService<DataPool>();
            var dataManager = Context.GetService<DataManager>();
            var session = Context.GetService<CxxSession>();
            var methodRegistry = Context.GetService<GlobalMethodRegistry>();
            return AddTransformations(originalProducer, () => new DataTransformationColumnProducer(pool, dataManager, this, session, methodRegistry, originalProducer, flow));
        }

        /// <summary>
        /// Same as the flow overload, but the producer is built from an already prepared
        /// ProducerReadyResult.
        /// </summary>
        internal ColumnsChangedResult AddTransformations(DataColumnProducer originalProducer, ProducerReadyResult result)
        {
            Robustness.ValidateArgumentNotNull("result", result);
            var pool = Context.GetService<DataPool>();
            var dataManager = Context.GetService<DataManager>();
            var session = Context.GetService<CxxSession>();
            var methodRegistry = Context.GetService<GlobalMethodRegistry>();
            return AddTransformations(originalProducer, () => new DataTransformationColumnProducer(result, dataManager, this, originalProducer));
        }

        /// <summary>
        /// Core of AddTransformations. Unlike AddRows and AddColumns, it takes the primary key
        /// snapshot whenever the key is valid, root or not, and it always reports the change as a
        /// data replacement.
        /// </summary>
        private ColumnsChangedResult AddTransformations(DataColumnProducer originalProducer, Func<DataTransformationColumnProducer> producerCreator)
        {
            Robustness.ValidateArgumentNotNull("producerCreator", producerCreator);
            Robustness.ValidateArgumentNotNull("originalProducer", originalProducer);
            Robustness.Validate(Producer.AllProducersInTree.Contains(originalProducer), "The original producer must exist in the table.");
            ValidateNotExternal("Add Transformations");

            ColumnsChangedResult result = null;
            Transactions.ExecuteTransaction((() =>
            {
                InternalTransaction((() =>
                {
                    using (var oldData = HasValidPrimaryKey ? GetPrimaryKeyForRefresh() : null)
                    {
                        //add old data columns in the refresh result if old data is present
                        var columns = new List<CxxDataColumn>();
                        if (oldData != null)
                        {
                            for (var i = 0; i < oldData.ColumnCount; i++)
                                columns.Add(oldData.GetColumn(i));
                        }

                        // The creator runs only here, so the producer is constructed inside both
                        // transactions.
                        var producer = producerCreator();
                        columnProducers.Add(producer);

                        if (originalProducer == Producer)
                        {
                            columnProducer.Value = producer;
                        }
                        else
                        {
                            producer.ForceColumnsRuntimeProperty();
                            Producer.ReplaceChildWith(originalProducer, producer);
                        }

                        // Existing columns are renamed and reordered to follow the transformed
                        // producer's output.
                        result = ColumnProducerChanged(ColumnsChangedBehavior.RenameColumnsToMatchProducer |
                                                       ColumnsChangedBehavior.ReorderColumnsToMatchProducer,
                            DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);

                        SendReplaceDataEvent(columns, RowCount);

                        RefreshAdditionalProducers();
                    }
                    EnsureAllDataTypeInvariants();
                }));
                result.AddInvalidColumns(Columns);
                TryCacheDistinctValueCount();
            }));

            ValidateColumnOwnership();
            return result;
        }

        /// <summary>
        /// Lists every table in the ancestor DataManager whose DependsOnDataTables includes this
        /// table.
        /// </summary>
        internal List<DataTable> TablesThatWillBeEmdeddedByReplaceWithExternal()
        {
            var mgr = Context.GetAncestor<DataManager>();
            var res = new List<DataTable>();
            foreach (var dt in mgr.Tables)
            {
                if (!dt.DependsOnDataTables.Contains(this))
                    continue;
                res.Add(dt);
            }
            return res;
        }
        
        /// <summary>
        /// Overload for callers that need only the columns, discarding the set of producers to
        /// keep.
        /// </summary>
        internal List<DataColumn> ColumnsToRemoveBeforeReplaceWithExternal(DataAdapterCapabilities capabilities)
        {
            HashSet<DataColumnProducer> unused;
            return ColumnsToRemoveBeforeReplaceWithExternal(capabilities, out unused);
        }

        /// <summary>
        /// Splits the columns for ReplaceWithExternal. producersToKeep starts with every producer
        /// in the current tree. A column whose source producer is in that tree is neither removed
        /// nor added again. A column whose source reports KeepWhenReplacingWithExternalTable is
        /// kept, and its producer, if any, joins the keep set. Any other column is returned for
        /// removal. Example: a column from a producer outside the tree whose source returns false
        /// is removed.
        /// </summary>
        internal List<DataColumn> ColumnsToRemoveBeforeReplaceWithExternal(DataAdapterCapabilities capabilities, out HashSet<DataColumnProducer> producersToKeep)
        {
            var columnsToRemove = new List<DataColumn>();
            var existingProducers = Producer.AllProducersInTree;
            producersToKeep = new HashSet<DataColumnProducer>();
            producersToKeep.AddRange(existingProducers);
            foreach (var col in Columns)
            {
                var source = col.Source;
                var prod = source.Producer;
                if (prod != null && existingProducers.Contains(prod))
                {
                    continue;
                }
                if (source.KeepWhenReplacingWithExternalTable(capabilities))
                {
                    if (prod != null)
                    {
                        producersToKeep.Add(source.Producer);
                    }
                    continue;
                }
                columnsToRemove.Add(col);
            }
            return columnsToRemove;
        }

        internal ColumnsChangedResult ReplaceWithExternal(DataColumnProducer producer)
        {
            // Only producers implementing IConnectorInDbColumnProducer are accepted; their
            // connection's consolidated capabilities decide which columns survive.
            var actualProducer = producer as IConnectorInDbColumnProducer;
            Robustness.Validate(actualProducer != null, "Tried to replace with a non-external producer.");
            var capabilities = actualProducer.DataConnectionReference.ConsolidatedCapabilities;
            ColumnsChangedResult result = null;
            // Removing columns and producers and then replacing the data share one transaction.
            Transactions.ExecuteTransaction(() =>
            {
                HashSet<DataColumnProducer> producers;
                var removed = ColumnsToRemoveBeforeReplaceWithExternal(capabilities, out producers);
                // Columns.Remove is skipped when nothing needs removing.
                if (removed.Count > 0)
                {
                    Columns.Remove(removed);
                }
                // Producers outside the keep set are removed before ReplaceData installs the
                // external producer.
                foreach (var p in Producers)
                {
                    if (!producers.Contains(p))
                        RemoveProducer(p);
                }
                result = ReplaceData(producer);
            });
            return result;
        }

        /// <summary>
        /// Makes producer the new root and drops every producer of the previous tree from
        /// columnProducers. Columns are renamed and reordered to match, and a match prompt may be
        /// shown unless suppressed.
        /// </summary>
        internal ColumnsChangedResult ReplaceData(DataColumnProducer producer, bool suppressDataSourcePrompting = false)
        {
            Robustness.ValidateArgumentNotNull("producer", producer);

            ColumnsChangedResult result = null;
            Transactions.ExecuteTransaction((() =>
                {
                    InternalTransaction((() =>
                        {
                            using (var oldData = HasValidPrimaryKey ? GetPrimaryKeyForRefresh() : null)
                            {
                                var columns = new List<CxxDataColumn>();
                                if (oldData != null)
                                {
                                    for (var i = 0; i < oldData.ColumnCount; i++)
                                        columns.Add(oldData.GetColumn(i));
                                }
                                // Captured before the root is swapped, so the set lists the old
                                // tree's producers.
                                var originalProducersInTree = Producer.AllProducersInTree;
                                SuppressPrompting(suppressDataSourcePrompting, () => columnProducers.Add(producer));
                                columnProducer.Value = producer;
                                // Runs after the new root is registered and installed, removing
                                // each old-tree producer from the registry.
                                columnProducers.RemoveAll(originalProducersInTree.Contains);
                                producer.EmbedIfNeeded();

                                // Unlike the other methods, this may prompt for a column match and
                                // uses the default signature matching.
                                result = ColumnProducerChanged(ColumnsChangedBehavior.RenameColumnsToMatchProducer |
                                                               ColumnsChangedBehavior.ReorderColumnsToMatchProducer |
                                                               ColumnsChangedBehavior.PromptForMatchIfNeeded, DataColumnSignature.MatchBehavior.Default);

                                SendReplaceDataEvent(columns, RowCount);
                                RefreshAdditionalProducers();
                            }

                            EnsureAllDataTypeInvariants();
                        }));
                    result.AddInvalidColumns(Columns);
                    TryCacheDistinctValueCount();
                }));
            ValidateColumnOwnership();
            return result;
        }

        /// <summary>
        /// This method should only be called by Add/Remove/TransformationResult.
        /// </summary>
        /// <remarks>
        /// Called on the DataTable, remove all calculated columns with producer == producer 
        /// </remarks>
        [DoNotUseOutsideAssembly]
        internal void RemoveAdditionalColumnProducer(DataColumnProducer producer)
        {
            // Columns are collected first, so Columns is not modified while it is being
            // enumerated. Only columns backed by a CalculationColumnImpl of this producer are
            // selected.
            IList<DataColumn> columnsToRemove = new List<DataColumn>();
            foreach (var column in Columns)
            {
                CalculationColumnImpl calcColumnImpl = column.Source as CalculationColumnImpl;
                if (calcColumnImpl != null && calcColumnImpl.Producer == producer)
                {
                    columnsToRemove.Add(column);
                }
            }

            // The columns and their producer are removed together in one internal transaction.
            InternalTransaction(() =>
            {
                Columns.Remove(columnsToRemove);
                columnProducers.Remove(producer);
            });
        }

        internal DataValue CalculateMeasure(string expression, Selection mask, out IDataFormatter formatter)
        {
            // Evaluates the expression against this table, limited by mask, and returns the
            // formatter chosen by the calculation.
            return CalculateMeasureCore(this, expression, mask, out formatter);
        }

        internal string CalculateFormattedMeasure(string expression, Selection baseMask, IDataFormatter resultValueColumnFormatter)
        {
            // A formatter supplied by the caller takes precedence; the calculation's formatter is
            // used only when none is given.
            IDataFormatter formatter = resultValueColumnFormatter;
            IDataFormatter valueFormatter;
            DataValue dataValue = CalculateMeasureCore(this, expression, baseMask, out valueFormatter);
            if (formatter == null)
            {
                formatter = valueFormatter;
            }
            // A null result is rendered through FormatInvalid instead of Format.
            if (dataValue.IsNullValue)
            {
                return formatter.FormatInvalid(null);
            }
            return formatter.Format(dataValue.ValidValue);
        }

        /// <summary>
        /// Converts a selection made before the last data change into one for the current rows,
        /// choosing a visitor by UpdateReason. None requires every index set to already have
        /// capacity RowCount, and returns the selection unchanged. Replaced returns null when there
        /// is no primary key mapping. RowsRemoved and ColumnJoin throw when their argument data is
        /// missing. RowsAdded needs no argument check.
        /// </summary>
        internal Selection UpdateRowSelection(Selection selection, bool fillNewValues)
        {
            TransformSelectionVisitor visitor;
            switch (UpdateReason)
            {
                // No update argument means that the selection has to have the wanted 
                // dimension, for example when an existing DataColumn gets a new CxxDataColumn.
                case RowSelectionUpdateReason.None:
                    var sicsv = new IndexSetCollectorSelectionVisitor();
                    selection.Accept(sicsv);
                    // Example: with RowCount 50, an index set of capacity 40 throws, because no
                    // reason was recorded to resize it.
                    if (sicsv.IndexSets.Any(indexSet => indexSet.Capacity != RowCount))
                    {
                        throw new InvalidOperationException("No reason given and selection still needs update.");
                    }
                    return selection;
                case RowSelectionUpdateReason.Replaced:
                    var rdusua = UpdateArgument as ReplaceDataSelectionUpdateArgument;
                    if (rdusua != null && rdusua.PrimaryKeyMapping != null)
                    {
                        visitor = new ReplaceDataTransformSelectionVisitor(this, rdusua.PrimaryKeyMapping, fillNewValues);
                    }
                    else
                    {
                        return null;
                    }
                    break;
                case RowSelectionUpdateReason.RowsRemoved:
                    var rrusa = UpdateArgument as RemoveRowsSelectionUpdateArgument;
                    if (rrusa == null || rrusa.RemovedRows == null)
                    {
                        throw new InvalidOperationException("RowsRemoved reason given but no data is stored.");
                    }
                    visitor = new RemoveRowsTransformSelectionVisitor(this, rrusa);
                    break;
                case RowSelectionUpdateReason.RowsAdded:
                    visitor = new AddRowsTransformSelectionVisitor(this, fillNewValues);
                    break;
                case RowSelectionUpdateReason.ColumnJoin:
                    var cjusa = UpdateArgument as AddColumnsSelectionUpdateArgument;
                    if (cjusa == null || cjusa.JoinResult == null)
                    {
                        throw ExceptionHelper.InvalidOperation("ColumnJoin reason given but no data is stored.");
                    }
                    visitor = new ColumnJoinTransformSelectionVisitor(this, cjusa);
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Invalid update reason.");
            }
            // The visitor walks the selection and builds the transformed result, which is then
            // returned.
            selection.Accept(visitor);
            return visitor.GetTransformedSelection();
        }
        
        [Protected]
        [DoNotUseOutsideAssembly]
        internal void AddColumnProducer(DataColumnProducer dcp)
        {
            // Registers the producer and makes it the root directly, with none of the refresh or
            // event steps the other methods perform.
            columnProducers.Add(dcp);
            columnProducer.Value = dcp;
        }

        internal void AddAdditionalProducer(DataColumnProducer additionalProducer)
        {
            // Registers the producer and adds the calculation columns it provides to Columns.
            columnProducers.Add(additionalProducer);
            Columns.AddCalculationColumns(additionalProducer);
        }

        /// <summary>
        /// Turns a calculated column into a frozen column backed by a copy of its current data. The
        /// column keeps its identity but gets a Frozen source. The old root is wrapped in a
        /// FrozenColumnProducer that supplies the copied data. The column is also removed from its
        /// original producer, so that producer no longer computes it.
        /// </summary>
        internal void Freeze(DataColumn dataColumn)
        {
            InternalTransaction(() =>
            {
                //1. Is column a calculation column. It should not freeze on frozen / non calculated columns
                if (dataColumn.Properties.ColumnType == DataColumnType.Frozen)
                {
                    throw ExceptionHelper.InvalidOperation("The column is already frozen");
                }

                //2. Is column in the producer tree
                if (dataColumn.Source.Producer != null)
                {
                    // Columns produced by a table producer in the tree are rejected; only columns
                    // from other producers can be frozen.
                    if (dataColumn.Source.Producer.IsTableProducer)
                        throw ExceptionHelper.InvalidOperation("The column should not be part of the producer tree");
                }

                // Freeze
                DataColumnProducer originalProducer = Producer;
                CxxDataColumn cxxDataColumn = dataColumn.Source.ImplementationColumn;

                // Make sure no name conflicts will be created
                var allPersistedNames = new HashSet<string>(from col in originalProducer
                                                            select col.Properties.Name,
                                                           StringComparer.OrdinalIgnoreCase);
                string newName;
                if (allPersistedNames.Contains(dataColumn.Name))
                {
                    bool wasRenamed;
                    newName = NameString.CreateUniqueNameUsingSet(
                        Localization.Format(Elteno.Dxp.Data.Properties.Resources.FrozenColumnNamePattern, dataColumn.Name), allPersistedNames, out wasRenamed);
                }
                else
                {
                    newName = dataColumn.Name;
                }

                // Clone the CxxDataColumn, but rename it to ensure no conflicts.
                var newProps = new ImmutableDataColumnPropertiesBuilder(cxxDataColumn.Properties);
                // Specify the new column name
                newProps.Name = newName;
                // From here cxxDataColumn refers to the renamed copy, which is the one cloned and
                // wrapped below.
                cxxDataColumn = cxxDataColumn.WithNewProperties(newProps.Build());
                // Set all the data column source backing properties on the new DataColumnImpl.
                var builder = new ImmutableDictionaryBuilder<string, object>();
                // Copies every assigned property except ColumnType, so the new impl's Frozen type
                // is not overwritten.
                foreach (KeyValuePair<string, object> propertyPair in dataColumn.Source.DataPropertyContainer.AssignedProperties)
                {
                    // Make sure that a new ColumnType  is assigned by just assigning all from the above and the new frozen ColumnType above
                    if (!propertyPair.Key.Equals("ColumnType", StringComparison.OrdinalIgnoreCase))
                    {
                        builder.Add(propertyPair.Key, propertyPair.Value);
                    }
                }
                // Maintain the column expression property for calculated columns.
                var oldCCI = dataColumn.Source as CalculatedColumnImpl;
                if (oldCCI != null)
                {
                    var oldCCP = oldCCI.Producer as CalculatedColumnProducer;
                    if (oldCCP != null)
                    {
                        // Keeps the calculated column's expression as a property on the frozen
                        // column.
                        builder["Expression"] = oldCCP.Expression;
                    }
                }

                var newImpl = new SourceColumnImpl(Context.GetService<DataManager>().Properties, newName, DataColumnType.Frozen, builder.Build());
                                                           
                // Remove the DataColumn from the producer so it will not cause the whole thing to be frozen.                                       
                var removedCalculationColumn = new DataColumnSignature(dataColumn.Source);
                CreateRemoveColumnsProducerIfNecessary((p => p == dataColumn.Source.Producer),
                    p => new[] { removedCalculationColumn });

                // Captured before Source is replaced, after which Source.Producer would refer to
                // the new impl.
                var oldProducer = dataColumn.Source.Producer;
                var session = Context.GetService<CxxSession>();
                session.ColumnManager.CloneColumn(cxxDataColumn.Id);
                
                // Assign the new producer and define
                var frozenProducer = new FrozenColumnProducer(cxxDataColumn, originalProducer);
                columnProducers.Add(frozenProducer);
                dataColumn.Source = newImpl;
                columnProducer.Value = frozenProducer;
                if (oldProducer != null)
                {
                    // Only a column that had a producer notifies it of the removal.
                    oldProducer.HandleColumnRemoval(new[] { removedCalculationColumn});
                }
                RefreshAdditionalProducers();

                EnsureAllDataTypeInvariants();
            });
            ValidateColumnOwnership();
        }

        /// <summary>
        /// Hashes the table id. External tables also hash externalTableReferesh and whatever values
        /// the producer adds, so for a non-external table the hash depends only on its id.
        /// </summary>
        internal HashValue ComputeSimpleHashValue()
        {
            var builder = HashValueBuilder.CreateHashValueBuilder();
            builder.Add(Id.ToString());

            if (IsExternal)
            {
                builder.Add(externalTableReferesh.Value);
                Producer.AddAdditionalHashValuesForSimpleTableHashValue(builder);
            }

            return builder.Build();
        }
    }
}
