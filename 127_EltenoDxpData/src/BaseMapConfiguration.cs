using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Holds the settings needed to rebuild a base map between a source and a derived view;
    /// subclasses serialize their own fields after the base call.
    /// </summary>
    [NotPersisted]
    [Serializable]
    internal abstract class BaseMapConfiguration : ISerializable
    {
        public abstract BaseMap2 CreateRootTableMap(DataTable baseView, DataView2 derivedView,
            DisposableCollection objectsToDispose);


        public abstract BaseMap2 CreateBaseMap(DataView2 baseView, DataView2 derivedView);

        protected BaseMapConfiguration()
        {
        }

        protected BaseMapConfiguration(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// The filter query list and the filter name list are kept by reference, not copied, so
        /// later changes to them by the caller are seen here.
        /// </summary>
        public static BaseMapConfiguration CreateUnaggregated(string rowIndexColumnName,
            IEnumerable<string> unpivotCategories, List<string> filterQuery, List<string> filterNames)
        {
            return new UnaggregatedBaseMapConfiguration(rowIndexColumnName, unpivotCategories, filterQuery,
                filterNames);
        }

        /// <summary>
        ///     Creates a BaseMapConfiguration that uses aggregated Data. In the case of root table,
        ///     which contains filters the the following applies and should ALWAYS be followed:
        ///     The position where we get the filters is important, in the most cases they will come from the rootTable,
        ///     BUT if we have filters on other AggregatedDataViews in the chain up to the derived view, they will also be applied.
        ///     The easiest way to envision this is that for each aggregated table we are writing the data for it is extended with
        ///     a set of
        ///     columns for a particular filter. The particular filter for that column is the set of filters for the table itself
        ///     AND
        ///     all outer tables. To clarify with an example, imagine we have three tables, lets call them outer, middle and inner.
        ///     When in the case of the constructing the root table we would have the following columns to our data:
        ///     <c>Column0 | Column1 | OuterFiltered | MiddleFiltered | InnerFiltered. </c>
        ///     As you can see we store one column for the filter we need for each aggregation table, and each of
        ///     these is created from the filters of the table that the column belongs to and all outer tables filters
        ///     combined with an AND operation.
        /// </summary>
        /// <param name="baseExpressions">
        ///     The expressions needed to run the aggregation to calculate
        ///     the data. Axis expressions and marking expressions.
        /// </param>
        /// <param name="viewExpressions">The names of all the expressions that we should output to the view.</param>
        /// <param name="unpivotCategoryToExpression">A mapping between unpivot categories and expressions.</param>
        /// <param name="filterQuery">
        ///     A series of filter queries. These will be created from all filters used to create the
        ///     aggregated view (including filters on outer tables). We will order the queries with the outermost filters first
        ///     (with all the filters inner to that), down to localized filters last.
        ///     We should then have the same amount of filter queries as we have tables in the chain to the derived table
        /// </param>
        /// <param name="filterName">The names of the tables that we are filtering for.</param>
        /// <param name="containsMultipleNonAggregatingExpressions">
        ///     produce multiple items pr. aggregated value, one for each
        ///     non-aggregating expression. If multiple non-aggregating expressions exist, and this flag is true, we will return
        ///     all expression points that exist.
        /// </param>
        /// <returns>A BaseMapConfiguration.</returns>
        public static BaseMapConfiguration CreateAggregated(IList<BaseExpression> baseExpressions,
            IList<string> viewExpressions,
            IDictionary<string, string> unpivotCategoryToExpression, IList<string> filterQuery,
            IList<string> filterName, bool containsMultipleNonAggregatingExpressions)
        {
            return new AggregatedBaseMapConfiguration(baseExpressions, viewExpressions, unpivotCategoryToExpression,
                filterQuery, filterName, containsMultipleNonAggregatingExpressions);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// One expression used to build an aggregated map, together with its unpivot flag and
        /// evaluation mode.
        /// </summary>
        [NotPersisted]
        [Serializable]
        public class BaseExpression : ISerializable
        {
            public BaseExpression(string expression, bool isUnpivot, PlotDataAxisEvaluationMode evaluationMode)
            {
                Expression = expression;
                IsUnpivotAxis = isUnpivot;
                EvaluationMode = evaluationMode;
            }

            /// <summary>
            /// Keys read here must match those written in GetObjectData; the unpivot flag is stored
            /// under "IsUnpivot", not the property name.
            /// </summary>
            private BaseExpression(SerializationInfo info, StreamingContext context)
            {
                Expression = info.GetString("Expression");
                IsUnpivotAxis = info.GetBoolean("IsUnpivot");
                EvaluationMode =
                    (PlotDataAxisEvaluationMode)
                        info.GetValue("EvaluationMode", typeof(PlotDataAxisEvaluationMode));
            }

            public string Expression { get; private set; }

            public bool IsUnpivotAxis { get; private set; }

            public PlotDataAxisEvaluationMode EvaluationMode { get; private set; }

            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Expression", Expression);
                info.AddValue("IsUnpivot", IsUnpivotAxis);
                info.AddValue("EvaluationMode", EvaluationMode);
            }
        }

        /// <summary>
        ///     A class that describes an unaggregated BaseMap. It has a minimal list of members because
        ///     the only thing that is important with this configuration is the rowIndex members and if
        ///     there should be one or more of them.
        /// </summary>
        [NotPersisted]
        [Serializable]
        private class UnaggregatedBaseMapConfiguration : BaseMapConfiguration
        {
            private readonly List<string> filterQueries;
            private readonly List<string> filterNames;
            private readonly string rowIndexColumnName;
            private readonly List<string> unpivotCategories;

            /// <summary>
            /// Unpivot categories are copied and a null sequence becomes an empty list; the filter
            /// lists are stored as given, and may be null.
            /// </summary>
            public UnaggregatedBaseMapConfiguration(string rowIndexColumnName, IEnumerable<string> unpivotCategories,
                List<string> filterQuerys, List<string> filterNames)
            {
                this.rowIndexColumnName = rowIndexColumnName;
                this.unpivotCategories = new List<string>();
                filterQueries = filterQuerys;
                this.filterNames = filterNames;
                if (unpivotCategories != null)
                {
                    this.unpivotCategories.AddRange(unpivotCategories);
                }
            }

            /// <summary>
            /// Keys must stay in step with GetObjectData, or stored configurations will fail to
            /// load.
            /// </summary>
            protected UnaggregatedBaseMapConfiguration(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                rowIndexColumnName = info.GetString("RowIndexColumnName");
                unpivotCategories =
                    (List<string>) info.GetValue("UnpivotCategories", typeof(List<string>));
                filterQueries =
                    (List<string>) info.GetValue("FilterQueries", typeof(List<string>));
                filterNames =
                    (List<string>)info.GetValue("FilterNames", typeof(List<string>));
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("RowIndexColumnName", rowIndexColumnName);
                info.AddValue("UnpivotCategories", unpivotCategories, typeof(List<string>));
                info.AddValue("FilterQueries", filterQueries, typeof(List<string>));
                info.AddValue("FilterNames", filterNames, typeof(List<string>));
            }

            /// <summary>
            /// Each filter query is rewritten for the derived view; blank queries become empty
            /// strings so that positions still line up with filterNames.
            /// </summary>
            public override BaseMap2 CreateRootTableMap(DataTable baseView, DataView2 derivedView,
                DisposableCollection objectsToDispose)
            {
                List<string> convertedWhereClauses = new List<string>();
                foreach (string whereClause in filterQueries)
                {
                    if (!string.IsNullOrWhiteSpace(whereClause))
                        convertedWhereClauses.Add(derivedView.ConvertWhereClause(whereClause, objectsToDispose));
                    else
                        convertedWhereClauses.Add(string.Empty);
                }
                // For the root table the expected output size is the full row count of the source
                // table.
                int expectedRowOutputCount = baseView.RowCount;
                CxxDataColumn rowIndexCxxColumn =
                    DataColumn.GetImplementationColumn(derivedView.GetColumn(rowIndexColumnName));
                return new CxxNonAggregatedBaseMap(expectedRowOutputCount, rowIndexCxxColumn, baseView, derivedView,
                    unpivotCategories, convertedWhereClauses, filterNames);
            }

            /// <summary>
            /// Non-root maps carry no filters: a single null query and name stand in for the filter
            /// columns, and no source table is passed.
            /// </summary>
            public override BaseMap2 CreateBaseMap(DataView2 baseView, DataView2 derivedView)
            {
                int expectedRowOutputCount = baseView.GetRowCount();
                var rowIndexCxxColumn =
                    DataColumn.GetImplementationColumn(
                        derivedView.GetColumn(rowIndexColumnName));
                return new CxxNonAggregatedBaseMap(expectedRowOutputCount, rowIndexCxxColumn, null, derivedView,
                    unpivotCategories, new List<string> {null}, new List<string> {null});
            }
        }

        /// <summary>
        ///     A class that describes an aggregated BaseMap. This one has a lot more members since the
        ///     base map needs to be recreated and be compatible with the same base map on each update.
        /// </summary>
        [NotPersisted]
        [Serializable]
        private class AggregatedBaseMapConfiguration : BaseMapConfiguration
        {
            private readonly List<BaseExpression> baseExpressions;
            private readonly bool containsMultipleNonAggregatingExpressions;
            private readonly List<string> filterQueries;
            private readonly List<string> filterNames;
            private readonly List<string> viewExpressions;
            private readonly Dictionary<string, string> unpivotCategoryToExpression;

            /// <summary>
            ///     Initializes a new instance of the <see cref="AggregatedBaseMapConfiguration" /> class.
            /// </summary>
            /// <param name="baseExpressions">
            ///     The expressions needed to run the aggregation to calculate
            ///     the data. Axis expressions and marking expressions.
            /// </param>
            /// <param name="viewExpressions">The names of all the expressions that we should output to the view.</param>
            /// <param name="unpivotCategoryToExpression">A mapping between unpivot categories and expressions.</param>
            /// <param name="filterQuery">
            ///     A series of filter queries. These will be created from all filters used to create the
            ///     aggregated view (including filters on outer tables). We will order the queries with the outermost filters first (with all
            ///     the filters inner to that), down to localized filters last.
            ///     We should then have the same amount of filter queries as we have tables in the chain to the derived table
            /// </param>
            /// <param name="filterName">The names of the tables that we are filtering for.</param>
            /// <param name="containsMultipleNonAggregatingExpressions">
            ///     produce multiple items pr. aggregated value, one for each
            ///     non-aggregating expression. If multiple non-aggregating expressions exist, and this flag is true, we will return
            ///     all expression points that exist.
            /// </param>
            public AggregatedBaseMapConfiguration(IEnumerable<BaseExpression> baseExpressions,
                IEnumerable<string> viewExpressions,
                IDictionary<string, string> unpivotCategoryToExpression, IList<string> filterQuery, IList<string> filterName,
                bool containsMultipleNonAggregatingExpressions)
            {
                // Every input sequence is copied, so later changes by the caller do not affect a
                // stored configuration; a null list other than the unpivot map throws here.
                this.baseExpressions = new List<BaseExpression>(baseExpressions);
                this.viewExpressions = new List<string>(viewExpressions);
                filterQueries = new List<string>(filterQuery);
                filterNames = new List<string>(filterName);
                this.containsMultipleNonAggregatingExpressions = containsMultipleNonAggregatingExpressions;
                this.unpivotCategoryToExpression = unpivotCategoryToExpression != null
                    ? new Dictionary<string, string>(unpivotCategoryToExpression)
                    : new Dictionary<string, string>();
            }

            /// <summary>
            /// Keys must stay in step with GetObjectData; the dictionary is stored as a concrete
            /// Dictionary and cast back on load.
            /// </summary>
            protected AggregatedBaseMapConfiguration(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                baseExpressions =
                    (List<BaseExpression>)
                    info.GetValue("BaseExpressions", typeof(List<BaseExpression>));
                viewExpressions =
                    (List<string>) info.GetValue("ViewExpressions", typeof(List<string>));
                unpivotCategoryToExpression =
                    (Dictionary<string, string>)
                    info.GetValue("UnpivotCategoryToExpression", typeof(Dictionary<string, string>));
                filterQueries =
                    (List<string>) info.GetValue("FilterQueries", typeof(List<string>));
                filterNames =
                    (List<string>)info.GetValue("FilterNames", typeof(List<string>));
                containsMultipleNonAggregatingExpressions = info.GetBoolean("ContainsMultipleNonAggregatingExpressions");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("BaseExpressions", baseExpressions, typeof(List<BaseExpression>));
                info.AddValue("ViewExpressions", viewExpressions, typeof(List<string>));
                info.AddValue("UnpivotCategoryToExpression", unpivotCategoryToExpression, typeof(Dictionary<string, string>));
                info.AddValue("FilterQueries", filterQueries, typeof(List<string>));
                info.AddValue("FilterNames", filterNames, typeof(List<string>));
                info.AddValue("ContainsMultipleNonAggregatingExpressions", containsMultipleNonAggregatingExpressions);
            }

            public override BaseMap2 CreateRootTableMap(DataTable baseView, DataView2 derivedView,
                DisposableCollection objectsToDispose)
            {
                List<string> convertedWhereClauses = new List<string>();
                // Blank queries become empty strings so that index i still pairs each query with
                // filterNames[i].
                for (int i = 0; i < filterQueries.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(filterQueries[i]))
                        convertedWhereClauses.Add(derivedView.ConvertWhereClause(filterQueries[i], objectsToDispose));
                    else
                        convertedWhereClauses.Add(string.Empty);
                }

                // This local list shadows the field; the field keeps the unrewritten expressions
                // for later rebuilds.
                var baseExpressions = new List<BaseExpression>();
                foreach (BaseExpression baseExpression in this.baseExpressions)
                {
                    // Only the first, outermost filter is put in place of the FilteredRows
                    // selection; with no filter the selection becomes "True", so every row passes.
                    var expressionParsed =
                        ColumnExpressionParsed.Create(string.IsNullOrWhiteSpace(convertedWhereClauses[0]) ? "True" : convertedWhereClauses[0], baseView);
                    var supportedFilterExpression = ColumnExpressionParsed.Create(baseExpression.Expression, baseView);
                    supportedFilterExpression =
                        supportedFilterExpression.ReplaceSelection<ColumnExpressionParsed>("FilteredRows", baseView.Name, expressionParsed);

                    baseExpressions.Add(new BaseExpression(supportedFilterExpression.Expression,
                        baseExpression.IsUnpivotAxis, baseExpression.EvaluationMode));
                }

                // With no expressions the view expression list is also emptied, so no outputs are
                // requested without inputs.
                if (this.baseExpressions.Count == 0)
                {
                    return new CxxAggregatedBaseMap(new List<BaseExpression>(), new List<string>(), derivedView,
                        baseView, unpivotCategoryToExpression, convertedWhereClauses, filterNames, containsMultipleNonAggregatingExpressions);

                }

                return new CxxAggregatedBaseMap(baseExpressions, viewExpressions, derivedView,
                    baseView, unpivotCategoryToExpression, convertedWhereClauses, filterNames, containsMultipleNonAggregatingExpressions);
            }

            public override BaseMap2 CreateBaseMap(DataView2 baseView, DataView2 derivedView)
            {
                if (baseExpressions.Count == 0)
                {
                    return new CxxAggregatedBaseMap(new List<BaseExpression>(), new List<string>(),
                        derivedView, derivedView.GetRootTable(), unpivotCategoryToExpression,
                        null, null, containsMultipleNonAggregatingExpressions);
                }
                // External views are not given a source table, so the map is built without
                // expressions or a source table.
                if (baseView.ViewType == DataViewType.ExternalOuterView ||
                    baseView.ViewType == DataViewType.ExternalInnerView ||
                    baseView.ViewType == DataViewType.ExternalHierarchy)
                    return new CxxAggregatedBaseMap(new List<BaseExpression>(), new List<string>(),
                        derivedView, null, unpivotCategoryToExpression, null, null, containsMultipleNonAggregatingExpressions);
                // Each expression must name a column in the source view; GetColumn is called for
                // every expression even though the resulting list is not used further down.
                var referencedCxxColumns = new List<CxxDataColumn>();
                foreach (BaseExpression expression in baseExpressions)
                {
                    referencedCxxColumns.Add(DataColumn.GetImplementationColumn(baseView.GetColumn(expression.Expression)));
                }
                return new CxxAggregatedBaseMap(baseExpressions, viewExpressions, derivedView,
                    derivedView.GetRootTable(), unpivotCategoryToExpression,
                    null, null, containsMultipleNonAggregatingExpressions);
            }
        }
    }
}
