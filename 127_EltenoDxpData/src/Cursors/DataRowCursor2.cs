namespace Elteno.Dxp.Data.Cursors {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using log4net;

	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
	using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.Hub;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// DataRowCursor. Do not expose to customers.
	/// </summary>
	internal sealed class DataRowCursor2 : IEnumerable<CursorRow>, IEnumerator<CursorRow> {
		private readonly CxxQueryExecutionContext context;
		[DoNotUseOutsideAssembly]
		internal static readonly string SubQueryName = "SubQuery" + Guid.NewGuid();
		[DoNotUseOutsideAssembly]
		internal static readonly string OuterSubQueryName = "OuterSubQuery" + Guid.NewGuid();
		private readonly ImmutableList<IDataRowCompatibleCursor> cursors;
		private readonly CursorRow row;
		private readonly CxxSession session;
		private readonly List<CxxColumnId> whereClauseColumns;
		private readonly QueryExpressionTypeChecked typeChecked;
		private readonly CxxQueryExecutorFlags flags;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DataRowCursor2));
		private CxxSelectStatement query;
		private ulong maxBlockSize;
		private ulong availableInBlock;
		private long indexInBlock;

		private CxxQueryExecutor queryExecutor;
		private CxxReader reader;
		private CxxQueryExecutionStatus status;
		private DisposeTracker disposeTracker;

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal DataRowCursor2(DataRowCursorBuilder rowCursorBuilder) {
			Robustness.ValidateArgumentNotNull("rowCursorBuilder", rowCursorBuilder);
			// A cursor with no select cursors would produce no query work at all.
			Robustness.Validate(rowCursorBuilder.SelectCursors.Count > 0, "Creating a datarowcursor with zero cursors will not result in any work getting done");
			this.disposeTracker = DisposeTrackerLog<DataRowCursor2>.CreateDisposeTracker();
			var rowCursorBuilderInternals = rowCursorBuilder.GetDataRowCursorInternals();
			this.cursors = new ImmutableList<IDataRowCompatibleCursor>(rowCursorBuilder.SelectCursors);
			bool needSubSelect = false;
			this.session = rowCursorBuilder.TypeCheckContext.Session;
			this.context = new CxxQueryExecutionContext(this.session);

			var selectParts = new ImmutableListBuilder<ParsedSelectItem>();
			var extraSelectParts = new ImmutableListBuilder<ParsedSelectItem>();
			// One cursor with subquery parts forces every non-extension expression to be rewritten
			// against the subquery, so this must be known before the main loop.
			foreach (var cursor in this.cursors) {
				if (!cursor.IsExtensionCursor && cursor.GetSubqueryParts().Count > 0) {
					needSubSelect = true;
					break;
				}
			}
			var extraColumnsNeededForSubquery = new HashSet<QualifiedName>();
			var addedParts = new HashSet<string>();
			foreach (var cursor in this.cursors) {
				if (cursor.IsExtensionCursor) {
					continue;
				}
				var expression = cursor.GetExpression();
				var qualifyNames = new QualifyNamesVisitor(rowCursorBuilder.TableName);
				expression.Accept(qualifyNames);
				expression = (ParsedSelectItem)qualifyNames.Result;

				// Top-level aliases can cause trouble further down, so we replace them with unique aliases.
				// We don't have to revert these changes anywhere because the alias is already in the mapping.
				// We can't do this earlier because we want the name visitor to resolve aliases.
				// The user-specified alias is merely a lookup string into the metadata, so replacing them is OK.
				ParsedAlias desiredOutputName;
				Pair<ParsedSelectItem, ParsedAlias> startAndDesiredOutputName;
				// Cursors used by where-on-result filters keep their mapped alias, because the
				// outer filter refers to the column by that alias.
				if (rowCursorBuilderInternals.WhereBuildersOnResult.TryGetValue(cursor, out startAndDesiredOutputName)) {
					desiredOutputName = startAndDesiredOutputName.Second;
				} else {
					desiredOutputName = new ParsedAlias(Guid.NewGuid().ToString());
				}
				var aliasReplacer = new TopLevelAliasReplacer(desiredOutputName);
				expression = expression.Accept(aliasReplacer);
				var subQueryParts = cursor.GetSubqueryParts();
				if (subQueryParts.Count > 0) {
					//pull out the columns I use
					// Must do this outside of the subquery so that even if the parts of this expression are not returned
					// from the mytable subquery, this specific column will still be created and we can continue querying
					// this will not affect our behavior if our color by is identical to part of our tooltip, for example,
					// because that column will already have been created and this will be a no-op
					var allNames = new AllColumnsFinder();
					expression.Accept(allNames);
					foreach (var name in allNames.QualifiedColumnNames) {
						// Names already pointing at the subquery are produced by the subquery
						// parts themselves and must not be pulled from the base table.
						if (name.HasTableName && name.TableName.Equals(SubQueryName, StringComparison.OrdinalIgnoreCase)) {
							continue;
						}
						extraColumnsNeededForSubquery.Add(name);
					}
					var renamer = new TableRenamer(rowCursorBuilder.TableName, SubQueryName, false);
					expression.Accept(renamer);
					expression = (ParsedSelectItem)renamer.Result;
					selectParts.Add(expression);
					//go through the subqueryparts of the original expression
					foreach (var subQueryPart in subQueryParts) {
						//if it is not already in the set of parts I am using from "mytable", add it
						if (addedParts.Contains(subQueryPart.Alias.Name)) {
							continue;
						}
						addedParts.Add(subQueryPart.Alias.Name);
						var qualify = new QualifyNamesVisitor(rowCursorBuilder.TableName);
						subQueryPart.Accept(qualify);
						extraSelectParts.Add((ParsedSelectItem)qualify.Result);
					}
				} else {
					if (needSubSelect) {
						var allNames = new AllColumnsFinder();
						expression.Accept(allNames);
						extraColumnsNeededForSubquery.AddRange(allNames.QualifiedColumnNames);
						var renamer = new TableRenamer(rowCursorBuilder.TableName, SubQueryName, false);
						expression.Accept(renamer);
						expression = (ParsedSelectItem)renamer.Result;
						selectParts.Add(expression);
					} else {
						selectParts.Add(expression);
					}
				}
			}

			// Only extension cursors were given, so there would be nothing to select.
			if (selectParts.Count == 0) {
				throw ExceptionHelper.Argument("A datarowcursor that supports queries need at least one column cursor that can produce a query. Just extensioncursors will not work");
			}

			ParsedSelectStatement parsedQuery = ParsedSelectStatement.Select(selectParts.Build(), rowCursorBuilder.Distinct);
			var tableMetadata = rowCursorBuilder.Metadata.TableMetadata[rowCursorBuilder.TableName];

			List<ColumnOrigin> extraOrigins;
			// We have to keep track of these columns since we inject temporary, internal columns into the tableid which are not known otherwise
			// and need removal when we are done.
			var whereClausePart = rowCursorBuilderInternals.GetWhere(this.session, tableMetadata.TableId, out this.whereClauseColumns, out extraOrigins);
			if (whereClausePart != null) {
				// extraOrigins is indexed in step with whereClauseColumns; both lists must have
				// the same length.
				for (int i = 0; i < this.whereClauseColumns.Count; i++) {
					var columnId = this.whereClauseColumns[i];
					rowCursorBuilder.TypeCheckContext.AddAdditionalColumn(new QualifiedName(columnId.LowLevelRepresentation, rowCursorBuilder.TableName),
						DataType.Boolean.DefaultProperties, extraOrigins[i]);
					// The filter columns are registered as Boolean extra columns so the type
					// checker and metadata can resolve them; Dispose removes them from the column
					// manager.
					tableMetadata.AddExtraColumn(columnId.LowLevelRepresentation, DataType.Boolean.DefaultProperties, columnId);
				}

				var qualify = new QualifyNamesVisitor(rowCursorBuilder.TableName);
				whereClausePart.Accept(qualify);
				whereClausePart = (ParsedSelectItem)qualify.Result;
				if (needSubSelect) {
					var allNames = new AllColumnsFinder();
					whereClausePart.Accept(allNames);
					foreach (var name in allNames.QualifiedColumnNames) {
						// Only base-table columns must be carried through the subquery; other
						// names are left out.
						if (name.TableName.EqualsOrdinal(rowCursorBuilder.TableName)) {
							extraColumnsNeededForSubquery.Add(name);
						}
					}
					var renamer = new TableRenamer(rowCursorBuilder.TableName, SubQueryName, false);
					whereClausePart.Accept(renamer);
					whereClausePart = (ParsedSelectItem)renamer.Result;
				}

				//add the where clause
				parsedQuery = parsedQuery.Where(whereClausePart);
			}

			//now we need to figure out what extra columns might be used that were created in subquerypart, which will no longer exist
			//in the select
			//go through the set I have made of parts. For each thing in that set, for each thing I use in it, if it is not already in the 
			//set, add the item I am using from table name to the select. At the end of the loop I will have all the things I need to store
			//from "mytable"
			foreach (var extra in extraColumnsNeededForSubquery) {
				// Each extra column keeps its own name as alias, so renamed references to
				// SubQueryName.name resolve inside the wrapping query.
				extraSelectParts.Add(ParsedSelectItem.Column(extra, extra.Name));
			}
			//Now if I have subqueryparts, wrap this query in another one
			if (needSubSelect) {
				var subquery = ParsedSelectStatement.Select(extraSelectParts.Build(), rowCursorBuilder.Distinct).From(rowCursorBuilder.TableName, rowCursorBuilder.TableName);
				parsedQuery = parsedQuery.From(subquery.AsSubQuery(SubQueryName));
			} else {
				parsedQuery = parsedQuery.From(rowCursorBuilder.TableName, rowCursorBuilder.TableName);
			}

			var orderBys = new List<ParsedSortSpecification>();
			foreach (var orderBy in rowCursorBuilderInternals.OrderBy) {
				// Sort keys refer to select columns by alias, so they still work after the query
				// is wrapped in the outer subquery.
				orderBys.Add(new ParsedSortSpecification(new QualifiedName(parsedQuery.SelectClause.Columns[orderBy.First].Alias.Name, null), orderBy.Second));
			}

			// Filters on computed results cannot sit in the inner WHERE, so the query is wrapped
			// and filtered by alias in an outer select, which also carries the sort order.
			if (rowCursorBuilderInternals.WhereBuildersOnResult.Count > 0) {
				ImmutableListBuilder<ParsedSelectItem> allSubColumns = new ImmutableListBuilder<ParsedSelectItem>();
				foreach (var subselectColumn in parsedQuery.SelectClause.Columns) {
					allSubColumns.Add(ParsedSelectItem.Column(new QualifiedName(subselectColumn.Alias.Name, OuterSubQueryName), subselectColumn.Alias));
				}

				ImmutableListBuilder<ParsedSelectItem> wheresOnSubquery = new ImmutableListBuilder<ParsedSelectItem>();
				foreach (var whereBuilderOnResult in rowCursorBuilderInternals.WhereBuildersOnResult) {
					wheresOnSubquery.Add(whereBuilderOnResult.Value.First);
				}

				var outerQuery = ParsedSelectStatement.Select(allSubColumns.Build())
					.From(parsedQuery.AsSubQuery(OuterSubQueryName))
					.Where(ParsedSelectItem.BigAnd(wheresOnSubquery.Build()))
					.OrderBy(orderBys);
				parsedQuery = outerQuery;
			} else {
				parsedQuery = parsedQuery.OrderBy(orderBys);
			}

			// The flags are always 0 here and in the other constructor, where the field keeps its
			// default.
			this.flags = 0;
			var q = new QueryExpressionParsed(parsedQuery, null);
			this.typeChecked = q.CreateTypecheckedExpression(rowCursorBuilder.TypeCheckContext, rowCursorBuilder.TableName);
			this.query = this.typeChecked.CreateLowLevelQuery(rowCursorBuilder.TypeCheckContext.Session, rowCursorBuilder.Metadata, this.context);

			this.row = new CursorRow();
			this.ReinitializeFromQuery();
		}

		/// <exclude/>
		internal DataRowCursor2(string highLevelQuery, DataTable table)
			: this(highLevelQuery, new QualifiedTypeCheckContext(table), MetadataBuilder.Create(table, true).Build(), table.Name) {
		}

		/// <exclude/>
		internal DataRowCursor2(string highLevelQuery, QualifiedTypeCheckContext tcc, Metadata metadata, string tableName)
			: this(QueryExpressionParsed.Create(highLevelQuery), tcc, metadata, tableName) {
		}

		/// <exclude/>
		internal DataRowCursor2(QueryExpressionParsed parsed, QualifiedTypeCheckContext tcc, Metadata metadata, string tableName) {
			this.disposeTracker = DisposeTrackerLog<DataRowCursor2>.CreateDisposeTracker();
			// This constructor adds no filter columns, but Dispose still expects a non-null list.
			whereClauseColumns = new List<CxxColumnId>();
			this.session = tcc.Session;
			this.context = new CxxQueryExecutionContext(this.session);
			this.typeChecked = parsed.CreateTypecheckedExpression(tcc, tableName);
			var cursorBuilder = new ImmutableListBuilder<IDataRowCompatibleCursor>();
			// Each selected column gets a value cursor made for its return type, so the cursor
			// count always equals the select column count.
			foreach (var column in this.typeChecked.TypecheckedSyntaxTree.Select.Columns) {
				cursorBuilder.Add(column.ReturnType.DataType.Accept(new CursorForExistingExpressionCreator()));
			}
			this.cursors = cursorBuilder.Build();
			this.query = this.typeChecked.CreateLowLevelQuery(tcc.Session, metadata, this.context);

			this.row = new CursorRow();
			this.ReinitializeFromQuery();
		}

		CursorRow IEnumerator<CursorRow>.Current { get { return this.row; } }

		object IEnumerator.Current { get { return ((IEnumerator<CursorRow>)this).Current; } }

		internal ImmutableList<IDataRowCompatibleCursor> Cursors { get { return this.cursors; } }
		internal IEnumerable<string> ColumnNames { get { return typeChecked.ResultColumnNames; } }

		[DoNotUseOutsideAssembly]
		internal ulong IndexInBlock { get { return (ulong)this.indexInBlock; } }

		[DoNotUseOutsideAssembly]
		internal ulong AvailableInBlock { get { return this.availableInBlock; } }

		/// <summary>
		/// Releases all resources used by this instance of <see cref="DataRowCursor2"/>.
		/// After a call to this, the instance will no longer be usable
		/// </summary>
		public void Dispose() {
			// Disposing does not reset indexInBlock or availableInBlock; only the executor, query
			// and filter columns are released.
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			if (this.queryExecutor != null) {
				this.queryExecutor.Dispose();
				this.queryExecutor = null;
			}
			this.context.Dispose();
			if (this.query != null) {
				this.query.Dispose();
				this.query = null;
			}
			// The temporary filter columns live in the session column manager and stay there until
			// removed here.
			if (whereClauseColumns.Count > 0) {
				var columnManager = this.session.ColumnManager;
				foreach (var columnId in whereClauseColumns) {
					columnManager.RemoveColumn(columnId);
				}
				whereClauseColumns.Clear();
			}
		}

		/// <summary>
		/// The cursor is its own enumerator, so it can be enumerated only once at a time and shares
		/// position with any other enumeration.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return this;
		}

		IEnumerator<CursorRow> IEnumerable<CursorRow>.GetEnumerator() {
			return this;
		}

		/// <summary>
		/// Moves to the next row.
		/// </summary>
		/// <returns>Returns true when there is data which can be retrieved by any column cursor; false otherwise.</returns>
		public bool MoveNext() {
			// Rows are consumed inside the current block until the index reaches availableInBlock;
			// only then is the reader advanced past the whole consumed block and a new one
			// fetched.
			this.indexInBlock++;
			if ((ulong)this.indexInBlock >= this.availableInBlock) {
				// A null executor means the query already finished or the cursor was disposed.
				if (this.queryExecutor == null) {
					this.indexInBlock = 0;
					return false;
				}
				// Advances by availableInBlock, not reader.Available, because the block may have
				// been capped by maxBlockSize; the rest stays in the reader for the next block.
				this.reader.Advance(this.availableInBlock);
				// Loops because an Execute step can return without producing rows; it repeats
				// until the reader has data, the query ends (None) or fails (Error).
				do {
					// Execute is only called when the executor asks for more rows; other statuses
					// mean the reader may still hold data.
					if (this.status == CxxQueryExecutionStatus.DataAvailable) {
						this.status = this.queryExecutor.Execute();
					}
					//might not have actually done any work in executing
					ProgressService.CurrentProgress.CheckCancel();
					if (this.status == CxxQueryExecutionStatus.Failure) {
						Logger.ErrorFormat("Failed to execute query: {0}", this.typeChecked.TypecheckedSyntaxTree.Parsed);
						throw new QueryExecutionException("Failed to execute query: " + this.queryExecutor.ErrorCodes.ToString());
					}
					// None means the query is finished; the executor is dropped so later MoveNext
					// calls return false straight away through the null check.
					if (this.status == CxxQueryExecutionStatus.Finished) {
						this.availableInBlock = 0;
						this.queryExecutor.Dispose();
						this.queryExecutor = null;
						return false;
					}
				} while (this.reader.Available == 0);

				this.indexInBlock = 0;
				this.availableInBlock = Math.Min(this.reader.Available, this.maxBlockSize);

				// Every cursor, including extension cursors, must move to the new block before the
				// caller reads any column of row 0.
				foreach (var cursor in this.Cursors) {
					cursor.MoveNextBlock();
				}
				return true;
			} else {
				return true;
			}
		}

		/// <exclude/>
		public void Reset() {
			// Reset builds a new executor over the same query and restarts from the first row.
			ReinitializeFromQuery();
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal static DataRowCursor2 CreateEmpty(GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session, CxxTableId tableId) {
			var tableName = Guid.NewGuid().ToString();
			var tcc = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
			var result = new CxxCreateViewResult(tableName, tableId, ImmutableList<string>.Empty, ImmutableList<CxxColumnId>.Empty,
				ImmutableList<ImmutableDataColumnProperties>.Empty, ImmutableList<ColumnOrigin>.Empty,
				0, 0);
			tcc.Add(result);
			var metadataBuilder = new MetadataBuilder(propertyRegistry);
			metadataBuilder.Add(session, globalMethodRegistry, result, null);
			var builder = new DataRowCursorBuilder(tcc, tableName, metadataBuilder);
			// A single constant column with an always-false filter gives a valid query that
			// returns no rows.
			builder.CreateValidConstant(0, DataType.Integer);
			builder.Where(new ColumnExpressionParsed(ParsedSelectItem.False));
			return builder.Build();
		}

		private void ReinitializeFromQuery() {
			if (this.queryExecutor != null) {
				this.queryExecutor.Dispose();
				this.queryExecutor = null;
			}

			this.status = CxxQueryExecutionStatus.DataAvailable;
			this.queryExecutor = new CxxQueryExecutor(this.session, this.query, this.flags, this.context, false);
			this.reader = this.queryExecutor.Reader;

			var columnCounter = 0UL;

			// The budget is a quarter of available physical memory, split across 32 units per
			// cursor; for example 4 GB available and 2 cursors gives 1 GB / 64 = 16 MB rows as the
			// block cap, and Max keeps it at least 1 row.
			var _100MegColumn = (ulong)DataBlockStorage.AvailablePhysicalMemory / 4;
			var cursorCount = (uint)(cursors.Count * 32);
			maxBlockSize = Math.Max(1, _100MegColumn / cursorCount);

			this.availableInBlock = 0;
			// Extension cursors get no result column; only non-extension cursors consume a column
			// index, so the select order must match the non-extension cursor order used to build
			// the query.
			foreach (var column in this.Cursors) {
				if (column.IsExtensionCursor) {
					column.InitFromReader(this, this.reader, 0, DataType.Undefined);
				} else {
					column.InitFromReader(this, this.reader, columnCounter, this.typeChecked.TypecheckedSyntaxTree.Select.Columns[(int)columnCounter].ReturnType.DataType);
					columnCounter++;
				}
			}

			// Starts at -1 so the first MoveNext raises it to 0, finds 0 >= availableInBlock (0)
			// and fetches the first block.
			this.indexInBlock = -1;
		}

		private sealed class CursorForExistingExpressionCreator : DataTypeVisitorAdapter<IDataRowCompatibleCursor> {
			protected override IDataRowCompatibleCursor Visit<T>(DataType dataType) {
				return DataColumnValueCursor<T>.CreateForExistingExpression(dataType);
			}
		}
	}
}
