/*
 * A query source over a single DataTable, the leaf case among the sources. One constructor builds
 * a new type-check context from the configuration's table and property registry and adds each
 * configured categorical axis as a hierarchy. The other takes a context that is already built and
 * adds no axes. AddSources and PopulateContexts register just this table, and CreateView passes it
 * as the only source table with no source views.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data.Visuals
{
    internal class QuerySourceFromTable : QuerySource
    {
        /// <summary>
        /// This table is the only source that the overrides report or register.
        /// </summary>
        private readonly DataTable dataTable;

        /// <summary>
        /// conf is dereferenced in the base call, so unlike the other sources' conf overloads it
        /// must not be null.
        /// </summary>
        public QuerySourceFromTable(PlotDataConfiguration conf)
            : base(conf.DataTable.Name, new QualifiedTypeCheckContext(conf.DataTable, conf.TypeCheckContext.PropertyRegistry))
        {
            this.dataTable = conf.DataTable;

            // Every configured axis is added without checking whether its name is already present.
            foreach (PlotDataAxisConfiguration axisConfig in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
            {
                this.QualifiedTypeCheckContext.AddFakeAxisHierarchy(axisConfig.Name, axisConfig.HierarchyExpression, axisConfig.LevelDataColumnProperties, axisConfig.LevelColumnOrigins);
            }
        }

        /// <summary>
        /// The given context is used as it is, with no axis hierarchies added.
        /// </summary>
        public QuerySourceFromTable(DataTable dataTable, QualifiedTypeCheckContext typeCheckContext)
            : base(dataTable.Name, typeCheckContext)
        {
            this.dataTable = dataTable;
        }

        public override bool IsExternal
        {
            get { return this.dataTable.IsExternal; }
        }

        public DataTable DataTable
        {
            get { return this.dataTable; }
        }

        public override void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {
            sourceTables.Add(this.dataTable);
        }

        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            context.Add(this.dataTable);
            // The table is registered in both the caller's type-check context and its metadata
            // builder.
            metadata.Add(this.dataTable, true);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = Build.Constants.FxCopJustification)]
        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {
            // The builder's full query text is parsed, not this table's from-part.
            var queryToBeCheckedForAggregation = QueryExpressionParsed.Create(builder.GetQuery());

            // Plain lists are enough here because the table is the only source and the view list
            // stays empty.
            List<DataTable> sourceTables = new List<DataTable>();
            sourceTables.Add(this.dataTable);

            List<DataView2> sourceViews = new List<DataView2>();

            DataViewAggregationBehavior aggregationBehavior = builder.NeedsAggregation ?
                DataViewAggregationBehavior.Aggregate : DataViewAggregationBehavior.DoNotAggregate;

            return DataView2Cxx.Create(
                mainTable, 
                builder.ViewName,
                queryToBeCheckedForAggregation, 
                aggregationBehavior,
                sourceTables,
                sourceViews, 
                hierarchyTables, 
                hierarchyTablesInOverExpressions,
                columnMarkerNameToTable, 
                additionalSelections,
                dataViewType,
                gapFillingEnabled,
                onlyOneNonInteractiveSubset);
        }
    }
}
