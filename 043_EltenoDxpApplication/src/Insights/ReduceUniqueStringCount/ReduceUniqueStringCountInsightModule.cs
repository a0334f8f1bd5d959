/*
 * Looks for text cleanups that would merge duplicate-looking values in one string column of a
 * local, non-streaming table. After a cheap unique count capped at 2000, one nested query computes
 * unique counts after Trim and after Trim plus collapsing runs of spaces and tabs. Behind a
 * feature toggle, the same query also counts after Upper and after Trim(Upper). Each count is
 * compared with the original to decide whether to offer TrimInsight, ToMostCommonCasingInsight and
 * TrimAndReplaceSpaceInsight. The module reruns whenever row values of any column under the table
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Insights.ReduceUniqueStringCount
{
    /// <summary>
    /// This module creates a number of insights that runs queries detecting which transformation techniques that would be
    /// useful for string bining.
    /// </summary>
    internal class ReduceUniqueStringCountInsightModule : SingleTableInsightModule
    {
        // The maximum unique count before we bail.
        private const int MaximumUniqueCountsForStringGroupInsights = 2000;

        // The minimum unique count after a transformation for an insight to be created.
        private const int InsightThreshold = 2;

        /// <summary>
        /// Fixed at construction from table properties and copied by the cloning constructor; it is
        /// not recomputed afterwards.
        /// </summary>
        private readonly bool enabled;

        /// <summary>
        /// Creates a <see cref="ReduceUniqueStringCountInsightModule"/>.
        /// </summary>
        /// <param name="table">a table</param>
        public ReduceUniqueStringCountInsightModule(DataTable table)
            : base(table)
        {
            enabled = !table.IsExternal && !table.IsContinuousStreaming && table.IncludeInAxisControls && !table.IsHiddenGeocodingTable;
        }

        /// <summary>
        /// Creates a new <see cref="ReduceUniqueStringCountInsightModule"/>
        /// </summary>
        /// <param name="original"></param>
        public ReduceUniqueStringCountInsightModule(ReduceUniqueStringCountInsightModule original)
            : base(original)
        {
            enabled = original.enabled;
        }

        /// <inheritdoc />
        public override InsightModuleBase CloneCore()
        {
            return new ReduceUniqueStringCountInsightModule(this);
        }

        /// <summary>
        /// Restarts on a change to the RowValues property of any DataColumn in the subtree under
        /// Model.
        /// </summary>
        internal override Trigger GetAbsoluteRestartTrigger()
        {
            return Trigger.CreateSubTreeTrigger(Model, typeof(DataColumn), DataColumn.PropertyNames.RowValues);
        }

        internal override Insight[] ExecuteCore(InsightInput input)
        {
            if (!enabled)
            {
                return null;
            }

            var columns = input.Columns;
            if (columns.Length != 1)
            {
                return null;
            }

            var column = columns[0].Node;
            var dataTable = column.Context.GetAncestor<DataTable>();
            // Skips columns whose source producer is not the table's own producer.
            if (!ReferenceEquals(column.Source.Producer, dataTable.Producer))
            {
                return null;
            }

            var source = column.AsCxxDataColumn();
            // AsCxxDataColumn can return null, which is treated like a non-string column.
            if (source is null || source.DataType != DataType.String)
            {
                return null;
            }

            // Any conversion expression other than the two null-filling conversions disqualifies
            // the column.
            if (column.ConversionExpressions.Any(expression =>
                !(expression is ReplaceNullValuesWithNextValueConversion) && !(expression is ReplaceNullValuesWithPreviousValueConversion)))
            {
                return null;
            }

            //When we have found ~2000 unique values, we have sufficient amount of unique counts for most insights
            //and any further information will not do much to improve the insight quality
            int uniqueCountBeforeAnyTransform = source.DistinctValues.GetUniqueCountWithLimit(MaximumUniqueCountsForStringGroupInsights);
            // More than 2000 unique values ends the check with no insights.
            if (uniqueCountBeforeAnyTransform > MaximumUniqueCountsForStringGroupInsights)
            {
                return null;
            }

            var foundInsights = new List<Insight>();

            /* This query is constructed for a dataset of Employee | Sex
             * SELECT CACHED 
             *      TRIM([Sex]) as [TrimColumn], 
             *      RXReplace(TRIM([Sex]), "([ \t])[ \t]+", "$1", "g") as [RXColumn] 
             * FROM [Employee|Sex]
             * 
             * SELECT 
             *      UniqueCount([Employee|Sex].[TrimColumn]), 
             *      UniqueCount([Employee|Sex].[RXColumn])
             * FROM (SELECT CACHED 
             *          TRIM([Sex]) as [TrimColumn], 
             *          RXReplace(TRIM([Sex]), "([ \t])[ \t]+", "$1", "g") as [RXColumn]
             *      FROM [Employee|Sex]) as [Employee|Sex]
             */

            var cachedQuery = Localization.FormatInvariant(
                "SELECT CACHED Trim({0}) as [TrimColumn], RXReplace(Trim({0}),\"([ \\t])[ \\t]+\",\"$1\",\"g\") as [RXColumn]",
                column.EscapedQualifiedName);
            // The outer query counts unique values per alias over the cached inner query, which is
            // aliased with the table name so {0}.[TrimColumn] resolves. The select order fixes the
            // result indices: 0 is Trim and 1 is RXReplace, then 2 is Upper and 3 is Trim(Upper)
            // when the toggle is on.
            var outerQuery = Localization.FormatInvariant(
                "SELECT UniqueCount({0}.[TrimColumn]), UniqueCount({0}.[RXColumn])",
                dataTable.NameEscapedForExpression);

            if (FeatureToggles.EnableMostCommonCasingInsight)
            {
                cachedQuery += Localization.FormatInvariant(
                    ", Upper({0}) as [UpperColumn], Trim(Upper({0})) as [TrimUpperColumn]",
                    column.EscapedQualifiedName);
                outerQuery += Localization.FormatInvariant(
                    ", UniqueCount({0}.[UpperColumn]), UniqueCount({0}.[TrimUpperColumn])",
                    dataTable.NameEscapedForExpression);
            }

            // FROM clauses are appended only after any optional columns, so both SELECT lists are
            // complete before the outer query embeds the inner one.
            cachedQuery += Localization.FormatInvariant(" FROM {0}", dataTable.NameEscapedForExpression);
            outerQuery += Localization.FormatInvariant(" FROM ({1}) as {0}", dataTable.NameEscapedForExpression, cachedQuery);

            var query = QueryExpressionParsed.Create(outerQuery);

            var cxxSession = column.Context.GetService<Data.Cxx.CxxSession>();
            var methodRegistry = column.Context.GetService<Data.Computations.GlobalMethodRegistry>();
            IDataPropertyRegistry dataPropertyRegistry = EmptyDataPropertyRegistry.Instance;
            // The single source column is registered as the whole table under the data table's
            // name, matching the FROM target, with an empty data property registry.
            var typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, dataPropertyRegistry, cxxSession);
            typeCheckContext.AddColumnAsTable(dataTable.Name, source);
            var metaData = new MetadataBuilder(dataPropertyRegistry);
            metaData.Add(dataTable.Name, new[] { source });

            // Disposed when the method returns, after the single result row has been read.
            using var queryExecutionContext = new Data.Cxx.CxxQueryExecutionContext(cxxSession);
            var cxxQuery = QueryExecutionUtilities.GetLowlevelQuery(query, typeCheckContext, dataTable.Name,
                    queryExecutionContext, metaData);

            var arguments = Data.Cxx.CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(cxxSession, cxxQuery, queryExecutionContext);
            var trimUniqueCount = (Int32) arguments[0];
            var rxUniqueCount = (Int32) arguments[1];

            // Example: the values "a", "a " and "b" give 3 before and 2 after Trim, so a
            // TrimInsight is added; a trimmed count below 2 is never offered.
            if (uniqueCountBeforeAnyTransform != trimUniqueCount && trimUniqueCount >= InsightThreshold)
            {
                foundInsights.Add(new TrimInsight(column, uniqueCountBeforeAnyTransform, trimUniqueCount));
            }

            if (FeatureToggles.EnableMostCommonCasingInsight)
            {
                var uppercaseUniqueCount = (Int32) arguments[2];
                var uppercaseTrimUniqueCount = (Int32) arguments[3];
                // Example: "Male", "male" and " male" give 3 before, 2 after Upper and 1 after
                // Trim(Upper). Since 1 is below the threshold, the Upper-only variant with count 2
                // and applyTrim false is used.
                if (uniqueCountBeforeAnyTransform != uppercaseUniqueCount && uppercaseUniqueCount >= InsightThreshold)
                {
                    if (uppercaseTrimUniqueCount < uppercaseUniqueCount && uppercaseTrimUniqueCount >= InsightThreshold)
                    {
                        foundInsights.Add(new ToMostCommonCasingInsight(column, uniqueCountBeforeAnyTransform, uppercaseTrimUniqueCount, true));
                    }
                    else
                    {
                        foundInsights.Add(new ToMostCommonCasingInsight(column, uniqueCountBeforeAnyTransform, uppercaseUniqueCount, false));
                    }
                }
            }

            // Offered only when collapsing whitespace removes duplicates that trimming alone left;
            // no minimum of 2 is checked here.
            if (rxUniqueCount < trimUniqueCount)
            {
                foundInsights.Add(new TrimAndReplaceSpaceInsight(column, uniqueCountBeforeAnyTransform, rxUniqueCount));
            }

            // Returns an empty array when the query ran but no condition held, unlike the null
            // returned by the early exits.
            return foundInsights.ToArray();
        }
    }
}
