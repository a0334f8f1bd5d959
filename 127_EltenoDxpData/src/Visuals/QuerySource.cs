/*
 * Describes where a query reads its rows from: a table name, the type-check context that knows its
 * columns, the text used in a FROM part, and a factory that turns a built Query into a DataView2.
 * QueryBuilder reads TableName, ColumnNames and the context to qualify and type its columns.
 * QuerySourceFromInlineTable takes a map from column name to (type, value text, origin). It writes
 * that map as an INLINETABLE literal and registers a matching fake table in the given context, so
 * the columns type-check like those of a real table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    internal abstract class QuerySource
    {
        private readonly string tableName;
        private readonly QualifiedTypeCheckContext qualifiedTypecheckContext;

        protected QuerySource(string tableName, QualifiedTypeCheckContext qualifiedTypeCheckContext)
        {
            this.tableName = tableName;
            this.qualifiedTypecheckContext = qualifiedTypeCheckContext;
        }

        public QualifiedTypeCheckContext QualifiedTypeCheckContext
        {
            get { return qualifiedTypecheckContext; }
        }

        public abstract bool IsExternal { get; }

        public abstract DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables,
            Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable,
            IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false);

        public abstract void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews);

        public abstract void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata);

        public virtual string TableName
        {
            get { return tableName; }
        }

        /// <summary>
        /// By default the FROM part is just the escaped table name. Subclasses such as the inline
        /// table override it with a full table expression.
        /// </summary>
        public virtual string FromPartExpression
        {
            get { return ExpressionUtilities.EscapeIdentifier(tableName); }
        }

        public virtual IEnumerable<QualifiedName> ColumnNames
        {
            // Hierarchy entries are left out, so QueryBuilder's propagate methods never copy
            // hierarchy columns.
            get { return QualifiedTypeCheckContext.GetColumnNamesForAllNonHierarchyEntries(); }
        }
    }

    internal class QuerySourceFromInlineTable : QuerySource
    {
        private readonly string fromPartExpression;

        public QuerySourceFromInlineTable(
            string tableName,
            QualifiedTypeCheckContext typeCheckContext,
            Dictionary<string, Tuple<DataType, string, ColumnOrigin>> columnNameToValues) : base(tableName, typeCheckContext)
        {
            // For example, a single column c mapped to (Integer, "1", origin) yields
            // "INLINETABLE({1} as <escaped c>) as <escaped table>". The separator is empty before
            // the first column and ", " after it.
            var sb = new StringBuilder();
            sb.Append("INLINETABLE(");
            string separator = string.Empty;

            var fields = new ImmutableListBuilder<string>();
            var fieldProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            var fieldOrigins = new ImmutableListBuilder<ColumnOrigin>();
            // Field names, properties, origins and literal text are appended in the same
            // dictionary enumeration order, so their positions line up.
            foreach (var pair in columnNameToValues)
            {
                var colName = pair.Key;
                var type = pair.Value.Item1;
                fields.Add(colName);
                fieldProperties.Add(type.DefaultProperties);
                fieldOrigins.Add(pair.Value.Item3);
                var value = pair.Value.Item2;
                // The value text is inserted between braces as given, without escaping, so callers
                // supply it already in expression syntax.
                sb.Append(separator).Append('{').Append(value).Append("} as ").Append(ExpressionUtilities.EscapeIdentifier(colName));
                separator = ", ";
            }

            // The fake table is registered in the context passed to the base constructor, with
            // each type's default properties, so the columns resolve under tableName.
            QualifiedTypeCheckContext.AddFakeTable(tableName, fields.Build(), fieldProperties.Build(), fieldOrigins.Build(), typeCheckContext.GlobalMethodRegistry);

            sb.Append(") as ").Append(ExpressionUtilities.EscapeIdentifier(tableName));
            fromPartExpression = sb.ToString();
        }

        public override bool IsExternal { get { return false; } }

        public override string FromPartExpression
        {
            get { return fromPartExpression; }
        }

        public static QuerySourceFromInlineTable CreateSingleColumnSingleRowTable(string tableName, string columnName, QualifiedTypeCheckContext typeCheckContext)
        {
            // Produces a one-row table whose single column holds the Integer constant 1 with a
            // matching valid-constant origin.
            return new QuerySourceFromInlineTable(tableName, typeCheckContext, new Dictionary<string, Tuple<DataType, string, ColumnOrigin>>() { {columnName, new Tuple<DataType, string, ColumnOrigin>(DataType.Integer, "1", ColumnOrigin.ValidConstant<int>(DataType.Integer, 1))} });
        }
        
        /// <summary>
        /// An inline table contributes no data tables or views to the source sets.
        /// </summary>
        public override void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {
            
        }

        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            
        }

        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables,
            Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType,
            bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {
            // The view is built by parsing the builder's query text. It has no extra source tables
            // or views, and aggregation follows the builder's NeedsAggregation flag.
            var expr = QueryExpressionParsed.Create(builder.GetQuery());
            var additionalSourceTables = new List<DataTable>();
            var additionalSourceViews = new List<DataView2>();
            return DataView2Cxx.Create(mainTable, builder.ViewName, expr, builder.NeedsAggregation ? DataViewAggregationBehavior.Aggregate : DataViewAggregationBehavior.DoNotAggregate,
                additionalSourceTables, additionalSourceViews, hierarchyTables, hierarchyTablesInOverExpressions, columnMarkerNameToTable,
                additionalSelections, dataViewType, gapFillingEnabled, onlyOneNonInteractiveSubset);
        }
    }
}
