/*
 * A query source over an existing DataView2, named by the view's GetName. One constructor takes
 * its context from a query and adds configured axes only when their names are missing, and its
 * conf may be null. The other takes a context that is already built, requires conf, and adds every
 * configured axis. The source always reports itself as not external. AddSources and
 * PopulateContexts register the view itself, and CreateView passes it as the only source view with
 * no source tables.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data.Visuals
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = Build.Constants.FxCopJustification)]
    internal class QuerySourceFromView : QuerySource
    {
        /// <summary>
        /// This view is what gets registered as a source and in contexts, in place of any tables
        /// behind it.
        /// </summary>
        private readonly DataView2 parentTable;

        public QuerySourceFromView(PlotDataConfiguration conf, DataView2 dataView, Query query)
            : base(dataView.GetName(), query.NewQualifiedTypecheckContext)
        {
            this.parentTable = dataView;

            // A null conf skips the axis hierarchies.
            if (conf != null)
            {
                foreach (PlotDataAxisConfiguration axisConfig in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
                {
                    // The context taken from the query may already hold a hierarchy of this name,
                    // so only missing names are added.
                    if (!this.QualifiedTypeCheckContext.ContainsAxisHierarchy(axisConfig.Name))
                    {
                        this.QualifiedTypeCheckContext.AddFakeAxisHierarchy(axisConfig.Name, axisConfig.HierarchyExpression, axisConfig.LevelDataColumnProperties, axisConfig.LevelColumnOrigins);
                    }
                }
            }
        }

        /// <summary>
        /// conf is dereferenced without a null check here, and axes are added without checking for
        /// names already present.
        /// </summary>
        public QuerySourceFromView(PlotDataConfiguration conf, DataView2 dataView, QualifiedTypeCheckContext typeCheckContext)
            : base(dataView.GetName(), typeCheckContext)
        {
            this.parentTable = dataView;

            foreach (PlotDataAxisConfiguration axisConfig in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
            {
                this.QualifiedTypeCheckContext.AddFakeAxisHierarchy(axisConfig.Name, axisConfig.HierarchyExpression, axisConfig.LevelDataColumnProperties, axisConfig.LevelColumnOrigins);
            }
        }

        public override bool IsExternal
        {
            // The answer is false no matter what the wrapped view is built on.
            get { return false; }
        }

        public DataView2 ParentTable
        {
            get { return this.parentTable; }
        }

        public override void AddSources(HashSet<Data.DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {
            // Only the view is added; the tables underneath it are not added to sourceTables.
            sourceViews.Add(this.parentTable);
        }

        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            context.Add(parentTable);
            // The view is registered in both the caller's type-check context and its metadata
            // builder.
            metadata.Add(parentTable);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = Build.Constants.FxCopJustification)]
        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {

            // The builder's full query text is parsed, not this view's name.
            var queryToBeCheckedForAggregation = QueryExpressionParsed.Create(builder.GetQuery());

            // There are no source tables; the parent view is the single source view.
            List<DataTable> sourceTables = new List<DataTable>();
            List<DataView2> sourceViews = new List<DataView2>();
            sourceViews.Add(parentTable);

            // Only the builder decides whether the view aggregates.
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
