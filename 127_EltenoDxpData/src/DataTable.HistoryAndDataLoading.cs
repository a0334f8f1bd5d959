/*
 * Builds a table's data history and drives the loading and refreshing of its linked data.
 * GenerateDataHistory starts from the table producer's history and appends entries for derived
 * columns, conversion expressions, hidden columns and relations. PerformLoadLinkedData is an
 * iterator that passes on the producer's prompt requests and turns load failures into a prompt to
 * open empty data. LoadLinkedDataFinish then brings the columns in line with the producer and
 * records changes or errors in the data manager's load report. BeginRefreshNeedsRefreshable
 * refreshes the producers that need it one at a time, through a continuation that moves onto the
 * application thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using log4net;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using static Elteno.Dxp.Framework.Utilities.UIPath;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using static Elteno.Dxp.Internal.Utilities.Timing;
using Resources = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a collection of data columns, essentially an in-memory table of data.
	/// </summary>
	public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
	{
		/// <summary>
		/// Builds the tree in a fixed order: the table producer's history, then derived-column
		/// producers, then per-column conversion expressions, then hidden columns, and last one
		/// grouped relations entry.
		/// </summary>
		internal DataHistoryEntry GenerateDataHistory()
		{
			var result = Producer.GenerateDataHistory(true);

			// Go through all derived columns and add a data history for them.
			// They should not be part of the "Producer" that is generated above.
			var columnProducers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
			// Derived columns that share one producer add a single entry. The set compares by
			// reference, so two distinct but equal producer objects each get their own entry.
			foreach (var column in Columns)
			{
				if (column.Source.IsDerivedColumn)
				{
					var dataColumnProducer = column.Source.Producer;
					if (dataColumnProducer == null)
					{
						// A derived column with no producer has nothing to deduplicate against, so
						// each such column adds its own entry.
						result.AddNextEntry(column.Source.GenerateDataHistory(includeChildProducers: false));
					}
					else if (!columnProducers.Contains(dataColumnProducer))// Don't generate history for the same producer more than once
					{
						result.AddNextEntry(column.Source.GenerateDataHistory(includeChildProducers: false));
						// The producer is recorded after its entry is added, so the first column
						// met for a producer supplies the history and later columns with that
						// producer are skipped.
						columnProducers.Add(dataColumnProducer);
					}
				}
			}

			foreach (var column in Columns)
			{
				if (column.ConversionExpressions.Count > 0)
				{
					// One entry per column that has at least one conversion, with each expression
					// added as a detail in collection order.
					DataHistoryBuilder dataHistory = DataHistoryBuilder.Create(Resources.DataTableHistory_ForColumn, column.Name);
					foreach (ConversionExpression expression in column.ConversionExpressions)
					{
						dataHistory.AddDetail(expression.GenerateDataHistory());
					}
					result.AddNextEntry(dataHistory);
				}
			}

			foreach (var column in Columns)
			{
				if (column.ExplicitlyHidden)
				{
					// Hierarchy columns use a different template text from ordinary columns; the
					// entry is added only for columns hidden explicitly.
					string templateString = (column.Properties.ColumnType == DataColumnType.Hierarchy) ? Resources.DataTableHistory_HideHierarchy : Resources.DataTableHistory_HideColumn;
					result.AddNextEntry(DataHistoryBuilder.Create(templateString, column.Name));
				}
			}

			var dataManager = Context.GetService<DataManager>();

			// Created lazily, so the relations entry appears only when at least one relation
			// refers to this table instance.
			DataHistoryBuilder relationsHistory = null;
			foreach (var relation in dataManager.Relations)
			{
				// A relation counts if this instance is on either side. A relation with this table
				// on both sides is still added once.
				if (ReferenceEquals(relation.LeftTable, this) || ReferenceEquals(relation.RightTable, this))
				{
					if (relationsHistory == null)
					{
						relationsHistory = DataHistoryBuilder.CreateMenuPath(UIPath.Data.DataTableProperties.Relations);
					}

					var dataColumns = new List<string>();
					var tableNames = new List<string>();
					// Fresh lists are used for each relation and filled from the parsed expression
					// relative to its second table name.
					relation.ParsedExpression.GetExpressionParts(relation.ParsedExpression.SecondTableName, dataColumns, tableNames);
					relationsHistory.AddDetail(Resources.DataTableHistory_AddRelation, dataColumns, tableNames);
				}
			}

			if (relationsHistory != null)
			{
				result.AddNextEntry(relationsHistory);
			}
			return result.BuildDataHistoryTree();
		}

		/// <summary>
		/// Table producers rebuild the columns, send the replace-data event and refresh additional
		/// producers inside one transaction. Other producers only update the affected columns. In
		/// both cases the data type invariants are checked after the transaction.
		/// </summary>
		internal void SyncWithExternalProducerUpdate(IList<IDataColumn> existingColumns, IList<CxxDataColumn> primaryKeyColumns, DataColumnProducer producer, ColumnsChangedBehavior behavior)
		{
			// We should not modify the overall table structure if this is the result of a dependent calculated column updating.
			if (producer.IsTableProducer)
			{
				InternalTransaction(() =>
				{
					// Columns must match the producer before the replace event, because that event
					// reads RowCount from the updated table.
					ColumnProducerChanged(behavior, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
					SendReplaceDataEvent(primaryKeyColumns, RowCount);
					RefreshAdditionalProducers();
				});
			}
			else
			{
				InternalTransaction(() => NonPrimaryCalculationColumnProducerChanged(existingColumns, producer));
			}

			EnsureAllDataTypeInvariants();
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<PromptRequest> PerformLoadLinkedData(DataColumnProducer producer, DataLoadSettings loadSettings)
		{
			var dataLoadInfo = new DataLoadInfo(Context.GetService<LoadInfo>());
			var loadDataTimingBlock = dataLoadInfo.BeginLoadTableBlock(Name, producer);

			bool calculated = TableType == DataTableType.Calculated;


			if (producer.ShouldLoadLinkedData)
			{
				//If using embedded data, don't perform load.
				if (EmbedAllSourceData() && !calculated)
				{
					yield break;
				}

				// Prompting counts as allowed only when a prompt-user service can show
				// FailedToOpenDataTableModel, the prompt service allows prompting and the license
				// enables OpenEmptyData. In all other cases it stays false.
				bool promptingAllowed = false;
				var promptUserService = Context.GetService<IPromptUserService>();
				var promptService = Context.GetService<PromptService>();
				var license = this.RequireService<LicenseManager>();
				if (promptUserService != null && promptUserService.CanPrompt(typeof(FailedToOpenDataTableModel)) && promptService != null && promptService.IsPromptingAllowed)
				{
					promptingAllowed = license.IsEnabled(LicensedFeatures.OpenEmptyData);
				}
				Logger.DebugFormat("OpenDataPromptingMode: {0}.", promptingAllowed);

				// Calculated tables skip the license check for opening linked data.
				if (!calculated)
				{
					ValidateOpenLinkedDataLicense(license);
				}

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Start loading linked data into table {0} from producer of type {1}.", Name, producer.GetType().Name);
				}

				// Only empty data can be assigned to the model's top tables.
				if (loadSettings.BrokenTables.Contains(this) && producer.IsTableProducer)
				{
					Logger.Debug("Found broken table.");
					// Top table producer.
					if (ReferenceEquals(producer, Producer))
					{
						Logger.Debug("Assigning empty data for top level producer.");
						producer.AssignEmptyData();
						loadSettings.ProducersWithNewData.Add(producer);
					}
				}
				else
				{
					IEnumerator<PromptRequest> promptRequests = null;
					FailedToOpenDataTableModel failedToOpenModel = null;
					try
					{
						// Only failures raised while obtaining the sequence are caught here;
						// failures during enumeration are caught inside the prompt loop below.
						var linkedData = producer.LoadLinkedData(loadSettings);
						promptRequests = linkedData.GetEnumerator();
					}
					catch (DataException ex)
					{
						var importException = ex as ImportException;
						Exception innerException = null;
						// Unwraps nested ImportExceptions down to the first non-import inner
						// exception. Example: ImportException(ImportException(CanceledException))
						// leaves innerException as the CanceledException. A DataException that is
						// not an ImportException leaves it null, so neither check below matches.
						while (importException != null)
						{
							innerException = importException.InnerException;
							importException = innerException as ImportException;
						}
						if (innerException is CanceledException)
						{
							// The inner cancellation is rethrown unwrapped, so callers see the
							// cancellation itself.
							throw innerException;
						}
						if (innerException is LoadEmptyDataException)
						{
							Logger.Debug("Another dialog requested empty data.");
							// Marking the table broken makes later passes over it assign empty
							// data instead of loading, and this pass ends without prompting.
							loadSettings.BrokenTables.Add(this);
							if (ReferenceEquals(producer, Producer))
							{
								Logger.Debug("Assigning empty data for top level producer.");
								producer.AssignEmptyData();
								loadSettings.ProducersWithNewData.Add(producer);
							}
							yield break;
						}

						if (!loadSettings.CanLoadEmpty)
						{
							// Without CanLoadEmpty the original exception is rethrown with its
							// stack intact.
							throw;
						}

						// Only table producers may fall back to empty data; failures of column
						// producers are rethrown.
						if (producer.IsTableProducer)
						{
							Logger.Warn("Prompting for failed to open table.", ex);
							failedToOpenModel = new FailedToOpenDataTableModel(Name, ExceptionHelper.GetErrorDialogStyleExceptionText(ex));
						}
						else
						{
							throw;
						}
					}

					if (failedToOpenModel != null)
					{
						// Once the user has chosen to do the same for all,
						// LoadAllTablesWithErrorsEmpty is set and later failing tables go straight
						// to empty data with no prompt.
						if (!loadSettings.LoadAllTablesWithErrorsEmpty)
						{
							var promptRequest = new PromptRequest(failedToOpenModel);
							yield return promptRequest;
							// Cancelling, or declining to open empty data, aborts the whole load
							// with ProgressCanceledException.
							if (promptRequest.PromptResult == PromptResult.Cancel || !failedToOpenModel.OpenEmptyData)
							{
								throw new ProgressCanceledException();
							}
							if (failedToOpenModel.DoSameForAll)
							{
								loadSettings.LoadAllTablesWithErrorsEmpty = true;
							}
						}

						loadSettings.BrokenTables.Add(this);
						if (ReferenceEquals(producer, Producer))
						{
							Logger.Debug("Assigning empty data for top level producer.");
							producer.AssignEmptyData();
							loadSettings.ProducersWithNewData.Add(producer);
						}
						yield break;
					}

					// Disposes the producer's enumerator on every exit, including yield break,
					// exceptions, and a caller that stops enumerating early.
					using (promptRequests)
					{
						PromptRequest pr;
						// MoveNext is called by hand so each step's exception can be caught. A
						// yield return cannot sit inside a try that has a catch, so the request is
						// captured first and yielded after the try.
						while (true)
						{
							PromptRequest request = null;
							try
							{
								if (!promptRequests.MoveNext())
								{
									// Make sure RuntimeProperty.Columns is created for the children of this top-level table,
									// so that the whole model is loaded in the progress window. DataTable.Columns will be lazily created otherwise,
									// and not in the progress window.
									producer.ForceColumnsRuntimeProperty();
									break;
								}
								request = promptRequests.Current;
							}
							catch (DataException ex)
							{
								var importException = ex as ImportException;
								// Unlike the first handler, a plain DataException becomes
								// innerException itself, so it is also checked against the
								// cancellation and empty-data types.
								Exception innerException = (importException == null) ? ex : null;
								while (importException != null)
								{
									innerException = importException.InnerException;
									importException = innerException as ImportException;
								}
								if (innerException is CanceledException)
								{
									throw innerException;
								}
								if (innerException is LoadEmptyDataException)
								{
									Logger.Debug("Another dialog requested empty data.");
									loadSettings.BrokenTables.Add(this);
									if (ReferenceEquals(producer, Producer))
									{
										Logger.Debug("Assigning empty data for top level producer.");
										producer.AssignEmptyData();
										loadSettings.ProducersWithNewData.Add(producer);
									}
									yield break;
								}

								if (!loadSettings.CanLoadEmpty)
								{
									throw;
								}

								if (producer.IsTableProducer)
								{
									Logger.Warn("Prompting for failed to open table.", ex);
									failedToOpenModel = new FailedToOpenDataTableModel(Name, ExceptionHelper.GetErrorDialogStyleExceptionText(ex));
								}
								else
								{
									throw;
								}
							}

							// Same fallback as for a failure to start loading: prompt unless
							// already told to do the same for all, then mark the table broken and
							// assign empty data to the top producer.
							if (failedToOpenModel != null)
							{
								if (!loadSettings.LoadAllTablesWithErrorsEmpty)
								{
									pr = new PromptRequest(failedToOpenModel);
									yield return pr;
									if (pr.PromptResult == PromptResult.Cancel || !failedToOpenModel.OpenEmptyData)
									{
										throw new ProgressCanceledException();
									}
									if (failedToOpenModel.DoSameForAll)
									{
										loadSettings.LoadAllTablesWithErrorsEmpty = true;
									}
								}

								loadSettings.BrokenTables.Add(this);
								if (ReferenceEquals(producer, Producer))
								{
									Logger.Debug("Assigning empty data for top level producer.");
									producer.AssignEmptyData();
									loadSettings.ProducersWithNewData.Add(producer);
								}
								yield break;
							}
							// Passes the producer's request to the caller; the producer sees the
							// caller's answer when MoveNext resumes it.
							yield return request;
						}
					}

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Finished loading linked data into table {0} from producer of type {1}.", Name, producer.GetType().Name);
					}
					// Closes the timing block opened at the start once the prompt loop has
					// finished.
					loadDataTimingBlock.Dispose();
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool LoadLinkedDataFinish(IList<CxxDataColumn> primaryKeyColumns, bool loadedData)
		{
			// Example: loadedData false with no RemoveRowsColumnProducer takes the fast path.
			// loadedData false with one present still runs the full update, since the row count
			// may differ.
			if (EmbedAllSourceData() || (!loadedData && !ContainsRowCountAlteringTransformations()))
			{
				if (!AreEmbeddedColumnsValid())
				{
					ColumnProducerChanged(ColumnsChangedBehavior.None, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
				}
				UpdateLowLevelId();

				foreach (var tagsColImpl in
					Columns
						.Select(c => c.Source)
						.OfType<TagsColumnImpl>())
				{
					Logger.Debug("Checking consistency of tags column.");
					tagsColImpl.EnsureConsistency();
				}

				return true;
			}

			var report = Context.GetService<DataManager>().LoadReport;
			bool success = true;

			try
			{
				var changed = UpdateAfterRefreshCore(primaryKeyColumns, ColumnsChangedBehavior.RenameColumnsToMatchProducer | ColumnsChangedBehavior.ReorderColumnsToMatchProducer | ColumnsChangedBehavior.PromptForMatchIfNeeded);
				report.AddTableChanges(changed, this);
			}
			catch (DataException e)
			{
				success = false;
				// On failure the table's data is replaced with an empty source, and the error and
				// the resulting changes are added to the report. The method then returns false.
				var malformedModel = ReplaceDataWithEmptyDataSource();
				string message = ExceptionHelper.GetUserMessage(e);
				report.AddError(Localization.FormatInvariant(Resources.DataTable_ColumnsRemovedMessage, Name, message));
				report.AddTableChanges(malformedModel, this);
				Logger.Warn(Localization.FormatInvariant("All columns in the data table '{0}' have been removed.", Name), e);
			}


			// The tags consistency check runs on this path too, after the columns may have been
			// replaced.
			foreach (var tagsColImpl in
					Columns
						.Select(c => c.Source)
						.OfType<TagsColumnImpl>())
			{
				Logger.Debug("Checking consistency of tags column.");
				tagsColImpl.EnsureConsistency();
			}

			return success;
		}

		/// <summary>
		/// Indicates if this table contains a <see cref="Elteno.Dxp.Data.Producers.RemoveRowsColumnProducer"/> which will alter row count,
		/// in this instance that can be a filter but not necessarily.
		/// </summary>
		internal bool ContainsRowCountAlteringTransformations()
		{
			// Any RemoveRowsColumnProducer counts, whether or not it actually removes rows.
			return columnProducers.OfType<RemoveRowsColumnProducer>().Any();
		}

		/// <summary>
		/// Asynchronously loads a refreshed version of this data table into the document.
		/// </summary>
		internal void BeginRefreshNeedsRefreshable(HashSet<IExternalColumnProducerUpdater> handledRefreshComputers, Action callback)
		{
			using (Timing.BeginBlock("DataTable.BeginRefresh"))
			{
				try
				{
					// Refreshing is reset in the finally block whether the transaction succeeds or
					// throws.
					Refreshing = true;
					var promptService = Context.GetService<PromptService>();
					Transactions.ExecuteTransaction(() =>
					{
						var sortedProducers = SortProducersTopologically();
						var refreshList = new Queue<DataColumnProducer>();
						foreach (var p in sortedProducers)
						{
							if (p.NeedsRefresh)
							{
								var externalColumnProducer = p as ExternalColumnProducer;
								// A refresh computer that can update may be shared across tables.
								// HashSet.Add returns false once it has been handled, so only the
								// first producer met for that computer is queued and later ones
								// are skipped.
								if (externalColumnProducer != null && externalColumnProducer.NeedsRefreshComputer != null &&
									externalColumnProducer.NeedsRefreshComputer.CanUpdate && !handledRefreshComputers.Add(externalColumnProducer.NeedsRefreshComputer))
								{
									continue;
								}
								refreshList.Enqueue(p);
							}
						}

						var applicationThread = Context.GetService<ApplicationThread>();

						if (refreshList.Count > 0)
						{
							var loadSettings = new DataLoadSettings(
								true,
								true,
								false,
								Context.GetService<IDocumentManager>(),
								promptService,
								Context.GetService<IPromptUserService>(),
								true,
								Producer.GetConnectionsWithCachedDataForAllProducers(),
								true
							   );
							Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation = null;
							// Declared first and assigned after, so the lambda can refer to
							// itself. Each Refresh calls it back when done, which dequeues the
							// next producer; an empty queue runs the callback. Any exception
							// except LoadEmptyDataException is wrapped in
							// TargetInvocationException.
							continuation = (exception, changed, primaryKeys) =>
							{
								if (exception != null && !(exception is LoadEmptyDataException))
								{
									throw new TargetInvocationException(exception);
								}

								if (applicationThread.IsCurrentThreadApplicationThread)
								{
									if (refreshList.Count > 0)
									{
										foreach (var pr in refreshList.Dequeue().Refresh(continuation, true, producer => true, primaryKeys, false, loadSettings))
										{
											// Prompts are answered only when prompting is allowed;
											// otherwise the requests are enumerated without
											// answers.
											if (promptService.IsPromptingAllowed)
											{
												pr.PromptResult = promptService.Prompt(pr.PromptModel);
												pr.ValidateAndThrowExceptionIfNecessary();
											}
										}
									}
									else
									{
										callback();
									}
								}
								else
								{
									// Off the application thread the continuation is re-run on it
									// with a null exception, because the exception has already
									// been checked above.
									applicationThread.Invoke(() =>
									{
										continuation(null, changed, primaryKeys);
									});
								}

								return Array.Empty<PromptRequest>();
							};
							// Starts the chain with no exception and no primary keys.
							continuation(null, false, null);
						}
						else
						{
							callback();
						}
					});
				}
				finally
				{
					Refreshing = false;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal ViewHandle GetPrimaryKeyForRefresh()
		{
			if (HasValidPrimaryKey)
			{
				var globalMethods = Context.GetService<GlobalMethodRegistry>();
				var cxxSession = Context.GetService<CxxSession>();

				// This table always sort primary keys in table order
				// so the only choice we get is keeping old primary key or not.

				CxxTableId table;
				var sortColumnNames = new ImmutableListBuilder<string>(Array.Empty<string>());
				var sortColumnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
				var sortColumnSourceIndex = new ImmutableListBuilder<ColumnOrigin> (Array.Empty<ColumnOrigin>());
				using (var tableBuilder = new CxxTableBuilder(cxxSession))
				{
					// Hierarchy key columns are left out. The three builder lists are filled in
					// the same order, so each index refers to one column.
					foreach (var keyColumn in PrimaryKey.Where(idc => !idc.IsHierarchyColumn))
					{
						tableBuilder.AddColumn(keyColumn.ImplementationColumn.Id);
						sortColumnNames.Add(keyColumn.Name);
						sortColumnProperties.Add(new ImmutableDataColumnProperties(keyColumn.Properties));
						sortColumnSourceIndex.Add(keyColumn.ImplementationColumn.ColumnOrigin);
					}
					table = tableBuilder.BuildTable();
				}

				return new ViewHandle(new CxxCreateViewResult(Guid.NewGuid().ToString(), table, sortColumnNames.Build(), new ImmutableList<CxxColumnId>(cxxSession.ColumnManager.Tables.GetAllCurrentColumnIds(table)), sortColumnProperties.Build(), sortColumnSourceIndex.Build(), default(CxxQueryExecutionInfoCodes), default(CxxQueryExecutionErrorCodes)), cxxSession, globalMethods);
			}
			return null;
		}

		internal void AddRowSelectionEventHandler(InternalEventHandlerConnection internalEventHandlerConnection)
		{
			// Created on first use, so tables with no handlers hold no bag.
			if (InternalRowSelectionEventHandlers == null)
			{
				InternalRowSelectionEventHandlers = new Bag<InternalEventHandlerConnection>();
			}
			InternalRowSelectionEventHandlers.Add(internalEventHandlerConnection);
		}

		internal void CreateRemoveColumnsProducerIfNecessary(Predicate<DataColumnProducer> needed, Func<DataColumnProducer, IEnumerable<DataColumnSignature>> removedColumns)
		{
			// When the predicate accepts the current producer, it is wrapped in a
			// RemoveColumnsColumnProducer that is registered and becomes the table's producer.
			// removedColumns is called only in that case.
			if (needed(Producer))
			{
				var removeColumnsColumnProducer = new RemoveColumnsColumnProducer(Producer, removedColumns(Producer));
				columnProducers.Add(removeColumnsColumnProducer);
				columnProducer.Value = removeColumnsColumnProducer;
			}
		}

		internal void RemoveRowSelectionEventHandler(InternalEventHandlerConnection internalEventHandlerConnection)
		{
			// Removing a handler when none was ever added does nothing.
			if (InternalRowSelectionEventHandlers != null)
			{
				InternalRowSelectionEventHandlers.Remove(internalEventHandlerConnection);
			}
		}

		[DoNotUseOutsideAssembly]
		internal void ValidateColumnOwnership()
		{
			Logger.DebugFormat("Validating table ownership for table {0}", Name);
			string validTableId = null;

			// Columns are checked in hard-dependency order.
			if (!TopologicalSort.SortTopologically<IDependentComponent>(Columns, c => c.GetHardDependencies(), out var orderedColumns))
			{
				// Cyclic dependencies, just keep columns in same order as existing producer.
				orderedColumns = Columns.ToList<IDependentComponent>();
			}

			foreach (var column in orderedColumns.Cast<DataColumn>())
			{
				var cxxColumn = column.AsCxxDataColumn();
				if (cxxColumn is not null)
				{
					// Data types are compared by reference; a mismatch throws ImportException with
					// a user message naming the column.
					if (!ReferenceEquals(cxxColumn.DataType, column.DataType))
					{
						var message = Localization.FormatInvariant(
							"Column [{0}].[{1}] is in a corrupt state. {2} <> {3}, type = \"{4}\"",
							Name,
							column.Name,
							cxxColumn.DataType.Name,
							column.DataType.Name,
							column.Source.GetType().Name);
						Logger.Error(message);
						throw ExceptionHelper.SetUserMessage(
							new ImportException(message),
							Resources.CorruptColumn,
							column.Name);
					}

					// The first column with a cxx column sets the expected table id. Any later one
					// with a different id throws, and columns without a cxx column are skipped.
					string columnTableId = cxxColumn.TableId.LowLevelRepresentation;
					if (validTableId == null)
					{
						validTableId = columnTableId;
					}
					else if (columnTableId != validTableId)
					{
						string errorMessage = Localization.FormatInvariant(
							  "Column [{0}].[{1}] has invalid table id {2}. Expected {3}",
							  Name,
							  column.Name,
							  columnTableId,
							  validTableId);
						Logger.Error(errorMessage);
						throw ExceptionHelper.InvalidOperation(errorMessage);
					}
				}
			}
		}

		internal bool EmbedAllSourceData()
		{
			// External tables never embed their data.
			if (IsExternal)
			{
				return false;
			}

			var settings = Context.GetService<DataManager>().SaveSettings;

			// Without per-table settings, data is embedded if global embedding is on or the table
			// cannot use linked data. With them, it is embedded if either embed flag is set or the
			// table settings do not use linked data.
			if (!settings.TryGetDataTableSettings(Id, out DataTableSaveSettings dataTableSettings))
				return settings.EmbedAllSourceData || !CanUseLinkedData;

			// temporarily allow embedded even if table is written with useLinkedData/Serialization
			return settings.InternalEmbedAllSourceData || settings.EmbedAllSourceData || !dataTableSettings.UseLinkedData;
		}

		[DoNotUseOutsideAssembly]
		internal void TryCacheDistinctValueCount()
		{
			foreach (DataColumn column in Columns)
			{
				CxxDataColumn cxxDataColumn = column.ImplementationColumn;

				if (cxxDataColumn == null)
				{
					continue;
				}

				// With ForceStringIndexing, string columns are sorted asynchronously instead of
				// caching distinct-count bounds. Columns without an implementation column are
				// skipped.
				if (ForceStringIndexing && ReferenceEquals(column.DataType, DataType.String))
				{
					column.SortColumnValues(asynchronous: true);
				}
				else
				{
					cxxDataColumn.DistinctValues.TryCacheDistinctValueCountBounds();
				}
			}
		}

		internal void ValidateNotExternal(string operationName)
		{
			if (IsExternal)
			{
				throw new ExternalDataOperationNotSupportedException(operationName, this);
			}
		}

		internal void Initialize()
		{
			using (Timing.BeginBlock("DataTable.Initialize"))
			{
				// Adds the source columns of the current producer in one batch.
				columns.AddBatchSourceColumns(columnProducer.Value);
			}
		}

		[DoNotUseOutsideAssembly]
		internal ColumnsChangedResult UpdateAfterRefreshCore(IList<CxxDataColumn> primaryKeyColumns, ColumnsChangedBehavior columnsChangedBehavior)
		{
			// Columns are updated before the replace event, so the event carries the new RowCount.
			var changed = ColumnProducerChanged(columnsChangedBehavior, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
			SendReplaceDataEvent(primaryKeyColumns, RowCount);
			return changed;
		}
	}
}
