/*
 * Wraps a Query so that it can be used as a query source. The source is named after the query's
 * view name and uses the query's new type-check context. The from-part embeds the query text as an
 * aliased subquery, or falls back to the source table's from-part when the text is blank. Sources,
 * contexts and view creation are all handed to the query's source table.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data.Visuals
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = Build.Constants.FxCopJustification)]
    internal class QuerySourceFromSubQuery : QuerySource
    {
        /// <summary>
        /// This query provides the subquery text, the column names and the source table that every
        /// override delegates to.
        /// </summary>
        private readonly Query query;

        public QuerySourceFromSubQuery(PlotDataConfiguration conf, Query query)
            : base(query.ViewName, query.NewQualifiedTypecheckContext)
        {
            this.query = query;
            // conf is null when the single-argument overload is used, and then no axis hierarchies
            // are added.
            if (conf != null)
            {
                foreach (PlotDataAxisConfiguration axisConfig in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
                {
                    // Unlike the join and view sources, this loop has no ContainsAxisHierarchy
                    // check, so every configured axis is added.
                    this.QualifiedTypeCheckContext.AddFakeAxisHierarchy(axisConfig.Name, axisConfig.HierarchyExpression, axisConfig.LevelDataColumnProperties, axisConfig.LevelColumnOrigins);
                }
            }
        }

        public QuerySourceFromSubQuery(Query query)
            : this(null, query)
        {
        }

        public override bool IsExternal
        {
            get { return this.query.SourceTable.IsExternal; }
        }

        public Query Query
        {
            get { return this.query; }
        }

        public override IEnumerable<QualifiedName> ColumnNames
        {
            get { return this.query.ColumnNames; }
        }

        public override string FromPartExpression
        {
            get
            {
                string queryText = this.query.GetQuery();
                // When the query text is "SELECT ..." and TableName is T, the result is "(SELECT
                // ...) as " followed by T escaped. When the text is null or whitespace, the source
                // table's from-part is returned with no alias.
                return (string.IsNullOrWhiteSpace(queryText)) ? this.query.SourceTable.FromPartExpression :
                    "(" + queryText + ") as " + ExpressionUtilities.EscapeIdentifier(this.TableName);
            }
        }

        public override void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {
            this.query.SourceTable.AddSources(sourceTables, sourceViews);
        }

        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            query.SourceTable.PopulateContexts(context, metadata);
        }

        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {
            // The builder and all the other arguments are passed to the source table unchanged.
            DataView2 dataView = this.query.SourceTable.CreateView(mainTable, builder, hierarchyTables, hierarchyTablesInOverExpressions, columnMarkerNameToTable, additionalSelections, dataViewType, gapFillingEnabled, onlyOneNonInteractiveSubset);
            return dataView;
        }
    }
}
