/*
 * Rewrites a SQL query that joins several tables into one import query per table alias plus an
 * in-memory query that performs the join over the imported results. CreatePlan finds the innermost
 * query and walks it to collect the columns each alias uses. It pushes the parts of the combined
 * WHERE clauses that concern only one alias into that alias's import query and points table
 * references at each import query's view name. It then merges import queries over the same
 * external table where they allow it. ExecutePlan runs the import queries serially or in parallel,
 * collects the resulting views in a shared context, and type-checks a generated CREATE VIEW over
 * the in-memory query against those views; the context disposes the views when execution ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Proxy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Access.Loader
{
	/// <summary>
	/// Removes JOINs from a query by partitioning the query on a per-table basis and performing
	/// the join in-memory.
	/// </summary>
	internal static class ImportQueryPartitioning
	{
		/// <summary>
		/// Creates a plan for how to execute a query by partitioning on a per-table basis.
		/// </summary>
		/// <param name="query">The query to partition.</param>
		/// <param name="schema">The schema of the data.</param>
		/// <param name="executionMode">The execution mode for the queries.</param>
		/// <returns>An import query execution plan.</returns>
		public static ImportQueryExecutionPlan CreatePlan(SqlQuery query, DataSchema schema, ImportQueryExecutionMode executionMode)
		{
			// Alias mapping and partitioning use the innermost query, while filter combining and
			// table-name replacement below still run over the whole query.
			var innerMostQuery = InnerMostQueryFinder.Find(query);
			IDictionary<string, string> aliasToName =
				TableAliases.GetAliasToNameMapping(innerMostQuery.FromClause);

			// The visitor adds one builder per table alias that appears as a column qualifier, so
			// a joined table none of whose columns are referenced gets no import query.
			var queryVisitor = new ImportQueryPartitioningVisitor(aliasToName);
			innerMostQuery.Accept(queryVisitor);

			// Zero or one collected alias means there is no join to remove, and this is reported
			// as an exception rather than as a single-table plan.
			if (queryVisitor.ImportQueries.Count <= 1)
			{
				throw new System.NotSupportedException("There are no JOINs in the query.");
			}

			// WHERE clauses from every query level are ANDed, with each column traced through FROM
			// subqueries to its origin column. This lets a filter written on an outer query still
			// reach an import query. The result is null when no level has a WHERE clause.
			var combinedWhereClause = WhereClauseCombiner.CombineWhereClauses(query);
			if (combinedWhereClause != null)
			{
				foreach (var table in queryVisitor.ImportQueries)
				{
					// Each alias keeps only the conditions it can evaluate from its own columns
					// and constants; the rest fold away, leaving null if nothing remains. The
					// in-memory query keeps the full WHERE clauses, so the pushed filter only
					// narrows what is imported.
					table.Filter = FilterPushDown.ExtractFilter(combinedWhereClause, table.SourceAliasName);
				}
			}

			// Replacement is keyed by alias and keeps the alias, so a column such as a.x still
			// resolves, now against the alias's view.
			var replacements = queryVisitor.ImportQueries.ToDictionary(kvp => kvp.SourceAliasName, kvp => kvp.ViewName);
			var sqlQuery = TableNameReplacer.ReplaceTableNames(query, replacements);
			if (schema != null)
			{
				// The alias map from the innermost FROM clause still applies here, because the
				// replacement above keeps every alias unchanged.
				sqlQuery = HandleCaseSensitivity(sqlQuery, schema, aliasToName);
			}

			// OptimizePlan may merge import queries that share an external table and redirect the
			// merged aliases to the combined view.
			return OptimizePlan(new ImportQueryExecutionPlan(
				query,
				sqlQuery,
				queryVisitor.MainTableAliasName,
				queryVisitor.ImportQueries.Select(q => q.Build()),
				executionMode));
		}

		/// <summary>
		/// The <see cref="ImportQuery"/> takes the form of a <c>SELECT ... FROM ...
		/// WHERE ...</c> SQL query. This method extracts the relevant pieces.
		/// </summary>
		/// <param name="originalQuery">The original query in which <paramref name="table"/> appears.</param>
		/// <param name="table">The query table that we are using.</param>
		/// <returns>The SQL query.</returns>
		public static SqlQuery CreateSqlQuery(SqlQuery originalQuery, ImportQuery table)
		{
			// Each collected source column is selected under its own column name, so the view
			// exposes the names the in-memory query refers to.
			var select = SqlQueryFactory.CreateSelectClause(
				table.SourceColumns.Select((c, i) => SqlQueryFactory.CreateAliasColumnReference(c, c.ColumnName)).ToList());
			// The external table keeps the source alias, so alias-qualified columns in the
			// pushed-down filter still resolve.
			var from = SqlQueryFactory.CreateFromClause(
				SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(table.ExternalTableName), table.SourceAliasName));
			var where = table.Filter == null ? null : SqlQueryFactory.CreateWhereClause(table.Filter);
			// The original parameters are passed on so parameter references inside the pushed-down
			// filter stay bound.
			return SqlQueryFactory.CreateQuery(select, from, where, null, null, null, originalQuery.Parameters);
		}

		/// <summary>
		/// Returns a string representation of the <see cref="ImportQueryExecutionPlan.InMemoryQuery"/>.
		/// </summary>
		/// <param name="plan">The query execution plan.</param>
		/// <returns>The string representation of the query.</returns>
		public static string GetInMemoryQuery(ImportQueryExecutionPlan plan)
		{
			return ProxyAdapterQueryFormatter.Format(TransformInMemoryQuery(plan.InMemoryQuery));
		}

		/// <summary>
		/// Transforms a query to make it run correctly in memory.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>The transformed query.</returns>
		public static SqlQuery TransformInMemoryQuery(SqlQuery query)
		{
			// Self joins can arise once OptimizePlan points two aliases at one combined view; each
			// repeated reference is turned into a subquery here.
			return SelfJoinsToSubqueriesRewriter.Rewrite(query);
		}

		/// <summary>
		/// Executes a query partitioning plan.
		/// </summary>
		/// <param name="plan">The plan.</param>
		/// <param name="session">The Cxx session.</param>
		/// <param name="methodRegistry">The method registry.</param>
		/// <param name="executor">An executor that can execute import queries.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		/// <returns>The result of the query execution.</returns>
		public static DataAdapterMethodResult<DataAdapterQueryResultContent> ExecutePlan(
			ImportQueryExecutionPlan plan,
			CxxSession session,
			GlobalMethodRegistry methodRegistry,
			ImportQueryExecutor executor,
			CancellationToken cancellationToken)
		{
			// Disposing the context at the end of the using block disposes every view it
			// collected, also when a query or the type check throws.
			using (var context = new ImportQueryExecutionContext(executor, session, methodRegistry))
			{
				if (plan.ExecutionMode == ImportQueryExecutionMode.Serial)
				{
					ExecuteQueries(context, plan, cancellationToken);
				}
				else
				{
					ExecuteQueriesInParallel(context, plan, cancellationToken);
				}

				var inMemoryQuery = GetInMemoryQuery(plan);
				// A new GUID names the final view, so repeated executions in the same session get
				// distinct view names.
				var createView = CreateViewExpressionParsed.Create(string.Format("create view [{0}] as {1}", Guid.NewGuid(), inMemoryQuery));
				var propertyRegistry = EmptyDataPropertyRegistry.Instance;
				var typecheckContext = new QualifiedTypeCheckContext(context.MethodRegistry, propertyRegistry, context.Session);
				var metadataBuilder = new MetadataBuilder(propertyRegistry);

				// Each imported view is added to the type-check context so the table names in the
				// CREATE VIEW resolve, and to the metadata builder that supplies the metadata for
				// the result view.
				foreach (var result in context.GetViews())
				{
					cancellationToken.ThrowIfCancellationRequested();
					typecheckContext.Add(result.View);
					metadataBuilder.Add(session, methodRegistry, result.View, null);
				}

				var createViewResult = CxxCreateViewResult.Create(createView.CreateTypecheckedExpression(typecheckContext, plan.MainTableAliasName), metadataBuilder.Build(), context.Session);
				return new DataAdapterMethodResult<DataAdapterQueryResultContent>(
					new DataAdapterQueryResultContent(
						context.Session,
						new CxxTable(createViewResult.ViewId, createViewResult.ColumnIds),
						TypeInformation.GetSbdfTableMetadata(plan.OriginalQuery, new List<Type>())));
			}
		}

		private static void ExecuteQueries(ImportQueryExecutionContext context, ImportQueryExecutionPlan plan, CancellationToken cancellationToken)
		{
			// Cancellation is checked before each import query and also passed into it.
			foreach (var table in plan.ImportQueries)
			{
				cancellationToken.ThrowIfCancellationRequested();

				var sqlQuery = CreateSqlQuery(plan.OriginalQuery, table);
				context.ExecuteQuery(sqlQuery, table.ViewName, cancellationToken);
			}
		}
		private static void ExecuteQueriesInParallel(ImportQueryExecutionContext context, ImportQueryExecutionPlan plan, CancellationToken cancellationToken)
		{
			// The local source lets a failing task cancel its siblings, while the registration
			// forwards external cancellation into it. Because of the using order, the registration
			// is disposed before the source.
			using (var cts = new CancellationTokenSource())
			using (var registration = cancellationToken.Register(() => cts.Cancel()))
			{
				CancellationToken token = cts.Token;
				// Select is lazy, so the tasks start only when ToArray is called in WaitAll.
				// Passing the token to StartNew lets a task that has not started yet be cancelled
				// without running.
				var tasks = plan.ImportQueries
					.Select(q => Task.Factory.StartNew(() =>
					{
						try
						{
							var sqlQuery = CreateSqlQuery(plan.OriginalQuery, q);
							context.ExecuteQuery(sqlQuery, q.ViewName, token);
						}
						catch
						{
							// A failure cancels the shared source so the other imports stop early,
							// then the exception is rethrown into the task. If Cancel throws
							// ObjectDisposedException, that exception is swallowed and the task
							// ends without rethrowing.
							try
							{
								cts.Cancel();
								throw;
							}
							catch (ObjectDisposedException)
							{
							}
						}
					}, token));

				try
				{
					// When the external token is cancelled, WaitAll throws
					// OperationCanceledException directly instead of an AggregateException.
					Task.WaitAll(tasks.ToArray(), cancellationToken);
				}
				catch (AggregateException e)
				{
					DataAdapterException firstAdapterException = null;
					// The first DataAdapterException is kept and cancellations count as handled;
					// any other exception type makes Handle throw a new AggregateException. For
					// example, one task failing with a DataAdapterException while the others end
					// cancelled leads to that adapter exception being thrown.
					e.Handle(ex =>
					{
						if (ex is DataAdapterException ae)
						{
							firstAdapterException = firstAdapterException ?? ae; 
							return true; 
						}

						return ex is OperationCanceledException || ex is CanceledException;
					});

					if (firstAdapterException != null)
					{
						throw firstAdapterException;
					}
				}

				// When only cancellations were swallowed above, this turns external cancellation
				// into an exception instead of a normal return.
				cancellationToken.ThrowIfCancellationRequested();
			}
		}

		/// <summary>
		/// Optimizes a plan by combining import queries.
		/// </summary>
		/// <param name="plan">The plan.</param>
		/// <returns>The optimized plan.</returns>
		private static ImportQueryExecutionPlan OptimizePlan(ImportQueryExecutionPlan plan)
		{
			// Within each external table, the first query absorbs later ones in order. Later
			// checks run against the already combined query, because prev is replaced after each
			// merge. For example, with aliases a, b and c on table T, where a and b combine but c
			// does not, the plan holds the combination of a and b plus c, and references to alias
			// b now read from the combined view. Queries left in rest are not tried against each
			// other.
			var combinedQueries = new List<ImportQuery>();
			SqlQuery currentQuery = plan.InMemoryQuery;
			foreach (var sourceQueries in plan.ImportQueries.GroupBy(q => q.ExternalTableName))
			{
				List<ImportQuery> sameSource = sourceQueries.ToList();
				var prev = sameSource[0];
				var rest = new List<ImportQuery>();
				foreach (var q in sameSource.Skip(1))
				{
					if (prev.CanCreateCombination(q))
					{
						prev = prev.CreateCombination(q);
						currentQuery = TableNameReplacer.ReplaceTableNames(
							currentQuery,
							new Dictionary<string, string> { [q.SourceAliasName] = prev.ViewName });
					}
					else
					{
						rest.Add(q);
					}
				}

				combinedQueries.Add(prev);
				rest.ForEach(combinedQueries.Add);
			}

			return new ImportQueryExecutionPlan(plan.OriginalQuery, currentQuery, plan.MainTableAliasName, combinedQueries,
				plan.ExecutionMode);
		}

		private static SqlQuery HandleCaseSensitivity(SqlQuery query, DataSchema schema, IDictionary<string, string> tableAliasToSourceName)
		{
			// The handler copies the query, wrapping string operands in Upper where
			// case-insensitive tables are compared.
			var visitor = new CaseSensitivityHandler(schema, tableAliasToSourceName);
			query.Accept(visitor);

			return (SqlQuery)visitor.Result;
		}

		/// <summary>
		/// Shared by the parallel import tasks, so every access to the view list is made under a
		/// lock on the context.
		/// </summary>
		private sealed class ImportQueryExecutionContext : IDisposable
		{
			private readonly ImportQueryExecutor queryExecutor;
			private readonly List<CxxViewResult> views;

			public ImportQueryExecutionContext(ImportQueryExecutor queryExecutor, CxxSession session, GlobalMethodRegistry methodRegistry)
			{
				this.queryExecutor = queryExecutor;
				views = new List<CxxViewResult>();
				this.Session = session;
				this.MethodRegistry = methodRegistry;
			}

			public CxxSession Session { get; }

			public GlobalMethodRegistry MethodRegistry { get; }

			public void ExecuteQuery(SqlQuery sqlQuery, string viewName, CancellationToken token)
			{
				// The result is asserted successful before its content is turned into a temporary
				// view under the requested name.
				var result = queryExecutor.Invoke(sqlQuery, token);
				result.AssertSuccessful();
				var createCxxViewResult = result.Content.CreateCxxView(viewName, MethodRegistry, ColumnOrigin.Temporary);
				lock (this)
				{
					// Will be used in the CREATE VIEW expression to create the final view.
					views.Add(createCxxViewResult);
				}
			}

			public IReadOnlyList<CxxViewResult> GetViews()
			{
				lock (this)
				{
					// A copy is returned so callers can enumerate it outside the lock.
					return views.ToList();
				}
			}

			public void Dispose()
			{
				List<CxxViewResult> viewsCopy;
				lock (this)
				{
					// The copy is taken under the lock, but the views are disposed outside it.
					viewsCopy = views.ToList();
				}

				viewsCopy.ForEach(x => x.Dispose());
			}
		}

		/// <summary>
		/// Collects one import-query builder per column qualifier and records the table reference
		/// as the main alias. It throws on GROUP BY and on function calls.
		/// </summary>
		private sealed class ImportQueryPartitioningVisitor : SqlQueryWalker
		{
			public ImportQueryPartitioningVisitor(IDictionary<string, string> tableAliasToName)
			{
				ImportQueries = new ImportQueryCollection(tableAliasToName);
			}

			public string MainTableAliasName { get; private set; }

			public ImportQueryCollection ImportQueries { get; }

			public override void Visit(SqlColumnName columnName)
			{
				ImportQueries.GetOrAdd(columnName.TableName).AddColumn(columnName);
				base.Visit(columnName);
			}

			public override void Visit(SqlTableNameReference tableNameReference)
			{
				// Base is not called, so nothing beneath a table reference is walked. When there
				// are several references, the last one visited sets the main alias.
				this.MainTableAliasName = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
			}

			public override void Visit(SqlGroupByClause groupBy)
			{
				throw new NotSupportedException("GROUP BY clauses are not supported.");
			}

			public override void Visit(SqlFunctionCall functionCall)
			{
				throw new NotSupportedException("Function calls are not supported.");
			}
		}

		/// <summary>
		/// Copies a query, wrapping the string sides of relational comparisons in Upper when either
		/// side is a column of a table the schema marks case-insensitive. For example, a.name =
		/// 'Foo' becomes Upper(a.name) = Upper('Foo'). A counter is used instead of a flag, so
		/// nested relational expressions restore the outer state correctly.
		/// </summary>
		private sealed class CaseSensitivityHandler : CopyVisitor
		{
			private readonly DataSchema schema;
			private readonly IDictionary<string, string> tableAliasToSourceName;
			private int inCaseInsensitiveExpression;

			public CaseSensitivityHandler(DataSchema schema, IDictionary<string, string> tableAliasToSourceName)
			{
				this.schema = schema;
				this.tableAliasToSourceName = tableAliasToSourceName;
			}

			public override void Visit(SqlBinaryExpression binaryExpression)
			{
				if (!binaryExpression.IsRelational || !IsCaseInsensitive(binaryExpression))
				{
					base.Visit(binaryExpression);
					return;
				}

				inCaseInsensitiveExpression++;
				base.Visit(binaryExpression);
				inCaseInsensitiveExpression--;
			}

			public override void Visit(SqlColumnName columnName)
			{
				// Inside such a comparison only string-typed columns are wrapped; other columns
				// are copied unchanged.
				if (this.inCaseInsensitiveExpression == 0 || columnName.ExpectedType != DataValueType.String)
				{
					base.Visit(columnName);
					return;
				}

				this.PushUpperCase(columnName);
			}

			public override void Visit(SqlStringValue stringValue)
			{
				if (this.inCaseInsensitiveExpression == 0)
				{
					base.Visit(stringValue);
					return;
				}

				this.PushUpperCase(stringValue);
			}

			private void PushUpperCase(SqlExpression expression)
			{
				var transformedExpression = SqlQueryFactory.CreateFunctionCall("Upper", new[] { expression }, expression.ExpectedType);
				this.Stack.Push(transformedExpression);
			}


			private bool IsCaseInsensitive(SqlBinaryExpression expression)
			{
				// Only direct column operands are checked, so a column nested inside another
				// expression does not mark the comparison.
				return expression.Left is SqlColumnName left && IsCaseInsensitive(left.TableName) || expression.Right is SqlColumnName right && IsCaseInsensitive(right.TableName);
			}

			private bool IsCaseInsensitive(string tableName)
			{
				// An unknown alias, or a table missing from the schema, counts as case-sensitive.
				if (this.tableAliasToSourceName.TryGetValue(tableName, out string sourceTableName))
				{
					if (this.schema.Tables.TryGet(sourceTableName, out DataTableSchema table))
					{
						return table.HasCaseInsensitiveCollation;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Keeps the first reference to each table name and rewrites every later reference to the
		/// same name into an aliased subquery. The names seen are tracked across all query levels.
		/// For example, FROM V a JOIN V b ON a.k = b.k becomes FROM V a JOIN (SELECT b.k AS k FROM
		/// V b) b.
		/// </summary>
		private sealed class SelfJoinsToSubqueriesRewriter : CopyVisitor
		{
			private readonly ISet<string> sourceTableNames = new HashSet<string>();

			private readonly Stack<SqlQuery> currentQuery = new Stack<SqlQuery>();

			private readonly Stack<SqlExpression> currentJoinCondition = new Stack<SqlExpression>();

			public SelfJoinsToSubqueriesRewriter()
			{
			}

			public static SqlQuery Rewrite(SqlQuery query)
			{	
				var rewriter = new SelfJoinsToSubqueriesRewriter();
				query.Accept(rewriter);
				return (SqlQuery)rewriter.Result;
			}

			public override void Visit(SqlQuery query)
			{
				this.currentQuery.Push(query);
				base.Visit(query);
				this.currentQuery.Pop();
			}

			public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
			{
				this.VisitJoinOperation(leftOuterJoinOperation, () => base.Visit(leftOuterJoinOperation));
			}

			public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
			{
				this.VisitJoinOperation(rightOuterJoinOperation, () => base.Visit(rightOuterJoinOperation));
			}

			public override void Visit(SqlInnerJoinOperation innerJoinOperation)
			{
				this.VisitJoinOperation(innerJoinOperation, () => base.Visit(innerJoinOperation));
			}

			public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
			{
				this.VisitJoinOperation(fullOuterJoinOperation, () => base.Visit(fullOuterJoinOperation));
			}

			public override void Visit(SqlCrossJoinOperation crossJoinOperation)
			{
				this.VisitJoinOperation(crossJoinOperation, () => base.Visit(crossJoinOperation));
			}
			
			public override void Visit(SqlTableNameReference tableNameReference)
			{
				if (this.sourceTableNames.Add(tableNameReference.TableName.Name))
				{
					base.Visit(tableNameReference);
					return;
				}

				// The subquery selects only the columns referenced under this alias in the select
				// list, the innermost join being visited, the WHERE clause and the GROUP BY
				// clause.
				var query = this.currentQuery.Peek();
				var aliasedTableName = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
				var finder = new ColumnNamesFinder();
				query.SelectClause.Accept(finder);

				this.currentJoinCondition.Peek()?.Accept(finder);
				query.WhereClause?.Accept(finder);
				query.GroupByClause?.Accept(finder);

				var subquery = SqlQueryFactory.CreateSubqueryTableReference(
					SqlQueryFactory.CreateSelectTableReference(
						SqlQueryFactory.CreateQuery(
							SqlQueryFactory.CreateSelectClause(finder.Result
								.Where(c => c.TableName == aliasedTableName)
								.Select(c => SqlQueryFactory.CreateAliasColumnReference(c, c.ColumnName)).ToList()),
							SqlQueryFactory.CreateFromClause(tableNameReference),
							null, null, null, null)),
					tableNameReference.Alias);

				// The subquery keeps the original alias, so the outer column references are
				// unchanged.
				this.Stack.Push(subquery);
			}

			private void VisitJoinOperation(SqlJoinOperation joinOperation, Action baseVisitor)
			{
				this.currentJoinCondition.Push(joinOperation.Condition);
				baseVisitor();
				this.currentJoinCondition.Pop();
			}

			private sealed class ColumnNamesFinder : SqlQueryWalker
			{
				private readonly ISet<Tuple<string, string>> foundNames = new HashSet<Tuple<string, string>>();
				public List<SqlColumnName> Result { get; } = new List<SqlColumnName>();

				public override void Visit(SqlColumnName sqlColumnName)
				{
					// Duplicates are detected by table and column name, so each qualified column
					// is selected once.
					if (this.foundNames.Add(Tuple.Create(sqlColumnName.TableName, sqlColumnName.ColumnName)))
					{
						this.Result.Add(sqlColumnName);
					}
				}
			}
		}

		/// <summary>
		/// The result is set after the children are visited and only while it is still null. The
		/// first query to finish, the deepest along the first path, wins: for a query selecting
		/// FROM a subquery, that is the subquery.
		/// </summary>
		private sealed class InnerMostQueryFinder : SqlQueryWalker
		{
			private SqlQuery result = null;

			public static SqlQuery Find(SqlQuery query)
			{
				var visitor = new InnerMostQueryFinder();
				query.Accept(visitor);
				return visitor.result;
			}

			public override void Visit(SqlQuery query)
			{
				base.Visit(query);
				this.result = this.result ?? query;
			}
		}

		/// <summary>
		/// Only FROM and WHERE are walked, so FROM subqueries are visited before their outer query.
		/// An inner WHERE therefore ends up on the left of the AND chain.
		/// </summary>
		private sealed class WhereClauseCombiner : SqlQueryWalker
		{
			private SqlExpression result;

			private readonly Stack<SqlQuery> currentQuery = new Stack<SqlQuery>();

			public WhereClauseCombiner()
			{
			}

			public static SqlExpression CombineWhereClauses(SqlQuery query)
			{
				var combiner = new WhereClauseCombiner();
				query.Accept(combiner);
				return combiner.result;
			}

			public override void Visit(SqlQuery query)
			{
				this.currentQuery.Push(query);
				query.FromClause.Accept(this);
				query.WhereClause?.Accept(this);
				this.currentQuery.Pop();
			}

			public override void Visit(SqlWhereClause whereClause)
			{
				// Column names are traced through the current query's FROM subquery chain, so
				// every condition refers to base-table columns.
				var originColumnInserter = new OriginColumnInserter(this.currentQuery.Peek());
				whereClause.Expression.Accept(originColumnInserter);
				var mapping = (SqlExpression)originColumnInserter.Result;

				this.result = this.result == null ? mapping : SqlQueryFactory.CreateAndExpression(this.result, mapping, DataValueType.Bool);
			}
		}

		/// <summary>
		/// Copies a tree, replacing each table reference whose alias, or name when it has no alias,
		/// is a key in the mapping. The key is kept as the alias. For example, with {a: V1}, FROM T
		/// a becomes FROM V1 a, and with {T: V2}, FROM T becomes FROM V2 T.
		/// </summary>
		private sealed class TableNameReplacer : CopyVisitor
		{
			private readonly IDictionary<string, string> tableNameMapping;

			private TableNameReplacer(IDictionary<string, string> tableNameMapping)
			{
				this.tableNameMapping = tableNameMapping;
			}

			public static T ReplaceTableNames<T>(T expression, IDictionary<string, string> tableNameMapping) where T : SqlTreeNode
			{
				var rw = new TableNameReplacer(tableNameMapping);
				expression.Accept(rw);

				return (T)rw.Result;
			}

			public override void Visit(SqlTableNameReference tableNameReference)
			{
				var key = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
				if (this.tableNameMapping.TryGetValue(key, out string newTableName))
				{
					var tableName = SqlQueryFactory.CreateTableName(newTableName);
					this.Stack.Push(SqlQueryFactory.CreateTableNameReference(tableName, key));
					return;
				}

				base.Visit(tableNameReference);
			}
		}

		/// <summary>
		/// Copies an expression, replacing each column name with the column it comes from through
		/// the query's FROM subqueries.
		/// </summary>
		private sealed class OriginColumnInserter : CopyVisitor
		{
			private readonly SqlQuery selectQuery;

			public OriginColumnInserter(SqlQuery selectQuery)
			{
				this.selectQuery = selectQuery;
			}

			public override void Visit(SqlColumnName columnName)
			{
				var transformedColumnName = FindOriginColumn(this.selectQuery, columnName);
				this.Stack.Push(transformedColumnName);
			}

			private static SqlColumnName FindOriginColumn(SqlQuery currentQuery, SqlColumnName columnName)
			{
				// Columns pass through unchanged when the FROM is not a subquery, or when no
				// select column carries their name as alias. Matching uses the alias only and
				// ignores the table qualifier. For example, x over (SELECT t.a AS x FROM T t)
				// becomes t.a.
				if (!(currentQuery.FromClause.TableReference is SqlSubqueryTableReference subqueryTableReference))
				{
					return columnName;
				}

				var subquery = (SqlSelectTableReference)subqueryTableReference.Subquery;
				foreach (SqlColumnReference column in subquery.Query.SelectClause.Columns)
				{
					if (column.Alias != columnName.ColumnName)
					{
						continue;
					}

					if (!(column.Expression is SqlColumnName sqlColumnName))
					{
						throw new NotSupportedException("Expressions are not supported.");
					}

					return FindOriginColumn(subquery.Query, sqlColumnName);
				}

				return columnName;
			}
		}

		/// <summary>
		/// Copies a filter, replacing every condition this alias cannot evaluate with true. Because
		/// AND and OR are copied recursively, constant folding then removes the replaced parts. For
		/// example, for alias a, a.x &gt; 5 AND b.y = a.z becomes a.x &gt; 5 AND true, which folds
		/// to a.x &gt; 5. Under OR, one replaced side folds the whole OR to true, which only widens
		/// the filter.
		/// </summary>
		private sealed class FilterPushDown : CopyVisitor
		{
			private readonly string targetTableName;

			private FilterPushDown(string targetTableName)
			{
				this.targetTableName = targetTableName;
			}

			private bool CanPushDown(SqlExpression expr)
			{
				switch (expr)
				{
					case SqlConstantValue _:
						return true;

					case SqlColumnName column:
						return column.TableName == this.targetTableName;

					default:
						return false;
				}
			}

			public override void Visit(SqlBinaryExpression binaryExpression)
			{
				if (binaryExpression.IsRelational)
				{
					if (!this.CanPushDown(binaryExpression.Left) ||
					    !this.CanPushDown(binaryExpression.Right))
					{
						// Only relational comparisons between this alias's columns and constants
						// are kept; any other operand, such as a parameter, makes the comparison
						// true.
						this.Stack.Push(True());
						return;
					}
				}

				base.Visit(binaryExpression);
			}

			public override void Visit(SqlInValuesExpression inValuesExpression)
			{
				if (!(inValuesExpression.Left is SqlColumnName columnName))
				{
					throw new NotSupportedException("IN is only supported for column names.");
				}

				if (columnName.TableName != this.targetTableName)
				{
					this.Stack.Push(True());
					return;
				}

				base.Visit(inValuesExpression);
			}

			public override void Visit(SqlIsNullExpression isNullExpression)
			{
				if (!(isNullExpression.Expression is SqlColumnName columnName))
				{
					throw new NotSupportedException("IS NULL is only supported for column names.");
				}

				// IS NULL is never pushed down, even for this alias.
				this.Stack.Push(True());
			}

			public override void Visit(SqlIsNotNullExpression isNotNullExpression)
			{
				if (!(isNotNullExpression.Expression is SqlColumnName columnName))
				{
					throw new NotSupportedException("IS NOT NULL is only supported for column names.");
				}

				if (columnName.TableName != this.targetTableName)
				{
					this.Stack.Push(True());
					return;
				}

				base.Visit(isNotNullExpression);
			}

			public override void Visit(SqlNotExpression notExpression)
			{
				// Replacing a condition under NOT with true would turn into false and drop rows,
				// so NOT is rejected instead.
				throw new NotSupportedException("NOT expressions are not supported.");
			}

			public static SqlExpression ExtractFilter(SqlExpression mainFilter, string targetTableName)
			{
				var pushDown = new FilterPushDown(targetTableName);
				mainFilter.Accept(pushDown);
				var result = (SqlExpression)pushDown.Result;
				result = ConstantFoldingAndPropagation.Execute(result);
				// A filter that folds to true becomes null, which means no WHERE clause in
				// CreateSqlQuery.
				if (result is SqlTruthValue tv && tv.Value == true)
				{
					return null;
				}

				return result;
			}

			private static SqlTruthValue True()
			{
				return SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool);
			}
		}

		/// <summary>
		/// Builders are keyed by source alias, so each alias appears once. An alias missing from
		/// the map uses itself as the external table name, for example an unaliased table whose
		/// columns are qualified by its own name.
		/// </summary>
		private sealed class ImportQueryCollection : KeyedCollection<string, ImportQueryBuilder>
		{
			private readonly IDictionary<string, string> tableAliasToName;

			public ImportQueryCollection(IDictionary<string, string> tableAliasToName)
			{
				this.tableAliasToName = tableAliasToName;
			}

			protected override string GetKeyForItem(ImportQueryBuilder item)
			{
				return item.SourceAliasName;
			}

			public ImportQueryBuilder GetOrAdd(string name)
			{
				if (Contains(name))
				{
					return this[name];
				}

				string sourceTableName = this.GetSourceTableName(name);
				this.Add(new ImportQueryBuilder(name)
				{
					ExternalTableName = sourceTableName
				});

				return this[name];
			}

			private string GetSourceTableName(string aliasName)
			{
				if (this.tableAliasToName.TryGetValue(aliasName, out string sourceName))
				{
					return sourceName;
				}
				else
				{
					return aliasName;
				}
			}
		}
	}
}
