/*
 * Combines two query sources into a union that is named after its left side and uses the left
 * side's type-check context. The from-part writes a UNIONALL expression whose ON list pairs each
 * left column with the right column of the same name. AddSources and PopulateContexts visit the
 * left side and then the right. CreateView gathers both sides' sources into sets and hands them,
 * with the builder's parsed query, to DataView2Cxx.Create.
 */
using System.Collections.Generic;
using System.Text;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    internal class QuerySourceFromUnion : QuerySource
    {
        /// <summary>
        /// The left side supplies the name, the context, the externality and the column list for
        /// the ON pairing.
        /// </summary>
        private readonly QuerySource left;
        /// <summary>
        /// The right side is reached only through its from-part, its table name and its sources.
        /// </summary>
        private readonly QuerySource right;

        public QuerySourceFromUnion(QuerySource left, QuerySource right)
            : base(left.TableName, left.QualifiedTypeCheckContext)
        {
            this.left = left;
            this.right = right;
        }

        public override bool IsExternal
        {
            // Externality follows the left side alone.
            get { return this.left.IsExternal; }
        }

        public override string FromPartExpression
        {
            get
            {
                // The ON list is built from the left side's columns only, as entries of the form
                // "(left.c,right.c) AS c" joined by commas. With columns a and b and tables L and
                // R, it reads "(L.a,R.a) AS a,(L.b,R.b) AS b", with identifiers written by
                // AppendIdentifier. A left side with no columns gives an empty ON list.
                StringBuilder onExpression = new StringBuilder();
                // comma starts out empty so the first entry has no leading separator, and it
                // becomes "," after the first entry.
                string comma = string.Empty;
                foreach (QualifiedName columnName in this.left.ColumnNames)
                {
                    onExpression.Append(comma);
                    comma = ",";
                    onExpression.Append('(');
                    Computations.Internals.Utilities.AppendIdentifier(onExpression, columnName.Name, this.left.TableName);
                    onExpression.Append(',');
                    Computations.Internals.Utilities.AppendIdentifier(onExpression, columnName.Name, this.right.TableName);
                    onExpression.Append(')');
                    onExpression.Append(" AS ");
                    Computations.Internals.Utilities.AppendIdentifier(onExpression, columnName.Name);
                }
                // The whole union is aliased with this source's escaped TableName, which is the
                // left side's name.
                return Localization.FormatInvariant("({0} UNIONALL {1} ON {2}) as {3}", this.left.FromPartExpression, this.right.FromPartExpression, onExpression.ToString(), ExpressionUtilities.EscapeIdentifier(this.TableName));
            }
        }

        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {
            var queryToBeCheckedForAggregation = QueryExpressionParsed.Create(builder.GetQuery());
            HashSet<DataTable> sourceTables = new HashSet<DataTable>();
            HashSet<DataView2> sourceViews = new HashSet<DataView2>();

            // This loop adds the same sources that AddSources would add for this instance; the
            // sets drop duplicates that both sides share.
            foreach (QuerySource qs in new QuerySource[] { this.left, this.right })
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

        public override void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {
            this.left.AddSources(sourceTables, sourceViews);
            this.right.AddSources(sourceTables, sourceViews);
        }

        /// <summary>
        /// The left side registers first and then the right, both into the same context and
        /// metadata.
        /// </summary>
        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            left.PopulateContexts(context, metadata);
            right.PopulateContexts(context, metadata);
        }
    }
}
