/*
 * Detects a numeric, non-integer longitude/latitude column pair in one table where at least one
 * row has both values 0, and returns the matching insight. ExecuteCore takes a single-column
 * input, finds its counterpart by name in the same table, and runs a cached aggregate query
 * through the Cxx session. A flag computed at construction and a feature toggle can switch it off
 * entirely.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
    internal class LongitudeLatitudeZeroShouldBeNullInsightModule : SingleTableInsightModule
    {
        private readonly bool enabled;

        public LongitudeLatitudeZeroShouldBeNullInsightModule(DataTable table) : base(table)
        {
            // Computed once. Tables that are external, streaming, excluded from axis controls or
            // hidden geocoding tables never produce this insight.
            enabled = !table.IsExternal && !table.IsContinuousStreaming && table.IncludeInAxisControls && !table.IsHiddenGeocodingTable;
        }

        public LongitudeLatitudeZeroShouldBeNullInsightModule(LongitudeLatitudeZeroShouldBeNullInsightModule original) : base(original)
        {
            this.enabled = original.enabled;
        }

        public override InsightModuleBase CloneCore()
        {
            return new LongitudeLatitudeZeroShouldBeNullInsightModule(this);
        }

        internal override Trigger GetAbsoluteRestartTrigger()
        {
            // Replaces rather than extends the base trigger: this module restarts when row values
            // of any column in the table's subtree change.
            return Trigger.CreateSubTreeTrigger(Model, typeof(DataColumn), DataColumn.PropertyNames.RowValues);
        }

        internal override Insight[] ExecuteCore(InsightInput input)
        {
            // Returning null means no insight for this input.
            if (!this.enabled || !FeatureToggles.EnablePrototypeInsights) return null;

            DocumentNodeHandle<DataColumn>[] columns = input.Columns;
            if (columns.Length != 1)
            {
                return null;
            }

            // Inputs carry one column; its partner is looked up in the same table.
            DataColumn checkedColumn = columns[0].Node;
            if (!IsLongOrLat(checkedColumn))
            {
                return null;
            }

            if (!checkedColumn.DataType.IsNumeric || checkedColumn.DataType.IsInteger)
            {
                return null; // If it isn't a double, it will be an int... 
            }

            DataTable table = checkedColumn.Context.GetAncestor<DataTable>();
            DataColumn otherColumn = null;

            // The first counterpart in column order wins. For example, with columns Lat, Long and
            // Longitude and input Lat, the Long column is chosen.
            foreach (DataColumn column in table.Columns)
            {
                if (checkedColumn != column && IsLongOrLat(column, checkedColumn))
                {
                    otherColumn = column;
                    break;
                }
            }

            if (otherColumn == null)
            {
                return null; // Didn't find the other of the pair, better not try to fix anything. 
            }

            // Both columns need Cxx representations for the query to run.
            CxxDataColumn column1 = checkedColumn.AsCxxDataColumn();
            CxxDataColumn column2 = otherColumn.AsCxxDataColumn();
            if (column1 == null || column2 == null)
            {
                return null;
            }

            if (!column2.DataType.IsNumeric || column2.DataType.IsInteger)
            {
                return null; // If it isn't a double, it will be an int... 
            }

            string column1Name = ExpressionUtilities.EscapeIdentifier(checkedColumn.Properties.Name);
            string column2Name = ExpressionUtilities.EscapeIdentifier(otherColumn.Properties.Name);

            // MAX over the per-row test is true as soon as one row has both values 0. The names
            // are escaped and qualified against the alias temp.
            QueryExpressionParsed query = QueryExpressionParsed.Create($"SELECT CACHED MAX ({column1Name}= 0 AND {column2Name} = 0) FROM [temp]").QualifyNames("temp");

            CxxSession session = checkedColumn.Context.GetService<CxxSession>();
            GlobalMethodRegistry globalRegistry = checkedColumn.Context.GetService<GlobalMethodRegistry>();
            IDataPropertyRegistry registry = EmptyDataPropertyRegistry.Instance;
            // The type-check context and the metadata builder both register the pair under temp so
            // that the qualified names resolve; an empty property registry is used.
            QualifiedTypeCheckContext checkContext = new QualifiedTypeCheckContext(globalRegistry, registry, session);
            checkContext.AddColumnsAsTable("temp", new[] { column1, column2 });

            MetadataBuilder builder = new MetadataBuilder(registry);
            builder.Add("temp", new[] { column1, column2 });

            using (CxxQueryExecutionContext executionContext = new CxxQueryExecutionContext(session))
            {
                // The query is lowered against the checked column's table id; the execution
                // context is disposed once the single value is read.
                CxxSelectStatement lowLevelQuery = QueryExecutionUtilities.GetLowlevelQuery(query, checkContext, column1.TableId.LowLevelRepresentation, executionContext, builder);
                object result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, lowLevelQuery, executionContext);
                // A null result is treated like false, so no insight is returned.
                if (result != null && (bool) result)
                {
                    return new Insight[] { new LongitudeLatitudeZeroShouldBeNullInsight(checkedColumn, otherColumn) };
                }
            }

            return null;
        }

        /// <summary>
        /// Matches names case-insensitively. Without otherColumn, any of LONG, LAT, LONGITUDE or
        /// LATITUDE qualifies. With it, column must be the opposite axis: if otherColumn is
        /// Longitude, column must be LAT or LATITUDE; for any other name, column must be LONG or
        /// LONGITUDE.
        /// </summary>
        private static bool IsLongOrLat(DataColumn column, DataColumn otherColumn = null)
        {
            if (column.Source.Producer != column.Context.GetAncestor<DataTable>().Producer)
            {
                return false; // Only local columns
            }

            if (otherColumn == null)
            {
                return column.Properties.Name.ToUpperInvariant() == "LONG" ||
                       column.Properties.Name.ToUpperInvariant() == "LAT" ||
                       column.Properties.Name.ToUpperInvariant() == "LONGITUDE" ||
                       column.Properties.Name.ToUpperInvariant() == "LATITUDE";
            }

            // When a partner is given, both columns must pass this producer check.
            if (otherColumn.Source.Producer != otherColumn.Context.GetAncestor<DataTable>().Producer)
            {
                return false; // Only local columns
            }

            if (otherColumn.Properties.Name.ToUpperInvariant() == "LONG" || otherColumn.Properties.Name.ToUpperInvariant() == "LONGITUDE")
            {
                return column.Properties.Name.ToUpperInvariant() == "LAT" || column.Properties.Name.ToUpperInvariant() == "LATITUDE";
            }

            return column.Properties.Name.ToUpperInvariant() == "LONG" || column.Properties.Name.ToUpperInvariant() == "LONGITUDE";
        }


    }
}
