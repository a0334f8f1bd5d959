using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    /// <summary>
    /// Represents the types of heuristics/description that can be added to a data column based on matching the data in the column with the data in another known set of values.
    /// For example categorizing a column to push comparisons to a native/lower level instead of RTc and to benefit from data structures optimized
    /// for a specific type of data.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ColumnHeuristicsRegistry : IDisposableService
    {
        /// <summary>
        /// Heuristics registry with no heuristics.
        /// </summary>
        public static readonly ColumnHeuristicsRegistry None = new ColumnHeuristicsRegistry();

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ColumnHeuristicsRegistry));

        /// <summary>
        /// Read once per process from application settings; when false, ComputeHeuristics returns
        /// its input list unchanged.
        /// </summary>
        private static readonly bool enabled = Properties.Settings.Default.DataColumnHeuristicsEnabled;

        /// <summary>
        /// Caps the total number of heuristic expressions executed across all blocks; a negative
        /// value means no cap.
        /// </summary>
        private static readonly int maxCount = Properties.Settings.Default.DataColumnHeuristicsMaxCount;

        private const string HeuristicsTableName = "Heuristics";

        /// <summary>
        /// Holds an entry for every data type the builder or the none-case produced, so the indexer
        /// in GetHeuristics finds every available type.
        /// </summary>
        private readonly ImmutableDictionary<DataType, ImmutableList<ColumnHeuristic>> heuristics;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnHeuristicsRegistry"/> class.
        /// </summary>
        public ColumnHeuristicsRegistry(ColumnHeuristicsRegistryBuilder builder)
        {
            var newHeuristics = new ImmutableDictionaryBuilder<DataType, ImmutableList<ColumnHeuristic>>();
            var builtHeuristics = builder.Build();
            foreach (var heuristic in builtHeuristics)
            {
                newHeuristics.Add(heuristic.Key, new ImmutableList<ColumnHeuristic>(heuristic.Value));
            }

            heuristics = newHeuristics.Build();
        }

        /// <summary>
        /// Maps every available data type to an empty list, so GetHeuristics never misses a key and
        /// ComputeHeuristics finds nothing to match.
        /// </summary>
        private ColumnHeuristicsRegistry() // For the none-case.
        {
            var newHeuristics = new ImmutableDictionaryBuilder<DataType, ImmutableList<ColumnHeuristic>>();
            foreach (var dataType in DataType.AvailableDataTypes)
            {
                newHeuristics.Add(dataType, ImmutableList<ColumnHeuristic>.Empty);
            }

            heuristics = newHeuristics.Build();
        }

        /// <summary>
        /// Get registered heuristics for a data type
        /// </summary>
        public IEnumerable<ColumnHeuristic> GetHeuristics(DataType dataType)
        {
            // Throws if the data type has no entry; both constructors add one per type the builder
            // or AvailableDataTypes yields.
            return heuristics[dataType];
        }

        /// <summary>
        /// Compute heuristics for columns
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public IList<CxxDataColumn> ComputeHeuristics(
            GlobalMethodRegistry globalMethodRegistry,
            CxxSession session,
            IList<CxxDataColumn> columns)
        {
            // An empty input or disabled heuristics returns the same list instance, not a copy.
            if (columns.Count == 0 || !enabled)
                return columns;

            // If we have a max count: Keep track of how many columns we have handled so far
            int count = 0;

            // Create context for typechecking
            var tcc = new QualifiedTypeCheckContext(globalMethodRegistry, EmptyDataPropertyRegistry.Instance, session);
            // All input columns are registered under one table name so every generated expression
            // can refer to them by name.
            tcc.AddColumnsAsTable(HeuristicsTableName, columns);

            // Prepare result array
            var newColumns = new List<CxxDataColumn>(columns.Count);

            // Fake tables
            var tables = new Dictionary<string, TableMetadata> { { HeuristicsTableName, new TableMetadata(EmptyDataPropertyRegistry.Instance, columns) } };

            // Go through these columns
            const int blockSize = 50; // Execute in blocks for response time and memory
            // Each block runs one query holding at most 50 columns' expressions, bounding query
            // size and memory.
            for (int i = 0; i < columns.Count; i += blockSize)
            {
                // Select columns to compute heuristics columns for (blockSize), and make an expression
                var selectList = new ImmutableListBuilder<ParsedSelectItem>();

                // One inner list per column in the block, in column order; the result-parsing loop
                // relies on this to map reader rows back to matchers.
                var matchers = new List<List<ColumnHeuristic>>();
                // Exclusive end index of the block, so the last block may be shorter, e.g. 120
                // columns gives blocks 0-49, 50-99 and 100-119.
                int maxInBlock = Math.Min(columns.Count, i + blockSize);
                // The cap is checked before the block, so the final executed block may overshoot
                // it, e.g. a cap of 10 with 30 expressions in the first block still executes all
                // 30.
                if (maxCount < 0 || count < maxCount)
                {
                    for (int index = i; index < maxInBlock; index++)
                    {
                        var column = columns[index];

                        var heuristicMatched = new List<ColumnHeuristic>();
                        foreach (var matcherToApply in GetHeuristics(column.Properties.DataType))
                        {
                            if (matcherToApply.TryGetExpression(HeuristicsTableName, column.Properties, tcc, tables, out var result))
                            {
                                selectList.Add(result);
                                heuristicMatched.Add(matcherToApply);
                            }
                        }

                        matchers.Add(heuristicMatched);
                    }
                }

                // Skipped blocks keep their columns unchanged so the output stays the same length
                // and order as the input.
                if (selectList.Count == 0 || (maxCount >= 0 && count >= maxCount))
                {
                    // Nothing to execute
                    for (int index = i; index < maxInBlock; index++)
                    {
                        newColumns.Add(columns[index]);
                    }

                    continue;
                }

                // Counts expressions rather than columns; a column with two matching heuristics
                // adds two.
                count += selectList.Count;
                var expr = new QueryExpressionParsed(ParsedSelectStatement.Select(selectList.Build()).From(HeuristicsTableName));
                var typecheckedExpression = expr.CreateTypecheckedExpression(tcc, HeuristicsTableName);

                // Execute
                using var queryContext = new CxxQueryExecutionContext(session);
                // Needs to be fake metadata since it will contain columns that are not present anywhere, only needed by the
                // execution context
                var metadata = new Metadata(EmptyDataPropertyRegistry.Instance, tables);
                var lowLevelQuery = typecheckedExpression.CreateLowLevelQuery(session, metadata, queryContext);
                // Disposal of executor and query context happens at the end of each loop
                // iteration, so each block's native resources are released before the next.
                using var executor = new CxxQueryExecutor(session, lowLevelQuery, queryContext, true);
                var reader = executor.Reader;
                var status = executor.Execute();
                switch (status)
                {
                    case CxxQueryExecutionStatus.Cancelled:
                        throw new ProgressCanceledException();
                    case CxxQueryExecutionStatus.Failure:
                        Logger.ErrorFormat("Failed to execute query: {0}", typecheckedExpression.TypecheckedSyntaxTree.Parsed);
                        throw new QueryExecutionException("Failed to execute query: " + executor.ErrorCodes.ToString());
                    // A select with at least one item over the input table is expected to yield a
                    // row, so no data is treated as a failure.
                    case CxxQueryExecutionStatus.Finished:
                        throw new InvalidOperationException("Expected data");
                }

                // Parse results
                ulong index2 = 0;
                for (int index = i; index < maxInBlock; index++)
                {
                    var props = columns[index].Properties;
                    // matchers is indexed relative to the block start, so index - i selects this
                    // column's list.
                    foreach (var matcher in matchers[index - i])
                    {
                        // Several heuristics for one column chain, each receiving the properties
                        // returned by the previous one.
                        props = matcher.GetResult(reader, index2, props);
                        index2++;
                    }

                    newColumns.Add(columns[index].WithNewProperties(props));
                }
            }

            return newColumns;
        }

        /// <summary>
        /// Dispose all the heuristics.
        /// </summary>
        public void Dispose()
        {
            // Disposes every heuristic for every data type; the None instance holds only empty
            // lists, so this does nothing there.
            foreach (var t in heuristics)
            {
                foreach (var heuristic in t.Value)
                {
                    heuristic.Dispose();
                }
            }
        }
    }
}
