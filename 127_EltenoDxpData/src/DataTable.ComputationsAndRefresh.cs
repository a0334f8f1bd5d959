using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a table in a DataManager.
	/// </summary>
	public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IDataTable, IDataPropertyContainerOwner, IMarkableTable, IPersistentDataProvider, INamable
	{
		#region Implementation

		/// <summary>
		/// Creates the trigger for the validity of the primary key.
		/// </summary>
		/// <param name="pkc"><see cref="PrimaryKeyColumns"/> in this <see cref="DataTable"/>.</param>
		/// <returns>A trigger on the primary key column references and their values.</returns>
		static Trigger GetHasValidPrimaryKeyReferenceTrigger(PrimaryKeyColumns pkc)
		{
			var columnTrigger = Trigger.CreatePropertyTrigger(pkc,
				DocumentNodeList<DataColumnReference>.PropertyNames.Items);
			var valuesTrigger = Trigger.CreateSubTreeTrigger(pkc, typeof(MapperReference),
				MapperReference.PropertyNames.Values);
			return Trigger.CreateCompositeTrigger(columnTrigger, valuesTrigger);
		}

		/// <summary>
		/// Computes if <see cref="PrimaryKeyColumns"/> is defined.
		/// </summary>
		/// <param name="node">Node on which to compute.</param>
		/// <returns>Whether <see cref="PrimaryKeyColumns"/> is defined or not.</returns>
		static bool ComputeIsPrimaryKeyDefined(DocumentNode node)
		{
			var dt = (DataTable)node;
			// A key is defined only when the list exists, is non-empty, and every entry has a
			// reference.
			if (dt.PrimaryKeyColumns == null)
				return false;

			// If empty primary key, return false (no primary key defined).
			if (dt.PrimaryKeyColumns.Count == 0)
				return false;

			foreach (var primaryKey in dt.PrimaryKeyColumns)
			{
				if (!primaryKey.HasReference)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Computes whether the table can be refreshed by need.
		/// </summary>
		/// <param name="node">The node being computed.</param>
		/// <returns>Whether the table can be refreshed by need.</returns>
		static bool ComputeIsRefreshableByNeed(DocumentNode node)
		{
			var table = (DataTable)node;
			foreach (var producer in table.Producers)
			{
				if (producer.IsRefreshableByNeed)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Computes whether the table needs to be refreshed.
		/// </summary>
		/// <param name="node">The node being computed.</param>
		/// <returns>Whether the table needs to be refreshed.</returns>
		static bool ComputeNeedsRefresh(DocumentNode node)
		{
			var table = (DataTable)node;
			foreach (var producer in table.Producers)
			{
				if (producer.NeedsRefresh)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Computes the table properties.
		/// </summary>
		/// <param name="node">The node being computed.</param>
		/// <returns>Computed table properties.</returns>
		static DataTableProperties ComputeProperties(DocumentNode node)
		{
			var dataTable = (DataTable)node;

			// A DataView builds its properties with GetTableProperties instead of a new
			// DataTableProperties.
			if (dataTable is DataView)
			{
				return GetTableProperties(dataTable);
			}
			return new DataTableProperties(dataTable);
		}

		/// <summary>
		/// Computes if table has a valid primary key.
		/// </summary>
		/// <param name="node">The node being computed.</param>
		/// <returns>If table has a valid primary key.</returns>
		static bool ComputeHasValidPrimaryKey(DocumentNode node)
		{
			var dataTable = (DataTable)node;

			// The check for a defined key runs first, so IsValidPrimaryKey always receives a key
			// whose columns all have references.
			if (!dataTable.IsPrimaryKeyDefined)
				return false;

			return PrimaryKeyColumns.IsValidPrimaryKey(dataTable, dataTable.PrimaryKey);
		}

		internal bool IsPrimaryKeyValidityEvaluated
		{
			get { return hasValidPrimaryKey.IsEvaluated; }
		}

		#region HashValue

		private static HashValue ComputeHashValue(DocumentNode node)
		{
			var table = (DataTable) node;
			using (Timing.BeginBlock("DataTable.HashValueCompute"))
			{
				return ComputeHashValue((IEnumerable<DataColumn>)table.columns);				
			}
		}

		private static HashValue ComputeHashValuePre50(DocumentNode node)
		{
			var table = (DataTable) node;
			using (Timing.BeginBlock("DataTable.HashValueComputeOld"))
			{
				return ComputeHashValuePre50((IEnumerable<DataColumn>)table.columns); 				
			}
		}

		static Trigger GetHashValueTrigger(DocumentNode node)
		{
			var table = (DataTable) node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(node, typeof (DataColumn), DataColumn.PropertyNames.HashValue));
		}

		#endregion

		/// <summary>
		/// Computes the external primary key, if any could be found.
		/// </summary>
		/// <param name="node">The data table node.</param>
		/// <returns>The external primary key, or null if none could be found.</returns>
		private static ImmutableList<DataColumnSignature> ComputeExternalPrimaryKey(DocumentNode node)
		{
			var dataTable = (DataTable)node;
			var producer = dataTable.Producer as IConnectorInDbColumnProducer;
			if(producer != null)
			{
				var constraints =
					producer.TableSchema.Constraints.Where(c => c.ConstraintType == Access.DataTableConstraintType.PrimaryKey)
						.ToArray();

				// The key is taken from the schema only when there is exactly one primary key
				// constraint.
				if(constraints.Length == 1)
				{
					var primaryKeyCols = constraints[0].Columns;
					var primaryKeyColsInTable =
						primaryKeyCols.Select(schemaColumn => dataTable.Columns.SingleOrDefault(c => c.ExternalId == schemaColumn.Name)).ToArray();
					// Every schema key column has to match exactly one table column by ExternalId;
					// if any is missing, null is returned. SingleOrDefault throws when two columns
					// share an id.
					if(primaryKeyColsInTable.All(c => c != null))
					{
						return new ImmutableList<DataColumnSignature>(primaryKeyColsInTable.Select(c => new DataColumnSignature(c)));
					}
				}
			}
			return null;
		}

		private static DocumentNodeHandle<DataTableGroup> ComputeTableGroup(DocumentNode node)
		{
			var table = (DataTable)node;
			return new DocumentNodeHandle<DataTableGroup>(node.Context.GetService<DataManager>().Tables.Groups.GetGroup(table));
		}

		/// <summary>
		/// Creates a trigger for the table group.
		/// </summary>
		/// <param name="node">The data table node.</param>
		/// <returns>A trigger on the table groups and their tables.</returns>
		private static Trigger GetTableGroupTrigger(DocumentNode node)
		{
			var manager = node.Context.GetService<DataManager>();
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(manager.Tables.Groups, DataTableGroupCollection.PropertyNames.Groups),
				Trigger.CreateSubTreeTrigger(manager.Tables.Groups, typeof(DataTableGroup), DataTableGroup.PropertyNames.Tables));
		}

		/// <summary>
		/// Creates a trigger for the external primary key of this table. The trigger includes actions that would affect the retrieval of indb primary keys.
		/// </summary>
		/// <param name="node">The data table node.</param>
		/// <returns>A trigger on the column names and the producer schema.</returns>
		private static Trigger GetExternalPrimaryKeyTrigger(DocumentNode node)
		{
			var tableColumns = Trigger.CreateSubTreeTrigger(node, typeof(DataColumn), DataColumn.PropertyNames.Name);
			// The schema trigger follows the current producer and is rebuilt whenever the producer
			// changes; producers that are not connector producers never fire it.
			var producerSchema = Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ColumnProducer,
				(DataColumnProducer dcp) => (dcp as IConnectorInDbColumnProducer)?.CreateSchemaTrigger() ?? Trigger.NeverTrigger);
			return Trigger.CreateCompositeTrigger(tableColumns, producerSchema);
		}

		/// <summary>
		/// Creates a trigger for the external data source when the column producer is external.
		/// </summary>
		/// <param name="node">The data table node.</param>
		/// <returns>A trigger on the data source link of the producer's data source.</returns>
		private static Trigger GetExternalDataSourceTrigger(DocumentNode node)
		{
			var producerSchema = Trigger.CreateMutablePropertyTrigger(node, PropertyNames.ColumnProducer,
				(DataColumnProducer dcp) =>
				{
					var connectorProducer = dcp as IConnectorInDbColumnProducer;
					if (connectorProducer != null)
						return Trigger.CreatePropertyTrigger(connectorProducer.DataConnectionReference.ManagedDataConnectionLink.ManagedDataSource, Access.Adapters.ManagedDataAccessDataSource.PropertyNames.DataSourceLink);
					return Trigger.NeverTrigger;
				});
			return producerSchema;
		}

		[DoNotUseOutsideAssembly]
		internal ImmutableList<CxxDataColumn> GetAndClearPrimaryKeyColumnsFromDataPool()
		{
			ProducerItem producerItem;
			// Only a non-null context is looked up. After a hit the context is replaced, so the
			// same pooled columns are never returned twice.
			if (PrimaryKeyProducerContext != null &&
				Context.GetService<DataPool>().TryGetSpecialData(Producer, PrimaryKeyProducerContext, out producerItem))
			{
				PrimaryKeyProducerContext = new PrivateEmbeddedDataContext();
				return new ImmutableList<CxxDataColumn>(producerItem.Data.ProducerResult.Columns);
			}

			return null;
		}

		[DoNotUseOutsideAssembly]
		internal void BeginRefresh(bool reportColumnsChangedResultToNotificationService, bool async, Action<Exception> continuation, DisposableCollection disposableCollection, Predicate<DataColumnProducer> isLeafAffected, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			// Exceptions thrown while iterating, including those from
			// ValidateAndThrowExceptionIfNecessary, go to the continuation instead of the caller.
			try
			{
				var refreshPromptRequests = BeginRefreshYield(reportColumnsChangedResultToNotificationService, async, disposableCollection,
															  isLeafAffected, refreshEmbeddedSources, loadSettings, continuation);
				// The iterator is driven to the end even without prompting, because the refresh
				// and its commit happen during iteration.
				foreach (PromptRequest refreshPromptRequest in refreshPromptRequests)
				{
					{
						if (loadSettings.PromptService != null && loadSettings.PromptService.IsPromptingAllowed)
						{
							refreshPromptRequest.PromptResult = loadSettings.PromptService.Prompt(refreshPromptRequest.PromptModel);
							refreshPromptRequest.ValidateAndThrowExceptionIfNecessary();
						}
					}
				}
			}
			catch (Exception ex)
			{
				continuation(ex);
			}
		}

		#region Streaming

		internal bool TryGetAlertUri(out Uri uri)
		{
			if (!IsContinuousStreaming)
			{
				uri = null;
				return false;
			}

			var producer = Producer as IConnectorInDbColumnProducer;
			if(producer == null)
			{
				uri = null;
				return false;
			}

			var dataConnection = producer.DataConnectionReference;
			Access.Modeling.VirtualJoinView virtualJoinView;
			if(!dataConnection.TryGetVirtualJoinView(producer.VirtualJoinViewId, out virtualJoinView))
			{
				uri = null;
				return false;
			}

			var tableName = virtualJoinView.BaseTableName;
			return dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter.TryGetAlertUri(tableName, out uri);
		}
		#endregion

		internal long ApproximateMemoryUsage()
		{
			// External tables report 0 here, since their data is not counted in this estimate.
			if (IsExternal)
				return 0;
			var producerCxxIds =
				Producers
					.Where(p => p.HasData)
					.SelectMany(p => (IEnumerable<IDataColumn>) p)
					.Select(DataColumn.GetImplementationColumn)
					.Where(c => c != null)
					.Select(c => c.Id);
			var derivedCxxIds =
				Columns
					.Where(c => c.IsDerivedColumn)
					.Select(c => c.ImplementationColumn)
					.Where(c => c != null)
					.Select(c => c.Id);

			var manager = Context.GetService<CxxSession>().ColumnManager;
			// Distinct makes sure an implementation column shared between a producer and a derived
			// column is counted once. The cast to long keeps the sum from overflowing int.
			return producerCxxIds.Concat(derivedCxxIds).Distinct().Sum(id => (long)manager.GuessMemorySize(id));
		}
		/// <summary>
		/// Update tables after refresh of column producers, connecting producer columns to the appropriate Columns or report the result.
		/// </summary>
		/// <remarks>
		/// This update step will report the properties changed to the notification service with <paramref name="reportColumnsChangedResultToNotificationService"/> to
		/// <code>true</code>.
		/// </remarks>
		/// <param name="exception">Exception that was thrown during refresh, or null if none was thrown.</param>
		/// <param name="changed">True if there where any changes to the producer columns.</param>
		/// <param name="primaryKeys">Primary key before refresh or null if none could be retrieved.</param>
		/// <param name="loadSettings">Contains information of how the table will be refreshed.</param>
		/// <param name="reportColumnsChangedResultToNotificationService">Whether to report the columns changed result to the notification service.</param>
		/// <param name="exceptionOccurred">Set to true if the refresh failed.</param>
		/// <param name="continuation">Call when the refresh has completed.</param>
		[DoNotUseOutsideAssembly]
		internal IEnumerable<PromptRequest> AfterRefresh(Exception exception,
			bool changed,
			ViewHandle primaryKeys,
			DataLoadSettings loadSettings,
			bool reportColumnsChangedResultToNotificationService,
			DataValue<bool> exceptionOccurred, Action<Exception> continuation)
		{
			// A LoadEmptyDataException skips this whole block and is handled like success, so the
			// table is still updated below when columns changed.
			if (exception != null && !(exception is LoadEmptyDataException))
			{
				// Cancellation always fails the refresh, even when empty loading is allowed; the
				// inner exception is wrapped so the caller sees a TargetInvocationException.
				if (!loadSettings.CanLoadEmpty || ExceptionHelper.IsOfType(typeof(CanceledException), exception, true))
				{
					// Setting this flag stops BeginRefreshYield from committing the internal and
					// sticky transactions, which rolls back the refresh.
					exceptionOccurred.ValidValue = true;
					continuation(new TargetInvocationException(exception));
					yield break;

				}
				else
				{
					var failedToOpenModel = new FailedToOpenDataTableModel(Name, ExceptionHelper.GetErrorDialogStyleExceptionText(exception));
					if (!loadSettings.LoadAllTablesWithErrorsEmpty)
					{
						// The prompt is yielded to BeginRefresh, which fills in PromptResult
						// before this iterator resumes; if no prompt service allows prompting, the
						// result stays unset and is read as it stands below.
						var promptRequest = new PromptRequest(failedToOpenModel);
						yield return promptRequest;

						// Both a cancelled dialog and a dialog where the user declined to open
						// empty data end the refresh as canceled.
						if (promptRequest.PromptResult == PromptResult.Cancel || !failedToOpenModel.OpenEmptyData)
						{
							exceptionOccurred.ValidValue = true;
							continuation(new TargetInvocationException(new ProgressCanceledException()));
							yield break;
						}
						// Later tables that fail in the same load skip the prompt and go straight
						// to empty data.
						if (failedToOpenModel.DoSameForAll)
							loadSettings.LoadAllTablesWithErrorsEmpty = true;
					}

					// The table is recorded as broken and given empty data, then processing
					// continues as a successful load.
					loadSettings.BrokenTables.Add(this);
					var hashset = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default)
					{
						Producer
					};
					// Only the top-level producer is listed as pending for this load transaction,
					// because it is the only one given empty data here.
					TransactionContext.SetInfo(DataManager.LoadTransactionMarker, "PendingProducers", hashset);
					Logger.Debug("Assigning empty data for top level producer.");
					Producer.AssignEmptyData();
					loadSettings.ProducersWithNewData.Add(Producer);
				}
			}

			// With no producer column changes, the table's columns, data type invariants and
			// distinct-value cache are left as they are, and the continuation is called with null.
			if (!changed)
			{
				continuation(null);
				yield break; //We're done, no need to handle anything more.
			}

			var allowedChangedBehavior = ColumnsChangedBehavior.RenameColumnsToMatchProducer |
										 ColumnsChangedBehavior.ReorderColumnsToMatchProducer |
										 ColumnsChangedBehavior.PromptForMatchIfNeeded;

			// The primary key from before the refresh is copied out of the view so that the
			// matching in UpdateAfterRefreshCore can use it; if no key could be retrieved, the
			// list stays empty.
			var primaryKeyColumns = new List<CxxDataColumn>();

			if (primaryKeys != null)
			{
				for (var i = 0; i < primaryKeys.ColumnCount; i++)
					primaryKeyColumns.Add(primaryKeys.GetColumn(i));
			}


			var columnsChangedResult = UpdateAfterRefreshCore(primaryKeyColumns, allowedChangedBehavior);

			// Additional producers are refreshed only after the main producer's columns are
			// matched, and data type invariants are checked after all columns are in place.
			RefreshAdditionalProducers();
			EnsureAllDataTypeInvariants();
			TryCacheDistinctValueCount();

			if (reportColumnsChangedResultToNotificationService)
				DataLoadReport.ReportColumnsChangedResultToNotificationService(this, columnsChangedResult);

			// The continuation gets null when the refresh succeeds; every failure path above
			// passes a wrapped exception instead.
			continuation(null);
		}

		/// <summary>
		/// Internal - to be used with care
		/// </summary>
		/// <param name="reportColumnsChangedResultToNotificationService">Whether to report the columns changed result to the notification service.</param>
		/// <param name="async">Whether the producer should refresh asynchronously.</param>
		/// <param name="disposableCollection">Collects actions to run when the refresh is finished.</param>
		/// <param name="isLeafAffected">Determines which leaf producers are affected.</param>
		/// <param name="refreshEmbeddedSources">Whether embedded sources are refreshed.</param>
		/// <param name="loadSettings">Contains information of how the table will be refreshed.</param>
		/// <param name="resultContinuation">Call when the refresh has completed.</param>
		IEnumerable<PromptRequest> BeginRefreshYield(bool reportColumnsChangedResultToNotificationService, bool async,
													 DisposableCollection disposableCollection, Predicate<DataColumnProducer> isLeafAffected,
													 bool refreshEmbeddedSources, DataLoadSettings loadSettings, Action<Exception> resultContinuation)
		{
			// A producer that cannot be refreshed yields nothing, so BeginRefresh never calls its
			// continuation for this table.
			if (!Producer.IsRefreshable(refreshEmbeddedSources))
			{
				if (Logger.IsWarnEnabled)
					Logger.WarnFormat("Trying to refresh non refreshable table '{0}' (refreshEmbeddedSources = {1}).", Name, refreshEmbeddedSources);
				yield break;
			}
			if (Logger.IsDebugEnabled)
				Logger.DebugFormat("Starting refresh of table '{0}'", Name);

			using (Timing.BeginBlock("DataTable.BeginRefresh"))
			{
				var stickyTransactionId = Guid.NewGuid();

				// Refreshing is set in a separate sticky transaction so that it stays set even if
				// the refresh transaction is rolled back. The reset is deferred to the disposable
				// collection, so the flag lasts until the whole refresh finishes.
				Transactions.ExecuteStickyTransaction(stickyTransactionId, delegate
				{
					Refreshing = true;
					disposableCollection.Add(delegate { Refreshing = false; });
				});

				using (var stickyTransaction = BeginStickyTransaction(stickyTransactionId))
				{

					// The primary key is taken before the producer refreshes so that rows can be
					// matched to the new data; it is disposed when the iteration ends.
					using (var primaryKeyColumnsTable = GetPrimaryKeyForRefresh())
					using (var internalTransaction = BeginInternalTransaction())
					{
						var exceptionOccured = DataValue.Create(false);

						Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> afterRefresh =
							(exception, changed, primaryKeys) => AfterRefresh(exception, changed, primaryKeys, loadSettings, reportColumnsChangedResultToNotificationService, exceptionOccured, resultContinuation);

						var result = Producer.Refresh(afterRefresh, async, isLeafAffected, primaryKeyColumnsTable, refreshEmbeddedSources, loadSettings);

						// Prompt requests from AfterRefresh pass through here to BeginRefresh
						// while both transactions are still open.
						foreach (var refresh in result)
						{
							yield return refresh;
						}

						// Commit happens only if AfterRefresh reported no failure; otherwise
						// disposing the transactions discards the changes.
						if (!exceptionOccured.ValidValue)
						{
							internalTransaction.FlagForCommit();
							stickyTransaction.FlagForCommit();
						}
					}
				}
			}
		}

		#region Column producer helpers

		/// <summary>
		/// Internal - to be used with care
		/// </summary>
		/// <param name="behavior">Controls which kind of changes are allowed.</param>
		/// <param name="matchBehavior">Controls how columns are matched.</param>
		[DoNotUseOutsideAssembly]
		internal ColumnsChangedResult ColumnProducerChanged(ColumnsChangedBehavior behavior, DataColumnSignature.MatchBehavior matchBehavior)
		{
			var existingColumns = new List<IDataColumn>(columns.Where(
														c => c.Source.IsSourceColumn));

			var newColumns = new List<IDataColumn>(Producer);
			Func<IDataColumn, DataColumnImpl> createInternalColumn = Columns.CreateDataColumnImpl;
			return ColumnProducerChanged(existingColumns, newColumns, createInternalColumn, behavior, matchBehavior);
		}

		/// <summary>
		/// Internal - to be used with care
		/// </summary>
		void NonPrimaryCalculationColumnProducerChanged(IList<IDataColumn> existingColumns, DataColumnProducer prod)
		{
			var newColumns = new List<IDataColumn>(prod);

			Func<IDataColumn, DataColumnImpl> createInternalDataColumn =
				dataColumn => new CalculationColumnImpl(dataColumn.Properties.Name, prod);

			ColumnProducerChanged(existingColumns, newColumns,
				createInternalDataColumn,
				ColumnsChangedBehavior.None,
				DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
		}

		#endregion

		/// <summary>
		/// Internal
		/// </summary>
		/// <param name="updateArgument">The row selection update argument to send.</param>
		/// <param name="skipIfLowLevelIdUnchanged">Whether to skip the event if the low level id is unchanged.</param>
		void SendUpdateArgumentEvent(SelectionUpdateArgument updateArgument, bool skipIfLowLevelIdUnchanged = true)
		{
			// The event is skipped when the producer's low-level id has not changed since the last
			// update, which means the data was not replaced.
			if (skipIfLowLevelIdUnchanged && lowLevelId.Value == Producer.LowLevelId)
				return;
			// The argument is visible to handlers and to HandleRowSelectionUpdate only while this
			// method runs, and it is cleared afterwards.
			InternalRowSelectionUpdateArgument = updateArgument;
			if (InternalRowSelectionEventHandlers != null)
			{
				foreach (InternalEventHandlerConnection connection in InternalRowSelectionEventHandlers)
				{
					connection.Raise(this, PropertyNames.RowSelectionNeedsUpdate, null, DocumentView.UnsafeCurrent, null);
				}
			}

			HandleRowSelectionUpdate();
			InternalRowSelectionUpdateArgument = null;
			// The id is recorded after the update so that a repeat event for the same data is
			// skipped.
			UpdateLowLevelId();
			// Reading the property forces the primary key validity to be evaluated again after the
			// data replacement.
			_ = HasValidPrimaryKey;
		}


		/// <summary>
		/// Sends a replace data event to the row selection.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void SendReplaceDataEvent(IList<CxxDataColumn> previousPrimaryKey, int newRowCount)
		{
			// The mapping is built from the previous key columns, and tags are updated. The event
			// is skipped if the low-level id is unchanged.
			SendReplaceDataEvent(PrimaryKeyColumnsMapping.Create(this, previousPrimaryKey), newRowCount, true, true);
		}

		[DoNotUseOutsideAssembly]
		internal void SendReplaceDataEvent(PrimaryKeyColumnsMapping mapping, int newRowCount, bool updateTags, bool skipIfLowLevelIdUnchanged)
		{
			SendUpdateArgumentEvent(new ReplaceDataSelectionUpdateArgument(mapping, newRowCount, updateTags),
				skipIfLowLevelIdUnchanged);
		}

		#endregion Implementation
	}
}
