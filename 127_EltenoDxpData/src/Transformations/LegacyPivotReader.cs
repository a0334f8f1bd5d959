/*
 * Reads the whole input row reader once, inside the constructor, and turns it into a pivoted table
 * held in memory. Input rows are grouped by their identity-column values, and each distinct
 * combination of category-column values adds one output column per value column; transfer columns
 * are aggregated per identity group only. Two PositionProvider tries map each row to an identity
 * group index and a category index, and accumulator caches aggregate per index. After the scan,
 * each accumulator's results are copied into a buffered cursor, and MoveNextCore steps through all
 * of those cursors together.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Text;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

using System.Linq;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Transformations
{
    [DoNotUseOutsideAssembly]
    internal sealed class LegacyPivotReader : DataRowReader
    {
        /// <summary>
        /// Taken from the input at construction, because the input reader itself is not kept as a
        /// field; GetResultPropertiesCore builds the output properties from it.
        /// </summary>
        private readonly ResultProperties inputResultProperties;

        /// <summary>
        /// Map the current input row's identity or category values to a dense index: 0 for the
        /// first distinct combination, 1 for the next new one, and so on. Both are set to null once
        /// the pivot ends.
        /// </summary>
        private PositionProvider identityProvider;
        private PositionProvider categoryProvider;

        /// <summary>
        /// Each column group keeps a column list and a cursor list in the same order, and value and
        /// transfer columns also have a parallel aggregation list, so index i names the same source
        /// column in all of them.
        /// </summary>
        private readonly IList<DataRowReaderColumn> identityColumns;
        private readonly IList<DataValueCursor> identityCursors;
        private readonly IList<DataRowReaderColumn> categoryColumns;
        private readonly IList<DataValueCursor> categoryCursors;

        private readonly IList<DataRowReaderColumn> valueColumns;
        private readonly IList<DataValueCursor> valueCursors;
        private readonly IList<string> valueAggregations;

        private readonly IList<DataRowReaderColumn> transferColumns;
        private readonly IList<DataValueCursor> transferCursors;
        private readonly IList<string> transferAggregations;
        /// <summary>
        /// Signatures not found in the input; they are skipped, so they add no entry to any of the
        /// parallel lists.
        /// </summary>
        private readonly IList<DataColumnSignature> missingColumns = new List<DataColumnSignature>();

        private readonly string categorySeparator;
        private readonly string resultNamingExpression = Resources.PivotResultNamingExpression;
        private readonly string transferNamingExpression = "%A(%T)";
        /// <summary>
        /// Output columns in creation order: identity columns, then transfer columns, then, for
        /// each category in first-seen order, one column per value column. Entry k pairs with
        /// resultAccumulators[k] and, after the pivot, with resultCache[k].
        /// </summary>
        private readonly IList<DataRowReaderColumn> resultColumns;
        private readonly IList<BufferedDataValueCursor> resultCache;
        /// <summary>
        /// Identity groups seen so far, which is one past the highest identity position handed out;
        /// a position not below it marks a new group.
        /// </summary>
        private int identityRowCount;
        private int categoryRowCount;

        // Transformation context
        private readonly ImportContext importContext;
        /// <summary>
        /// One cache per category position, indexed by that position; each holds the accumulators
        /// for every value column of its category.
        /// </summary>
        private readonly List<AccumulatorCache> valueCaches;
        /// <summary>
        /// Holds the accumulators of identity and transfer columns, which are aggregated per
        /// identity group regardless of category.
        /// </summary>
        private readonly AccumulatorCache transferCache;
        private readonly List<LegacyGroupAccumulator> resultAccumulators;

        /// <summary>
        /// Does all the work up front: it resolves columns, builds the tries over the resolved
        /// cursors, reads every input row and then rewinds the input. The tries must be built after
        /// LookupColumns, because PositionProvider copies the cursor list it is given.
        /// </summary>
        public LegacyPivotReader(ImportContext importContext,
            DataRowReader input,
            IEnumerable<DataColumnSignature> identityColumns,
            IEnumerable<DataColumnSignature> categoryColumns,
            IEnumerable<ColumnAggregation> valueColumns,
            IEnumerable<ColumnAggregation> transferColumns,
            string resultNamingExpression,
            string transferNamingExpression,
            string categorySeparator)
        {
            this.importContext = importContext;
            resultAccumulators = new List<LegacyGroupAccumulator>();
            valueCaches = new List<AccumulatorCache>();
            transferCache = new AccumulatorCache();

            inputResultProperties = input.ResultProperties;
            this.categorySeparator = categorySeparator;

            identityRowCount = 0;
            categoryRowCount = 0;

            this.identityColumns = new List<DataRowReaderColumn>();
            this.categoryColumns = new List<DataRowReaderColumn>();
            this.valueColumns = new List<DataRowReaderColumn>();
            this.transferColumns = new List<DataRowReaderColumn>();

            identityCursors = new List<DataValueCursor>();
            categoryCursors = new List<DataValueCursor>();
            valueCursors = new List<DataValueCursor>();
            transferCursors = new List<DataValueCursor>();

            valueAggregations = new List<string>();
            transferAggregations = new List<string>();

            this.resultNamingExpression = resultNamingExpression;
            this.transferNamingExpression = transferNamingExpression;

            resultColumns = new List<DataRowReaderColumn>();
            resultCache = new List<BufferedDataValueCursor>();

            LookupColumns(input, identityColumns, categoryColumns, valueColumns, transferColumns);

            identityProvider = new PositionProvider(identityCursors);
            categoryProvider = new PositionProvider(categoryCursors);

            PerformPivot(input);

            input.Reset();
        }

        /// <summary>
        /// Resolves each requested signature against the input columns, allowing differing types; a
        /// null sequence counts as empty. A value column whose lookup fails is dropped, so every
        /// later value column moves down one index, and ConfiguredPosition later records that
        /// shifted index.
        /// </summary>
        private void LookupColumns(DataRowReader input,
            IEnumerable<DataColumnSignature> identityColumns,
            IEnumerable<DataColumnSignature> categoryColumns,
            IEnumerable<ColumnAggregation> valueColumns,
            IEnumerable<ColumnAggregation> transferColumns)
        {
            if (identityColumns != null)
            {
                foreach (DataColumnSignature signature in identityColumns)
                {
                    DataRowReaderColumn target;
                    if (LookupColumn(signature, input.Columns, out target))
                    {
                        this.identityColumns.Add(target);
                        identityCursors.Add(target.Cursor);
                    }
                }
            }

            if (categoryColumns != null)
            {
                foreach (DataColumnSignature signature in categoryColumns)
                {
                    DataRowReaderColumn target;
                    if (LookupColumn(signature, input.Columns, out target))
                    {
                        this.categoryColumns.Add(target);
                        categoryCursors.Add(target.Cursor);
                    }
                }
            }

            if (valueColumns != null)
            {
                foreach (ColumnAggregation columnAggregation in valueColumns)
                {
                    DataRowReaderColumn target;
                    if (LookupColumn(columnAggregation.Column, input.Columns, out target))
                    {
                        string aggregation = columnAggregation.Aggregation;

                        // A null or empty aggregation becomes "None", which
                        // InitializeValueAggregations leaves out of the result label.
                        if (string.IsNullOrEmpty(aggregation))
                        {
                            aggregation = "None";
                        }

                        valueAggregations.Add(aggregation);
                        this.valueColumns.Add(target);
                        valueCursors.Add(target.Cursor);
                    }
                }
            }

            if (transferColumns != null)
            {
                foreach (ColumnAggregation columnAggregation in transferColumns)
                {
                    DataRowReaderColumn target;
                    if (LookupColumn(columnAggregation.Column, input.Columns, out target))
                    {
                        string aggregation = columnAggregation.Aggregation;

                        // Same default as for value columns, but CreateTransferColumn puts "None"
                        // into its %A placeholder unchanged.
                        if (string.IsNullOrEmpty(aggregation))
                        {
                            aggregation = "None";
                        }

                        transferAggregations.Add(aggregation);
                        this.transferColumns.Add(target);
                        transferCursors.Add(target.Cursor);
                    }
                }
            }
        }

        /// <summary>
        /// On a miss, target is null, the signature is recorded in missingColumns and false is
        /// returned.
        /// </summary>
        private bool LookupColumn(DataColumnSignature signature, DataRowReaderColumnCollection columns, out DataRowReaderColumn target)
        {
            if (columns.TryGetColumnAllowingDifferentTypes(signature, out target))
            {
                return true;
            }

            target = null;
            missingColumns.Add(signature);
            return false;
        }

        /// <summary>
        /// Runs the row scan inside a progress subtask, then turns the accumulators into buffered
        /// result cursors. On both success and failure the finally block drops the accumulators,
        /// the value caches and both tries, so after construction the pivoted data lives in
        /// resultCache.
        /// </summary>
        private void PerformPivot(DataRowReader input)
        {
            try
            {
                ProgressService.CurrentProgress.ExecuteSubtask(@"Pivoting", new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Resources.Progress_ReadingData, false), () =>
                {
                    int columnPos = -1; // no first row yet.

                    while (input.MoveNext())
                    {
                        // After the first row, columnPos holds the number of identity plus
                        // transfer columns, the fixed offset where per-category value columns
                        // begin; later rows reuse it unchanged.
                        if (columnPos < 0)
                        {
                            // First row is special and initializes all columns
                            columnPos = InitWithFirstRow();
                        }
                        else
                        {
                            // Positions are handed out densely, so a position not below
                            // identityRowCount is exactly the next new group. That group slot is
                            // added to the transfer cache and to every value cache created so far,
                            // so all caches keep one slot per group.
                            int identityPos = identityProvider.GetPosition();

                            if (identityPos >= identityRowCount)
                            {
                                identityRowCount++;
                                transferCache.AddResult();
                                foreach (AccumulatorCache cache in valueCaches)
                                {
                                    cache.AddResult();
                                }
                            }

                            // categoryRowCount is set to the position itself, not one past it, so
                            // a row that repeats the latest category re-enters
                            // InitializeValueAggregations, where the count check makes the call
                            // add nothing. Example: categories A, B, A, B give positions 0, 1, 0,
                            // 1; the third row skips the call, and the fourth re-enters it but
                            // creates nothing.
                            int categoryPosition = categoryProvider.GetPosition();

                            if (categoryPosition >= categoryRowCount)
                            {
                                categoryRowCount = categoryPosition;
                                InitializeValueAggregations(identityRowCount, columnPos, categoryPosition);
                            }

                            // Each row feeds the identity and transfer accumulators of its group,
                            // and only its own category's cache receives its value columns.
                            transferCache.Accumulate(identityPos);

                            // With no value columns there are no value caches, and this check
                            // skips the value step.
                            if (valueCaches.Count > categoryPosition)
                            {
                                valueCaches[categoryPosition].Accumulate(identityPos);
                            }

                            ProgressService.CurrentProgress.CheckCancel();
                            ProgressService.CurrentProgress.TryReportProgress();
                        }
                    }

                    // With no first row, identity and transfer columns are created without
                    // accumulators and no category columns exist, so resultCache stays empty and
                    // MoveNextCore reports no rows.
                    if (columnPos < 0)
                    {
                        // Input is empty, just add columns
                        for (int i = 0; i < identityCursors.Count; i++)
                        {
                            CreateIdentityColumn(i, false);
                        }

                        for (int i = 0; i < transferCursors.Count; i++)
                        {
                            CreateTransferColumn(i, false);
                        }
                    }
                });

                // Caches are terminated only after the last row has been accumulated and before
                // GetResults is read below.
                foreach (AccumulatorCache cache in valueCaches)
                {
                    cache.Terminate();
                }
                transferCache.Terminate();

                // resultAccumulators and resultColumns are parallel, so accumulator k writes
                // through column k's mutable cursor, and its buffer becomes resultCache[k].
                for (int accIdx = 0; accIdx < resultAccumulators.Count; accIdx++)
                {
                    LegacyGroupAccumulator accumulator = resultAccumulators[accIdx];

                    var bufCursor = BufferedDataValueCursor.Create(resultColumns[accIdx].Cursor);
                    resultCache.Add(bufCursor);

                    using (IEnumerator<DataValue> enumerator = accumulator.GetResults().GetEnumerator())
                    {
                        BufferedDataValueCursor cache = resultCache[accIdx];

                        // The type of the first result chooses the ExtractValues instantiation,
                        // and ExtractValues casts every later result to that same DataValue<T>, so
                        // one accumulator must yield a single value type. An accumulator with no
                        // results leaves its buffer empty.
                        if (enumerator.MoveNext())
                        {
                            if (enumerator.Current is DataValue<string>)
                            {
                                ExtractValues<string>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<double>)
                            {
                                ExtractValues<double>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<int>)
                            {
                                ExtractValues<int>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<decimal>)
                            {
                                ExtractValues<decimal>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<DateTime>)
                            {
                                ExtractValues<DateTime>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<BinaryLargeObject>)
                            {
                                ExtractValues<BinaryLargeObject>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<bool>)
                            {
                                ExtractValues<bool>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<long>)
                            {
                                ExtractValues<long>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<TimeSpan>)
                            {
                                ExtractValues<TimeSpan>(accIdx, enumerator, cache);
                            }
                            else if (enumerator.Current is DataValue<float>)
                            {
                                ExtractValues<float>(accIdx, enumerator, cache);
                            }
                            else
                            {
                                throw ExceptionHelper.InvalidOperation("Invalid cursor type.");
                            }
                        }

                        //Release the memory used by this accumulator now, it's not needed anymore
                        resultAccumulators[accIdx] = null;

                        // Rewind the write cursor, since the Import framework will use the resultCache as the new source
                        cache.Reset();
                    }

                    // Context switch = opportunity to cancel and report progress
                    ProgressService.CurrentProgress.CheckCancel();
                    ProgressService.CurrentProgress.TryReportProgress();
                }
            }
            catch (ImportException)
            {
                // Import failures release the accumulator data and propagate unchanged.
                resultAccumulators.Clear();
                valueCaches.Clear();
                throw;
            }
            catch (OutOfMemoryException ex)
            {
                // On out-of-memory, the large structures are released first, a one-time
                // large-object-heap compaction is requested and a collection is forced before the
                // ImportException reporting column and group counts is built.
                resultAccumulators.Clear();
                valueCaches.Clear();
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                MemoryInternals.RunTheActualGc(true, false);

                throw GetMemoryException(ex);
            }
            finally
            {
                // This also runs on success: the accumulators were consumed by the extraction
                // above, and positions are only needed during the scan.
                resultAccumulators.Clear();
                valueCaches.Clear();
                identityProvider = null;
                categoryProvider = null;
            }
        }

        /// <summary>
        /// Copies one accumulator's results into the buffer by assigning each value to the result
        /// column's mutable cursor and then writing it. A do-while loop is used because the
        /// caller's MoveNext has already moved onto the first element.
        /// </summary>
        private void ExtractValues<T>(int i, IEnumerator<DataValue> enumerator,
            BufferedDataValueCursor bufferedDataValueCursor)
        {
            var mutableDataValue = ((MutableValueCursor<T>)resultColumns[i].Cursor).MutableDataValue;
            do
            {
                mutableDataValue.AssignFromGeneric((DataValue<T>)enumerator.Current);
                bufferedDataValueCursor.Write();
                bufferedDataValueCursor.Read();
            }
            while (enumerator.MoveNext());
        }

        /// <summary>
        /// Builds the output column for a transfer column and, when createAccumulator is set, first
        /// registers its aggregation on the shared transfer cache; the empty-input path passes
        /// false. The label replaces %A with the aggregation and %T with the source name, so
        /// "%A(%T)" with Sum over Sales gives "Sum(Sales)". An empty label falls back to the
        /// localized empty-string text.
        /// </summary>
        private void CreateTransferColumn(int transferIndex, bool createAccumulator)
        {
            string aggregation = transferAggregations[transferIndex];
            DataRowReaderColumn sourceColumn = transferColumns[transferIndex];
            DataType dataType = sourceColumn.DataType;

            if (createAccumulator)
            {
                resultAccumulators.Add(transferCache.AddAggregationMethod(aggregation, sourceColumn, identityRowCount));
            }

            DataColumnProperties properties = sourceColumn.Properties.Propagate(importContext, true, dataType.Formatter, dataType);
            properties.SetProperty(PivotTransformation.ColumnCategoryProperty, "transfer");
            properties.SetProperty(PivotTransformation.SourceColumnExternalIdsProperty, "{" + (string)sourceColumn.Properties.GetProperty("ExternalId") + "}");
            properties.SetProperty(PivotTransformation.SourceColumnNamesProperty, "{" + sourceColumn.Name + "}");
            properties.SetProperty(PivotTransformation.SourceColumnTypesProperty, "{" + sourceColumn.DataType + "}");
            properties.SetProperty(PivotTransformation.ColumnNamingExpressionProperty, transferNamingExpression);
            properties.SetProperty(PivotTransformation.ConfiguredPosition, transferIndex);
            properties.SetProperty(PivotTransformation.AggregationMethodProperty, aggregation);

            string label = transferNamingExpression.ReplaceOrdinal("%A", aggregation).ReplaceOrdinal("%T", sourceColumn.Name);

            if (string.IsNullOrEmpty(label))
            {
                label = Resources.Formatter_EmptyString;
            }

            // It is not meaningful to continue with the transferred column, since a pivotcolumn has different values
            // than the original source column
            properties.ExternalId = null;
            properties.ExternalName = null;

            var resultColumn = new DataRowReaderColumn(label, dataType, properties, DataValueCursor.CreateMutableCursor(dataType), sourceColumn.ColumnOrigin);
            resultColumns.Add(resultColumn);
        }

        /// <summary>
        /// Identity columns are aggregated with First on the transfer cache, so each group keeps
        /// the value of its first row; all rows of a group share these values by the way the
        /// identity trie groups them. Unlike value and transfer columns, the output keeps the
        /// source name and type.
        /// </summary>
        private void CreateIdentityColumn(int identityColumnIndex, bool createResultAccumulator)
        {
            DataRowReaderColumn column = identityColumns[identityColumnIndex];
            if (createResultAccumulator)
            {
                resultAccumulators.Add(transferCache.AddAggregationMethod(@"First", column, identityRowCount));
            }

            DataColumnProperties properties = column.Properties.Propagate(importContext);
            properties.SetProperty(PivotTransformation.ColumnCategoryProperty, @"identity");
            properties.SetProperty(PivotTransformation.ConfiguredPosition, identityColumnIndex);

            var resultColumn = new DataRowReaderColumn(column.Name, column.DataType, properties, DataValueCursor.CreateMutableCursor(column.DataType), column.ColumnOrigin);
            resultColumns.Add(resultColumn);
        }

        /// <summary>
        /// Processes the first row like any later row, except that it creates the identity and
        /// transfer columns between counting the group and accumulating, so the first row is
        /// accumulated into their accumulators too. Both positions are 0 here because the tries are
        /// still empty. Returns the number of fixed columns: with 2 identity and 1 transfer column,
        /// 3.
        /// </summary>
        private int InitWithFirstRow()
        {
            int columnPos = 0;

            int categoryPosition = categoryProvider.GetPosition();
            int identityPos = identityProvider.GetPosition();

            if (identityPos >= identityRowCount)
            {
                identityRowCount++;
                transferCache.AddResult();
                foreach (AccumulatorCache cache in valueCaches)
                {
                    cache.AddResult();
                }
            }

            columnPos = InitializeIdentity(columnPos);
            columnPos = InitializeTransferAggregations(columnPos);

            if (categoryPosition >= categoryRowCount)
            {
                categoryRowCount = categoryPosition;
                InitializeValueAggregations(identityRowCount, columnPos, categoryPosition);
            }

            transferCache.Accumulate(identityPos);

            if (valueCaches.Count > categoryPosition)
            {
                valueCaches[categoryPosition].Accumulate(identityPos);
            }

            ProgressService.CurrentProgress.CheckCancel();
            ProgressService.CurrentProgress.TryReportProgress();
            return columnPos;
        }

        /// <summary>
        /// Creates one accumulator and output column per value column for the given category,
        /// unless they already exist. Value column i of category c sits at index c * valueCount +
        /// columnPos + i. Example with 2 fixed and 2 value columns: category 0 fills indices 2 and
        /// 3, and category 1 fills 4 and 5.
        /// </summary>
        private void InitializeValueAggregations(int identityRowCount, int columnPos, int categoryPosition)
        {
            string categoryValue = null;

            for (int i = 0; i < valueCursors.Count; i++)
            {
                // Categories arrive in dense order, so the next free index is exactly this one
                // when the category is new, and is already taken when it is a repeat.
                if (categoryPosition * valueCursors.Count + columnPos >= resultAccumulators.Count)
                {
                    string aggregation = valueAggregations[i];
                    DataRowReaderColumn sourceColumn = valueColumns[i];
                    DataType dataType = sourceColumn.DataType;

                    // The cache for a new category is appended at index categoryPosition, which
                    // keeps valueCaches indexed by category position; the accumulator receives the
                    // identity group count so far.
                    if (categoryPosition >= valueCaches.Count)
                    {
                        valueCaches.Add(new AccumulatorCache());
                    }

                    resultAccumulators.Add(valueCaches[categoryPosition].AddAggregationMethod(aggregation, sourceColumn, identityRowCount));

                    if (categoryValue == null)
                    {
                        // only calculate this once for each row, this value is the same for each row
                        var builder = new StringBuilder();
                        bool first = true;
                        foreach (DataRowReaderColumn category in categoryColumns)
                        {
                            // Each category column contributes its formatted current value, joined
                            // by categorySeparator, so North and Q1 with ", " give "North, Q1".
                            // The values come from the row that introduced the category, which is
                            // current during this call.
                            DataValueCursor<string> formattedCursor = category.GetFormattedCursor();
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                builder.Append(categorySeparator);
                            }

                            builder.Append(formattedCursor.CurrentValue);
                        }

                        categoryValue = builder.ToString();
                    }

                    // Source column facts are stored as one-element brace lists, such as
                    // "{Sales}", and the column is marked "result".
                    DataColumnProperties properties = sourceColumn.Properties.Propagate(importContext, true, dataType.Formatter, dataType);
                    properties.SetProperty(PivotTransformation.ColumnCategoryProperty, "result");
                    properties.SetProperty(PivotTransformation.SourceColumnExternalIdsProperty, "{" + (string)sourceColumn.Properties.GetProperty("ExternalId") + "}");
                    properties.SetProperty(PivotTransformation.SourceColumnNamesProperty, "{" + sourceColumn.Name + "}");
                    properties.SetProperty(PivotTransformation.SourceColumnTypesProperty, "{" + sourceColumn.DataType + "}");
                    properties.SetProperty(PivotTransformation.ColumnNamingExpressionProperty, resultNamingExpression);

                    // Category metadata uses brace lists joined by ", ", such as "{Region,
                    // Quarter}"; a length above 1 means something already follows the opening
                    // brace, so a separator is needed.
                    var categoryExternalIdsBuilder = new StringBuilder("{");
                    var categoryNamesBuilder = new StringBuilder("{");
                    var categoryTypesBuilder = new StringBuilder("{");

                    foreach (DataRowReaderColumn category in categoryColumns)
                    {
                        if (categoryNamesBuilder.Length > 1)
                        {
                            categoryExternalIdsBuilder.Append(", ");
                            categoryNamesBuilder.Append(", ");
                            categoryTypesBuilder.Append(", ");
                        }

                        categoryExternalIdsBuilder.Append((string)category.Properties.GetProperty("ExternalId"));
                        categoryNamesBuilder.Append(category.Name);
                        categoryTypesBuilder.Append(category.DataType);
                    }

                    categoryExternalIdsBuilder.Append("}");
                    categoryNamesBuilder.Append("}");
                    categoryTypesBuilder.Append("}");

                    properties.SetProperty(PivotTransformation.CategorySourceColumnExternalIdsProperty, categoryExternalIdsBuilder.ToString());
                    properties.SetProperty(PivotTransformation.CategorySourceColumnNamesProperty, categoryNamesBuilder.ToString());
                    properties.SetProperty(PivotTransformation.CategorySourceColumnTypesProperty, categoryTypesBuilder.ToString());
                    properties.SetProperty(PivotTransformation.CategoryValueProperty, categoryValue);

                    properties.SetProperty(PivotTransformation.ConfiguredPosition, i);
                    properties.SetProperty(PivotTransformation.AggregationMethodProperty, aggregation);

                    // %M gets the aggregation, left empty for null or any casing of "None"; %V
                    // gets the value column name; and %C gets the category value. Example: "%M(%V)
                    // %C" with Sum, Sales and North gives "Sum(Sales) North", and with None gives
                    // "(Sales) North".
                    string aggregationForName = (aggregation == null || aggregation.Equals("none", StringComparison.OrdinalIgnoreCase)) ? string.Empty : aggregation;

                    string label = resultNamingExpression.ReplaceOrdinal("%M", aggregationForName)
                                                         .ReplaceOrdinal("%V", sourceColumn.Name)
                                                         .ReplaceOrdinal("%C", categoryValue);

                    if (string.IsNullOrEmpty(label))
                    {
                        label = Resources.Formatter_EmptyString;
                    }

                    // It is not meaningful to continue with the transferred column, since a pivotcolumn has
                    // different values than the original source column
                    properties.ExternalId = null;
                    properties.ExternalName = null;
                    // With category columns present, the output depends on the value column and on
                    // every category column, so their origins are combined; otherwise only the
                    // value column's origin is used.
                    var dependenciesFromValueColumn = sourceColumn.ColumnOrigin;
                    if (categoryColumns.Count > 0)
                    {
                        var builder = new ImmutableListBuilder<ColumnOrigin>([]);
                        builder.Add(dependenciesFromValueColumn);
                        builder.AddRange(categoryColumns.Select(c => c.ColumnOrigin));
                        dependenciesFromValueColumn = ColumnOrigin.Combine(builder.Build());
                    }

                    var resultColumn = new DataRowReaderColumn(label, dataType, properties,
                        DataValueCursor.CreateMutableCursor(dataType), dependenciesFromValueColumn);
                    resultColumns.Add(resultColumn);
                }
                columnPos++;
            }
        }

        /// <summary>
        /// Called from InitWithFirstRow, where no transfer accumulator exists yet. It creates one
        /// column with an accumulator per transfer column and returns columnPos advanced by their
        /// count.
        /// </summary>
        private int InitializeTransferAggregations(int columnPos)
        {
            for (int i = 0; i < transferCursors.Count; i++)
            {
                if (columnPos >= resultAccumulators.Count)
                {
                    CreateTransferColumn(i, true);
                }
                columnPos++;
            }
            return columnPos;
        }

        /// <summary>
        /// Runs first in InitWithFirstRow, so identity columns take the lowest accumulator and
        /// column indices.
        /// </summary>
        private int InitializeIdentity(int columnPos)
        {
            for (int i = 0; i < identityCursors.Count; i++)
            {
                if (columnPos >= resultAccumulators.Count)
                {
                    CreateIdentityColumn(i, true);
                }

                columnPos++;
            }
            return columnPos;
        }

        /// <summary>
        /// Advances every buffered result cursor together and stops as soon as any of them has no
        /// more values. With no cursors, as after an empty input, there are no rows.
        /// </summary>
        protected override bool MoveNextCore()
        {
            if (resultCache.Count == 0)
            {
                return false;
            }

            foreach (BufferedDataValueCursor cursor in resultCache)
            {
                if (!cursor.Read())
                {
                    return false;
                }
            }

            return true;
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return resultColumns;
        }

        /// <summary>
        /// Rewinds each buffered result cursor so the pivoted rows can be read again; the input
        /// reader is not touched.
        /// </summary>
        protected override void ResetCore()
        {
            foreach (BufferedDataValueCursor cursor in resultCache)
            {
                cursor.Reset();
            }
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            var properties = new ResultProperties(inputResultProperties, false);
            properties.SetProperty("Transformation", PivotTransformation.PropertyPrefix);
            return properties;
        }

        /// <summary>
        /// Reports the output column count and the identity groups counted so far, which are
        /// partial if memory ran out during the scan.
        /// </summary>
        private ImportException GetMemoryException(Exception innerException)
        {
            return new ImportException(Localization.FormatInvariant("Not enough free memory to perform this transformation. Columns: {0}, Rows: {1}", resultColumns.Count, identityRowCount), innerException);
        }
    }
}
