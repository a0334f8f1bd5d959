/*
 * Rewrites a SQL query over a virtual join view so that it reads from the underlying tables joined
 * along data relations. The analyzer walks the query once, building a tree of scopes, one per
 * SqlQuery with a child for each nested query, recording every table reference and column name.
 * ResolveColumnsRecursively then maps each column that belongs to a view reference onto a column
 * of an aliased table chosen from the column's relation path attributes. The transformer copies
 * the query a second time, walking nested queries in the same order to reach the matching scopes,
 * and replaces columns and table references while adding user-defined attributes to the parameter
 * collection. One naming context is shared by all scopes, so aliases are unique across the whole
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Loader {
	[DoNotUseOutsideAssembly]
	internal sealed class TableAliasNamingContext {
		private readonly HashSet<string> usedNames = new HashSet<string>();

		/// <summary>
		/// The counter restarts at 2 on each call and rises until a free name is found: the first
		/// request for "Orders" gives "Orders", the second "Orders#2", the third "Orders#3".
		/// </summary>
		public string GetUniqueName(string preferredName) {
			string name = preferredName;
			int counter = 2;
			while (usedNames.Contains(name)) {
				name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}#{1}", preferredName, counter++);
			}
			usedNames.Add(name);
			return name;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class VirtualJoinViewJoin {
		private readonly string[] relationPath;
		private readonly DataRelationSchema relationSchema;
		private readonly string rightTableAlias;
		private readonly string leftTableAlias;

		public VirtualJoinViewJoin(string[] relationPath, DataRelationSchema relationSchema, string rightTableAlias,
			string leftTableAlias) {
			this.relationPath = relationPath;
			this.relationSchema = relationSchema;
			this.rightTableAlias = rightTableAlias;
			this.leftTableAlias = leftTableAlias;
		}

		public string[] RelationPath {
			get { return this.relationPath; }
		}

		public string LeftTableAlias {
			get { return this.leftTableAlias; }
		}

		/// <summary>
		/// Joins the relation's left table, under leftTableAlias, onto the table expression built
		/// so far.
		/// </summary>
		public SqlJoinOperation CreateJoin(SqlTableReference previousExpression) {
			SqlTableNameReference namedTable = SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(relationSchema.LeftTable.Name),
				leftTableAlias);

			// Equalities between each column pair are ANDed, the left column qualified by
			// leftTableAlias and the right one by rightTableAlias, so pairs (x, y) and (z, w) give
			// l.x = r.y AND l.z = r.w; Aggregate has no seed, so a relation with no column pairs
			// throws InvalidOperationException.
			SqlExpression joinExpression = relationSchema.ColumnPairs
				.Select(colPair => SqlQueryFactory.CreateEqualsExpression(
					SqlQueryFactory.CreateQualifiedColumnName(leftTableAlias, colPair.Item1.Name, colPair.Item1.ValueType),
					SqlQueryFactory.CreateQualifiedColumnName(rightTableAlias, colPair.Item2.Name, colPair.Item2.ValueType),
					DataValueType.Bool)).Aggregate((left, right) => SqlQueryFactory.CreateAndExpression(left, right, DataValueType.Bool));

			switch (relationSchema.JoinType) {
				// DataRelationJoinType.Cross still passes the join condition to the cross join
				// factory.
				case DataRelationJoinType.Cross:
					return SqlQueryFactory.CreateCrossJoin(previousExpression, namedTable, joinExpression);
				case DataRelationJoinType.FullOuter:
					return SqlQueryFactory.CreateFullOuterJoin(previousExpression, namedTable, joinExpression);
				case DataRelationJoinType.Inner:
					return SqlQueryFactory.CreateInnerJoin(previousExpression, namedTable, joinExpression);
				case DataRelationJoinType.LeftOuter:
					return SqlQueryFactory.CreateLeftOuterJoin(previousExpression, namedTable, joinExpression);
				case DataRelationJoinType.RightOuter:
					return SqlQueryFactory.CreateRightOuterJoin(previousExpression, namedTable, joinExpression);
				default:
					// A join type not handled above throws rather than producing a query with a
					// different join.
					throw new EnumNotImplementedException<DataRelationJoinType>(relationSchema.JoinType);
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class VirtualJoinViewQueryAnalyzer : SqlQueryWalker {
		private readonly VirtualJoinViewQueryAnalyzerResult rootResult = new VirtualJoinViewQueryAnalyzerResult();

		private VirtualJoinViewQueryAnalyzerResult currentScope;

		internal VirtualJoinViewQueryAnalyzerResult Result {
			get { return this.rootResult; }
		}

		/// <summary>
		/// Every column and every table name reference goes into the current scope; which of them
		/// belong to a view is decided later when columns are resolved.
		/// </summary>
		public override void Visit(SqlColumnName columnName) {
			this.currentScope.AddColumn(columnName);
			base.Visit(columnName);
		}

		public override void Visit(SqlTableNameReference tableNameReference) {
			this.currentScope.AddVirtualJoinView(tableNameReference);
			base.Visit(tableNameReference);
		}

		/// <summary>
		/// The outermost query uses the root result and each nested query gets a new child of the
		/// enclosing scope; the order in which children are added is the order the transformer
		/// later consumes them in.
		/// </summary>
		public override void Visit(SqlQuery query) {
			VirtualJoinViewQueryAnalyzerResult prevScope = this.currentScope;

			// Restoring the previous scope after the walk lets sibling subqueries each become
			// children of the same parent.
			this.currentScope = this.currentScope == null ? this.rootResult : this.currentScope.CreateNestedScope();

			base.Visit(query);
			this.currentScope = prevScope;
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class VirtualJoinViewQueryAnalyzerResult {
		private readonly List<VirtualJoinViewQueryAnalyzerResult> nestedScopes = new List<VirtualJoinViewQueryAnalyzerResult>();
		/// <summary>
		/// A set, so a column referenced several times in one scope is resolved once.
		/// </summary>
		private readonly HashSet<SqlColumnName> columnsInVjvQuery = new HashSet<SqlColumnName>();
		private readonly Dictionary<SqlColumnName, SqlColumnName> columnMap = new Dictionary<SqlColumnName, SqlColumnName>();
		/// <summary>
		/// Keyed by alias, or by table name when there is no alias; Dictionary.Add throws if one
		/// scope references the same name twice without distinct aliases.
		/// </summary>
		private readonly Dictionary<string, ExpandedVirtualJoinView> expandedVjvs = new Dictionary<string, ExpandedVirtualJoinView>();
		private readonly VirtualJoinViewQueryAnalyzerResult parentScope;
		private readonly TableAliasNamingContext namingContext;

		internal VirtualJoinViewQueryAnalyzerResult() : this(null, new TableAliasNamingContext()) {
		}

		private VirtualJoinViewQueryAnalyzerResult(VirtualJoinViewQueryAnalyzerResult parentScope, TableAliasNamingContext namingContext) {
			this.parentScope = parentScope;
			this.namingContext = namingContext;
		}

		internal IEnumerable<VirtualJoinViewQueryAnalyzerResult> NestedScopes {
			get { return this.nestedScopes; }
		}

		internal void AddColumn(SqlColumnName columnName) {
			this.columnsInVjvQuery.Add(columnName);
		}

		internal void AddVirtualJoinView(SqlTableNameReference vjvTable) {
			string vjvName = vjvTable.TableName.Name;
			string vjvReference = string.IsNullOrEmpty(vjvTable.Alias) ? vjvName : vjvTable.Alias;
			this.expandedVjvs.Add(vjvReference, new ExpandedVirtualJoinView(vjvName, this.namingContext));
		}

		internal VirtualJoinViewQueryAnalyzerResult CreateNestedScope() {
			VirtualJoinViewQueryAnalyzerResult vjvNestedScope = new VirtualJoinViewQueryAnalyzerResult(this, this.namingContext);
			this.nestedScopes.Add(vjvNestedScope);
			return vjvNestedScope;
		}

		internal void ResolveColumnsRecursively(DataTableSchema vjvSchema, DataRelationSchemaCollection dataRelations) {
			foreach (SqlColumnName column in this.columnsInVjvQuery) {
				ResolveOneColumn(column, vjvSchema, dataRelations);
			}

			foreach (VirtualJoinViewQueryAnalyzerResult nestedScope in this.nestedScopes) {
				nestedScope.ResolveColumnsRecursively(vjvSchema, dataRelations);
			}
		}

		/// <summary>
		/// Looks in this scope, then in each enclosing scope, so a correlated subquery sees
		/// mappings made for outer columns; a column mapped nowhere is returned unchanged.
		/// </summary>
		internal SqlColumnName TransformColumn(SqlColumnName columnName) {
			SqlColumnName newColumnName;
			if (this.columnMap.TryGetValue(columnName, out newColumnName)) {
				return newColumnName;
			}
			if (this.parentScope != null) {
				return this.parentScope.TransformColumn(columnName);
			}
			return columnName;
		}

		internal SqlTableReference TransformTable(SqlTableNameReference tableNameReference) {
			var vjvReference = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
			// Throws KeyNotFoundException for a reference that the analyzer did not record, so the
			// transformer must run on the same query that was analyzed.
			var vjvRelationList = this.expandedVjvs[vjvReference];
			return vjvRelationList.GetJoinExpression();
		}

		/// <summary>
		/// A column whose table qualifier is not a view reference in this scope is passed to the
		/// enclosing scope, and the mapping is stored there; a column matched in no scope is left
		/// unmapped.
		/// </summary>
		private void ResolveOneColumn(SqlColumnName column, DataTableSchema vjvSchema, DataRelationSchemaCollection dataRelations) {
			ExpandedVirtualJoinView expandedVjv;
			if (this.expandedVjvs.TryGetValue(column.TableName, out expandedVjv)) {
				string[] relationPath;
				string strRelationPath, originColumn;
				// The column must exist in the view schema by name, otherwise the column indexer
				// fails.
				IDictionary<string, string> attributes = vjvSchema.Columns[column.ColumnName].Attributes;
				if (attributes.TryGetValue("VirtualJoinView.RelationPath", out strRelationPath)) {
					// The path is tab-separated, so "A\tB" becomes two relation names; without the
					// attribute the path is empty.
					relationPath = strRelationPath.Split('\t');
				}
				else {
					relationPath = new string[] { };
				}
				if (!attributes.TryGetValue("VirtualJoinView.OriginColumn", out originColumn)) {
					originColumn = column.ColumnName;
				}

				// Registers the tables along the path with the expanded view and returns the alias
				// under which the column's table appears in the join.
				string nestedTableAlias = expandedVjv.GetTableAliasAndRegisterDimensionTable(relationPath, dataRelations);

				MutableDataColumnSchema mutableColumnSchema = new MutableDataColumnSchema(originColumn, column.ExpectedType);
				string originTable;
				if (attributes.TryGetValue("VirtualJoinView.OriginDimension", out originTable)) {
					mutableColumnSchema.Attributes.Add("Elteno.OriginalTableName", originTable);
				}
				this.columnMap.Add(column, SqlQueryFactory.CreateQualifiedColumnName(nestedTableAlias, originColumn,
					column.ExpectedType,
					mutableColumnSchema.AsImmutable()));
			}
			else if (this.parentScope != null) {
				this.parentScope.ResolveOneColumn(column, vjvSchema, dataRelations);
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class VirtualJoinViewQueryTransformer : CopyVisitor {
		private readonly DataTableSchema virtualJoinViewTable;
		private readonly VirtualJoinViewQueryAnalyzerResult rootScope;
		private VirtualJoinViewQueryAnalyzerResult currentScope;
		private IEnumerator<VirtualJoinViewQueryAnalyzerResult> currentSubscopeEnumerator;

		internal VirtualJoinViewQueryTransformer(DataTableSchema virtualJoinViewTable,
			VirtualJoinViewQueryAnalyzerResult rootScope) {
			this.virtualJoinViewTable = virtualJoinViewTable;
			this.rootScope = rootScope;
		}

		public static SqlQuery AnalyzeAndTransform(
			SqlQuery query,
			DataTableSchema virtualJoinViewTable,
			DataRelationSchemaCollection relations) {
			// Views whose columns carry neither a relation path nor user-defined attributes, and
			// whose named parameters have none either, return the same query object unchanged.
			if(!virtualJoinViewTable.Columns.Any(c => c.Attributes.ContainsKey("VirtualJoinView.RelationPath") || c.UserDefinedAttributes.Any())) {
				// common case: can not be a VJV since columns dont have attributes about it. Save the cost of running VirtualJoinViewQueryAnalyzer
				if(!virtualJoinViewTable.NamedParameters.Any(p => p.UserDefinedAttributes.Any())) {
					return query;
				}
			}
			VirtualJoinViewQueryAnalyzer analyzer = new VirtualJoinViewQueryAnalyzer();

			query.Accept(analyzer);

			// Columns must be resolved before the transformer runs, because TransformColumn only
			// reads mappings already stored.
			analyzer.Result.ResolveColumnsRecursively(virtualJoinViewTable, relations);

			VirtualJoinViewQueryTransformer transformer = new VirtualJoinViewQueryTransformer(
				virtualJoinViewTable,
				analyzer.Result);
			query.Accept(transformer);

			return transformer.Result as SqlQuery;
		}

		/// <summary>
		/// The replacement is pushed onto the copy stack instead of a copy of the original node.
		/// </summary>
		public override void Visit(SqlColumnName columnName) {
			var e = this.currentScope.TransformColumn(columnName);
			Stack.Push(e);
		}

		public override void Visit(SqlTableNameReference tableNameReference) {
			var e = this.currentScope.TransformTable(tableNameReference);
			Stack.Push(e);
		}

		/// <summary>
		/// Only columns and named parameters with at least one user-defined attribute are passed
		/// on, each keyed by its name.
		/// </summary>
		public override void Visit(SqlParameterCollection parameters) {
			var columns = this.virtualJoinViewTable.Columns.Where(c => c.UserDefinedAttributes.Count > 0).ToDictionary(x => x.Name, x => x.UserDefinedAttributes);
			var tableParameters = this.virtualJoinViewTable.NamedParameters.Where(c => c.UserDefinedAttributes.Count > 0).ToDictionary(x => x.Name, x => x.UserDefinedAttributes);
			Stack.Push(parameters.AddUserDefinedAttributes(columns, tableParameters));
		}

		/// <summary>
		/// Each nested query takes the next child scope from the parent's enumerator, which pairs
		/// scopes with queries correctly only if queries are visited in the same order as during
		/// analysis.
		/// </summary>
		public override void Visit(SqlQuery query) {
			VirtualJoinViewQueryAnalyzerResult prevScope = this.currentScope;
			IEnumerator<VirtualJoinViewQueryAnalyzerResult> prevSubscopeEnumerator = this.currentSubscopeEnumerator;

			if (this.currentScope == null) {
				this.currentScope = this.rootScope;
			}
			else {
				this.currentSubscopeEnumerator.MoveNext();
				this.currentScope = this.currentSubscopeEnumerator.Current;
			}
			this.currentSubscopeEnumerator = this.currentScope.NestedScopes.GetEnumerator();

			base.Visit(query);

			// Both the scope and its enumerator are restored so that the next sibling subquery
			// continues from the parent's enumerator position.
			this.currentScope = prevScope;
			this.currentSubscopeEnumerator = prevSubscopeEnumerator;
		}
	}
}
