/*
 * Represents a join of two query sources as one query source, so joins can nest on either side.
 * The constructor merges both sides' type-check contexts into a new one and then adds any
 * configured axis hierarchy whose name is not already there. FromPartExpression builds the join
 * text by asking each side for its own from-part. AddSources and PopulateContexts visit the left
 * side and then the right. CreateView collects the sources of both sides and passes them, with the
 * builder's parsed query, to DataView2Cxx.Create.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = Build.Constants.FxCopJustification)]
    internal class QuerySourceFromJoin : QuerySource
    {
        /// <summary>
        /// The base call names the join after its left side and runs BuildContext before this body,
        /// so the merged context already exists when the axis loop reads QualifiedTypeCheckContext.
        /// </summary>
        public QuerySourceFromJoin(PlotDataConfiguration conf, QuerySource leftTable, QuerySource rightTable, InternalJoinType joinType, string joinCondition)
            : base(leftTable.TableName, BuildContext(leftTable, rightTable))
        {
            this.LeftTable = leftTable;
            this.RightTable = rightTable;
            this.JoinType = joinType;
            this.JoinCondition = joinCondition;

            // conf is null when the four-argument overload is used; no axis hierarchies are added
            // in that case.
            if (conf != null)
            {
                foreach (PlotDataAxisConfiguration axisConfig in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
                {
                    // The merged context may already hold a hierarchy of this name from either
                    // side, so only names that are not present are added.
                    if (!this.QualifiedTypeCheckContext.ContainsAxisHierarchy(axisConfig.Name))
                    {
                        this.QualifiedTypeCheckContext.AddFakeAxisHierarchy(axisConfig.Name, axisConfig.HierarchyExpression, axisConfig.LevelDataColumnProperties, axisConfig.LevelColumnOrigins);
                    }
                }
            }
        }

        public QuerySourceFromJoin(QuerySource leftTable, QuerySource rightTable, InternalJoinType joinType, string joinCondition)
            : this(null, leftTable, rightTable, joinType, joinCondition)
        {
        }

        public override bool IsExternal
        {
            // Only the left side decides externality; the right side is not consulted.
            get { return this.LeftTable.IsExternal; }
        }

        public QuerySource LeftTable { get; private set; }

        public QuerySource RightTable { get; private set; }

        public InternalJoinType JoinType { get; private set; }

        public string JoinCondition { get; private set; }

        /// <summary>
        /// FromPartExpression reads this property, so a join type without a case here makes
        /// FromPartExpression throw as well.
        /// </summary>
        public string JoinTypeExpression
        {
            get
            {
                switch (this.JoinType)
                {
                    case InternalJoinType.InnerJoin:
                        return "INNER JOIN";
                    case InternalJoinType.LeftOuterJoin:
                        return "LEFT OUTER JOIN";
                    case InternalJoinType.RightOuterJoin:
                        return "RIGHT OUTER JOIN";
                    case InternalJoinType.FullOuterJoin:
                        return "FULL OUTER JOIN";
                    case InternalJoinType.CrossJoin:
                        return "CROSS JOIN";
                    case InternalJoinType.LeftSingleMatchJoin:
                        return "LEFT SINGLE MATCH JOIN";
                    case InternalJoinType.RightSingleMatchJoin:
                        return "RIGHT SINGLE MATCH JOIN";
                    default:
                        throw ExceptionHelper.InvalidOperation("Unknown join type {0}.", this.JoinType);
                }
            }
        }

        public override string FromPartExpression
        {
            get
            {
                // A null, empty or whitespace condition leaves out the ON clause, giving "(A CROSS
                // JOIN B)". Otherwise the result looks like "(A INNER JOIN B ON (cond))", where A
                // and B are the sides' own from-parts and may themselves be nested joins.
                if (string.IsNullOrWhiteSpace(this.JoinCondition))
                {
                    return Localization.FormatInvariant("({0} {1} {2})", this.LeftTable.FromPartExpression, this.JoinTypeExpression, this.RightTable.FromPartExpression);
                }
                else
                {
                    return Localization.FormatInvariant("({0} {1} {2} ON ({3}))", this.LeftTable.FromPartExpression, this.JoinTypeExpression, this.RightTable.FromPartExpression, this.JoinCondition);
                }
            }
        }

        /// <summary>
        /// Both sides add into the same sets, so a table or view reached through both sides is kept
        /// once.
        /// </summary>
        public override void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {
            this.LeftTable.AddSources(sourceTables, sourceViews);
            this.RightTable.AddSources(sourceTables, sourceViews);
        }

        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            LeftTable.PopulateContexts(context, metadata);
            RightTable.PopulateContexts(context, metadata);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = Build.Constants.FxCopJustification)]
        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {
            // The text that is parsed is the builder's whole query, not this join's from-part.
            var queryToBeCheckedForAggregation = QueryExpressionParsed.Create(builder.GetQuery());
            HashSet<DataTable> sourceTables = new HashSet<DataTable>();
            HashSet<DataView2> sourceViews = new HashSet<DataView2>();

            // This loop adds the same sources that AddSources would add for this instance.
            foreach (QuerySource qs in new QuerySource[] { this.LeftTable, this.RightTable })
            {
                qs.AddSources(sourceTables, sourceViews);
            }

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

        /// <summary>
        /// The new context takes its method registry, property registry and session from the left
        /// side only; the right side contributes through Combine alone. The left context is
        /// combined first with the flag false, then the right with the flag true.
        /// </summary>
        private static QualifiedTypeCheckContext BuildContext(QuerySource leftTable, QuerySource rightTable)
        {
            QualifiedTypeCheckContext newQualifiedTypeCheckContext = new QualifiedTypeCheckContext(
                leftTable.QualifiedTypeCheckContext.GlobalMethodRegistry,
                leftTable.QualifiedTypeCheckContext.PropertyRegistry,
                leftTable.QualifiedTypeCheckContext.Session);

            newQualifiedTypeCheckContext.Combine(leftTable.QualifiedTypeCheckContext, false);
            newQualifiedTypeCheckContext.Combine(rightTable.QualifiedTypeCheckContext, true);

            return newQualifiedTypeCheckContext;
        }
    }
}
