/*
 * Represents one plot query as its separate parts and renders them into a single query string on
 * demand. The constructor copies the lists it receives and qualifies each column name with the
 * view name, so later edits to the caller's lists do not reach the instance. GetQuery builds the
 * text once through a Lazy and returns the same string afterwards. CreateView hands the whole
 * query object to its QuerySource to produce a DataView2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Visuals
{
    [Immutable]
    internal class Query
    {
        private readonly string viewName;
        private readonly QuerySource sourceTable;
        private readonly List<string> selectExpressions = new List<string>();
        private readonly List<string> groupByExpressions = new List<string>();
        private readonly List<Unpivot> currentUnpivots;
        private readonly QualifiedTypeCheckContext newQualifiedTypecheckContext;
        private readonly bool needsAggregation;
        private readonly bool smeared;
        private readonly bool cached;
        private readonly ImmutableList<OrderBySpecification> orderBySpecifications;
        private readonly string whereExpression;
        private readonly List<QualifiedName> columnNames;
        private readonly int? topClause;
        private readonly Lazy<string> query;

        /// <summary>
        /// selectExpressions, groupByExpressions, currentUnpivots and columnNames must not be null,
        /// because each one is enumerated or copied here.
        /// </summary>
        public Query(IList<string> selectExpressions, IList<string> groupByExpressions, string viewName, QuerySource sourceTable, IList<Unpivot> currentUnpivots, QualifiedTypeCheckContext newQualifiedTypecheckContext, bool needsAggregation, bool smeared, bool cached, IList<OrderBySpecification> orderBySpecifications, string whereExpression, IEnumerable<string> columnNames, int? topClause)
        {
            this.columnNames = new List<QualifiedName>();
            foreach (var column in columnNames)
            {
                // Each column is paired with viewName, so every entry in ColumnNames refers to the
                // same view.
                this.columnNames.Add(new QualifiedName(column, viewName));    
            }            
            this.whereExpression = whereExpression;
            this.needsAggregation = needsAggregation;
            this.smeared = smeared;
            this.cached = cached;
            this.selectExpressions = new List<string>(selectExpressions);
            this.groupByExpressions = new List<string>(groupByExpressions);
            this.viewName = viewName;
            this.sourceTable = sourceTable;
            this.currentUnpivots = new List<Unpivot>(currentUnpivots);
            this.newQualifiedTypecheckContext = newQualifiedTypecheckContext;
            this.orderBySpecifications = new ImmutableList<OrderBySpecification>(orderBySpecifications);
            this.topClause = topClause;
            // The text is assembled only when GetQuery is first called. Lazy's default mode also
            // runs GetQueryImpl at most once, even when several threads ask at the same time.
            this.query = new Lazy<string>(this.GetQueryImpl);
        }

        /// <summary>
        /// A query with no select expressions counts as empty, and GetQuery then returns null
        /// instead of any text.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.selectExpressions.Count == 0; }
        }

        public IList<QualifiedName> ColumnNames
        {
            get { return this.columnNames; }
        }        

        public QuerySource SourceTable
        {
            get { return this.sourceTable; }
        }

        public string ViewName
        {
            get { return this.viewName; }
        }

        public bool NeedsAggregation
        {
            get { return this.needsAggregation; }
        }

        public QualifiedTypeCheckContext NewQualifiedTypecheckContext
        {
            get { return this.newQualifiedTypecheckContext; }
        }

        public string GetQuery()
        {
            return this.query.Value;
        }

        /// <summary>
        /// Convenience overload that passes no hierarchy tables and no column-marker tables, with
        /// gap filling turned off.
        /// </summary>
        public DataView2 CreateView(DataTable mainTable, IList<DataSelection> additionalSelections, DataViewType dataViewType)
        {
            return CreateView(mainTable, new Dictionary<AxisInformation, DataView2>(),
                              new Dictionary<AxisInformation, DataView2>(), new Dictionary<string, DataTable>(),
                              additionalSelections, dataViewType, false);
        }

        public DataView2 CreateView(DataTable mainTable, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled)
        {
            return this.sourceTable.CreateView(mainTable, this, hierarchyTables, hierarchyTablesInOverExpressions, columnMarkerNameToTable, additionalSelections, dataViewType, gapFillingEnabled, false);
        }
        
        /// <summary>
        /// Joins the items with ", " and appends nothing for an empty list; for example, [A, B, C]
        /// becomes A, B, C.
        /// </summary>
        private static void AddQueryItems(StringBuilder query, IList<string> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    query.Append(", ");
                }
                query.Append(items[i]);
            }
        }

        private string GetQueryImpl()
        {
            if (this.IsEmpty)
            {
                return null;
            }

            // The clause order is fixed: modifiers, select list, FROM, any UNPIVOT clauses, WHERE,
            // GROUP BY, ORDER BY. For example, select [A, Sum(B)], group by [A], top 10 and no
            // other options yield SELECT TOP (10) A, Sum(B) FROM <from part> GROUP BY A.
            var query = new StringBuilder("SELECT ");
            // When both flags are set, CACHED is emitted before NOTAGGREGATED, and both come
            // before TOP.
            if (this.cached)
            {
                query.Append("CACHED ");
            }
            if (this.smeared)
            {
                query.Append("NOTAGGREGATED ");
            }

            if (this.topClause.HasValue)
            {
                query.AppendFormat("TOP ({0}) ", this.topClause.Value);
            }

            AddQueryItems(query, this.selectExpressions);                  
            query.AppendFormat(" FROM {0}", this.sourceTable.FromPartExpression);

            // Each unpivot adds its own clause in list order, for example UNPIVOT V FOR Id IN X,
            // Y.
            foreach (Unpivot currentUnpivot in this.currentUnpivots)
            {
                query.AppendFormat(" UNPIVOT {0} FOR {1} IN ", currentUnpivot.ValueColumnName, currentUnpivot.IdentifierColumnName);
                AddQueryItems(query, currentUnpivot.Expressions);
            }

            // A null, empty or whitespace-only filter produces no WHERE clause at all.
            if (!string.IsNullOrWhiteSpace(this.whereExpression))
            {
                query.Append(" WHERE ");
                query.Append(this.whereExpression);
            }

            if (this.groupByExpressions.Count > 0)
            {
                query.Append(" GROUP BY ");
                AddQueryItems(query, this.groupByExpressions);
            }

            if (this.orderBySpecifications.Count > 0)
            {
                query.Append(" ORDER BY ");
                // The separator starts empty so the first specification gets no leading comma, and
                // every later one is preceded by ", ".
                string comma = string.Empty;

                foreach (var orderBySpecification in this.orderBySpecifications)
                {
                    query.Append(comma);
                    comma = ", ";
                    query.Append(orderBySpecification.GetQueryString());
                }
            }

            return query.ToString();
        }
    }
}
