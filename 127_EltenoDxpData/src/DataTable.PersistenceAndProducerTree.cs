using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	#region DataTable class

	/// <summary>
	/// A data table is a collection of columns, and there is one column for each field in the data table.
	/// </summary>
	/// <remarks>
	/// Columns can generally neither be removed nor added. Instead, one should create a new data table that shares the unchanged columns of the original data table.
	/// In order to create a data table, one should <i>not</i> use the data table constructor. Instead, one should use one of the methods of the 
	/// <see cref="Elteno.Dxp.Data.Import.ExternalDataFunctions.Import(IDocument, PasteSettings, DataLoadSettings)"><c>ExternalDataFunctions.Import</c>-methods</see>, 
	/// <see cref="Elteno.Dxp.Data.Import.DataTableDataFunctions.CloneWithColumns(DataTable, IEnumerable&lt;DataColumn&gt;, DataLoadSettings)"><c>DataTableDataFunctions.CloneWithColumns</c>-methods</see>, 
	/// <see cref="Elteno.Dxp.Data.DataFunctions.Multiply(DataTable, DataTable)"><c>DataFunctions.Multiply</c>-methods</see>, or 
	/// <see cref="Elteno.Dxp.Data.DataFunctions.Construct(DataColumnProducer)"><c>DataFunctions.Construct</c>-methods</see>.  
	/// </remarks>
	public partial class DataTable : DocumentNode, IDataPropertyContainer, IDataTable, IMarkableTable, IDataPropertiesAccessor, IDataPropertyContainerOwner, IPersistentDataProvider
	{
		#region IPersistentDataProvider Members

		void IPersistentDataProvider.GetPersistentData(PersistentDataContainerBuilder container)
		{

			// A data view is skipped entirely, so none of its producers or key columns reach the
			// container.
			if (this is DataView)
			{
				return; // We can not serialize the DataView
			}
			// When all source data is embedded and the producer can save it, the producer tree
			// alone is enough to rebuild the table; otherwise only the primary key columns are
			// stored as a separate view below.
			bool embedSourceData = this.EmbedAllSourceData();
			if (embedSourceData && Producer.SavePersistentData)
			{
				// Add the producer tree
			}
			else
			{
				// Add a view producer
				if (HasValidPrimaryKey)
				{
					CxxSession session = base.Context.GetService<CxxSession>();
					GlobalMethodRegistry methodCollection = base.Context.GetService<GlobalMethodRegistry>();

					// Create view with PK cols
					CxxColumnManager manager = session.ColumnManager;
					using (CxxTableBuilder tableBuilder = new CxxTableBuilder(session))
					{
						CxxTableId newTableId = tableBuilder.BuildTable();
						ImmutableListBuilder<String> columnNames = new ImmutableListBuilder<String>();
						ImmutableListBuilder<CxxColumnId> columnIds = new ImmutableListBuilder<CxxColumnId>();
						ImmutableListBuilder<ImmutableDataColumnProperties> columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
						ImmutableListBuilder<ColumnOrigin> origins = new ImmutableListBuilder<ColumnOrigin>();
						// Each key column is copied into the new low-level table, and the five
						// builders are filled in the same order, so index i in each list refers to
						// the same column.
						foreach (DataColumn column in this.PrimaryKey)
						{
							CxxColumnId newColumnId = manager.AddColumnCopy(newTableId, column.ImplementationColumn.Id);
							columnNames.Add(column.Name);
							columnIds.Add(newColumnId);
							columnProperties.Add(new ImmutableDataColumnProperties(column.Properties));
							origins.Add(column.ImplementationColumn.ColumnOrigin);

						}
						// The view name joins the table name with a new GUID, so two saves of the
						// same table never produce clashing view names.
						CxxCreateViewResult newViewResult =
							new CxxCreateViewResult(Localization.FormatInvariant("{0}__PrimaryKeyColumns__{1}", this.Name, Guid.NewGuid().ToString()),
								newTableId, columnNames.Build(), columnIds.Build(),
								columnProperties.Build(), origins.Build(),
								CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None);
						container.AddPrimaryKey(this.Producer, this.PrimaryKeyProducerContext,
							new CxxViewResult(newViewResult, new ResultProperties(), session, methodCollection, false, null, null));
					}
				}
			}
			// Producers already added above are added again here with the same embed choice; each
			// producer in the tree writes its own persistent data, so the table's saved form
			// depends on this call running after any primary key view.
			this.Producer.AddPersistentData(container, embedSourceData, isFrozenChild: false);
			// Producers reachable from the root producer were saved by the call above; the loops
			// below save only producers the table owns or columns point at that lie outside that
			// tree, so nothing in the tree is written twice.
			HashSet<DataColumnProducer> firstGeneration = Producer.AllProducersInTree;
			// Reference equality keeps two distinct producers that compare equal from being
			// merged, so each owned producer is tracked on its own.
			var allProducers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
			foreach (DataColumnProducer producer in this.columnProducers)
			{
				allProducers.Add(producer);
				if (!firstGeneration.Contains(producer))
					producer.AddPersistentData(container, embedSourceData, isFrozenChild: false);
			}
			// A column can take its values from a producer that is neither in the tree nor in the
			// owned set; without this loop its source data would be missing from the saved
			// document.
			foreach (DataColumn dataColumn in Columns)
			{
				if (dataColumn.Source.Producer != null && !allProducers.Contains(dataColumn.Source.Producer))
					dataColumn.Source.Producer.AddPersistentData(container, embedSourceData, isFrozenChild: false);
			}
		}

		#endregion

		/// <summary>
		/// Remove a producer from the subtree starting at this datatable, and replace it with another subtree.
		/// This method will also clean up remaining dependencies to the removed producer.
		/// </summary>
		/// <device internal="true">Used internally by Elteno.</device>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "String for api")]
		internal void Remove(DataColumnProducer removedProducer, DataColumnProducer childToReplaceWith, DataColumnProducer childToRemove)
		{
			// The primary key handle is taken before the tree changes so that the refresh below
			// can map rows of the old result onto the new one.
			using (TransactionHandle tr = base.BeginInternalTransaction())
			using (ViewHandle pk = GetPrimaryKeyForRefresh())
			{
				// When the root producer itself is removed, the replacement becomes the new root;
				// otherwise it takes the removed producer's place inside the tree.
				if (ReferenceEquals(removedProducer, this.Producer))
				{
					this.columnProducer.Value = childToReplaceWith;
				}
				else
				{
					this.Producer.ReplaceChildWith(removedProducer, childToReplaceWith);
				}

				columnProducers.Remove(removedProducer);
				// The whole subtree under childToRemove is dropped from the owned producers; a
				// null value leaves them all in place.
				if (childToRemove != null)
				{
					HashSet<DataColumnProducer> producers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
					childToRemove.GetAllProducersInTree(producers);
					foreach (DataColumnProducer producerToRemove in producers)
					{
						columnProducers.Remove(producerToRemove);
					}
				}
				// Prompting is not allowed in this refresh, so any prompt request it yields is
				// treated as an error; an exception reported by the refresh is rethrown and the
				// transaction is not committed.
				foreach (var item in this.AfterRefresh(null, true, pk, null, false, DataValue.Create<bool>(),
					delegate (Exception e) { if (e != null) throw e; }))
				{
					throw new InvalidOperationException("Should not get any prompt requests.");
				}
				// Only reached when the refresh finished without prompts or errors; leaving the
				// using block without this flag does not commit the transaction.
				tr.FlagForCommit();
			}
		}

		/// <summary>
		/// Replace a source producer with a new leaf producer. Note that this method does not deal will keeping eventual identical
		/// producers in sync. This method is used when importing a data table into an existing data table.
		/// </summary>
		internal void ReplaceSourceProducer(DataColumnProducer oldProducer, DataColumnProducer newProducer, bool suppressDataSourcePrompting = false)
		{
			// Both producers must be leaves, because only the single node is swapped and no
			// children are carried over.
			Robustness.Validate(oldProducer.IsLeafProducer, "Only a leaf producer can be replaced.");
			Robustness.Validate(newProducer.IsLeafProducer, "Can only replace with a leaf producer");

			using (TransactionHandle tr = base.BeginInternalTransaction())
			using (ViewHandle pk = GetPrimaryKeyForRefresh())
			{
				// The new producer is added before the swap, and prompting for its data source can
				// be suppressed while it is added, as during an import into an existing table.
				this.SuppressPrompting(suppressDataSourcePrompting, () => columnProducers.Add(newProducer));
				if (ReferenceEquals(oldProducer, this.Producer))
				{
					this.columnProducer.Value = newProducer;
				}
				else
				{
					this.Producer.ReplaceChildWith(oldProducer, newProducer);
				}

				this.columnProducers.Remove(oldProducer);
				// Any() only pulls the first item, so the refresh runs until its first prompt
				// request, which is then turned into an error.
				if (this.AfterRefresh(null, true, pk, null, false, DataValue.Create<bool>(), delegate (Exception e) { if (e != null) throw e; }).Any())
				{
					throw new InvalidOperationException("Should not get any prompt requests.");
				}
				tr.FlagForCommit();
			}
		}

		#region Static methods

		/// <summary>
		/// Computes the hash value of a collection of columns.
		/// </summary>
		/// <param name="columns">The columns to compute the hash value of.</param>
		/// <returns>The hash value.</returns>
		internal static HashValue ComputeHashValue(IEnumerable<DataColumn> columns)
		{
			HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();

			foreach (DataColumn column in columns)
			{
				builder.Add(column.HashValue);
			}

			return builder.Build();
		}

		/// <summary>
		/// Returns the hash values for a collection of columns, using the compatibility mode used prior to the 5.0 release.
		/// </summary>
		/// <param name="columns">The columns to compute the hash value of.</param>
		/// <returns>The hash value.</returns>
		internal static HashValue ComputeHashValuePre50(IEnumerable<DataColumn> columns)
		{
			// This builder and the per-column pre-5.0 hashes must be used together so that values
			// match hashes stored by older documents.
			HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder(CompatibilityHashVersion.Pre50);

			foreach (DataColumn column in columns)
			{
				builder.Add(column.HashValuePre50);
			}

			return builder.Build();
		}

		/// <summary>
		/// Gets the properties of a data table.
		/// </summary>
		/// <param name="sourceTable">The table to get the table properties from.</param>
		[DoNotUseOutsideAssembly]
		internal static DataTableProperties GetTableProperties(IDataTable sourceTable)
		{
			// Returns null for anything that is not a DataTable, and for a data view whose root
			// table is null; a view takes the properties of its root table.
			DataTable dataTable = sourceTable as DataTable;
			if (dataTable == null)
			{
				return null;
			}
			if (dataTable is DataView)
			{
				dataTable = ((DataView)dataTable).RootTable;
			}
			if (dataTable == null)
			{
				return null;
			}
			return dataTable.Properties;
		}

		/// <summary>
		/// Sort producers topologically starting with random access providers.
		/// </summary>
		/// <param name="producers">The producers to sort.</param>
		/// <param name="includeSoftDependencies">Whether or not soft dependencies should be included in the sorting or not.</param>
		/// <returns>The sorted list of producers.</returns>
		/// <device internal="true">Used internally by Elteno.</device>
		[DoNotUseOutsideAssembly]
		internal static ICollection<DataColumnProducer> SortProducersTopologically(ICollection<DataColumnProducer> producers, bool includeSoftDependencies = false)
		{
			// Hard and soft dependencies are merged into the collection returned by
			// GetHardDependencies.
			ICollection<IDependentComponent> GetAllDependencies(IDependentComponent producer)
			{
				ICollection<IDependentComponent> dependencies = producer.GetHardDependencies();
				dependencies.AddRange(producer.GetSoftDependencies());
				return dependencies;
			}
			// A single producer is returned as the same collection given in, without sorting or a
			// cycle check.
			if (producers.Count == 1)
			{
				return producers;
			}
			List<IDependentComponent> sortedProducers;
			// First try to sort with soft dependencies
			if (includeSoftDependencies && TopologicalSort.SortTopologically(
				producers,
				GetAllDependencies,
				out sortedProducers))
			{
				return sortedProducers.Cast<DataColumnProducer>().ToList();
			}
			// If that fail, ignore them
			else if (TopologicalSort.SortTopologically(
				producers,
				p => p.GetHardDependencies(),
				out sortedProducers))
			{
				return sortedProducers.Cast<DataColumnProducer>().ToList();
			}
			else
			{
				throw ExceptionHelper.InvalidOperation("A circular reference in the producers was found");
			}
		}

		#endregion

		/// <summary>
		/// Purges the data transform.
		/// </summary>
		/// <remarks>
		/// This is an internal method used to reduce the amount of producers within an analysis. 
		/// It removes all uncommented column operations that are redundent. These are instances where an uncommented selection is master selection, 
		/// and its been sync'ed to another transaction. It's purged by replace the more downstream instances with the first in the chain.
		/// </remarks>
		/// <device internal="true">Used internally by Elteno.</device>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "String for api")]
		internal void PurgeRedundantProducers()
		{
			base.InternalTransaction(delegate()
			{
				List<RemoveRowsColumnProducer> removeProducers = (from p in columnProducers.OfType<RemoveRowsColumnProducer>() select p).ToList();
				// This transform is only interested in redundent producers.
				if (removeProducers.Any(p => p.RemovedColumns.Any()))
				{
					return;
				}
				// Now go through the list of remove producers, and purge them with the first one
				// in line as being the one that will be kept. We reverse the list so that
				// the kept one is the one downstream.
				removeProducers.Reverse();
				HashSet<RemoveRowsColumnProducer> purgedProducers = new HashSet<RemoveRowsColumnProducer>(ReferenceEqualityComparer<RemoveRowsColumnProducer>.Default);
				foreach (RemoveRowsColumnProducer producer in removeProducers)
				{
					if (!purgedProducers.Contains(producer))
					{
						DataColumnProducer prevProducer = producer.OriginalData;
						RemoveRowsColumnProducer prevRemProducer = prevProducer as RemoveRowsColumnProducer;
						int totalRemovedRows = 0;
						bool skipped = true;
						bool allDataSetToRemove = true;
						// Walks up through remove-rows producers that directly feed each other;
						// the first producer of any other kind becomes the new input of the kept
						// producer.
						while (prevRemProducer != null)
						{
							//If any producer is non skipped, then the final producer should be non-skipped.
							skipped &= prevRemProducer.RemoveOperationWasSkipped;
							// Once one producer in the chain has an unknown removed-row count, the
							// total stops being added up and the kept producer's count becomes
							// null.
							if (allDataSetToRemove) allDataSetToRemove &= prevRemProducer.NumberOfRemovedRows != null;
							if (allDataSetToRemove) totalRemovedRows += prevRemProducer.NumberOfRemovedRows.Value;
							purgedProducers.Add(prevRemProducer);
							prevProducer = prevRemProducer.OriginalData;
							prevRemProducer = prevProducer as RemoveRowsColumnProducer;
						}
						producer.OriginalData = prevProducer;
						// The merged producer stays marked as skipped only if it and every
						// absorbed producer were skipped.
						producer.RemoveOperationWasSkipped &= skipped;
						// For example, counts of 3 and 5 upstream and 2 on the kept producer give
						// 10 removed rows.
						if (allDataSetToRemove && producer.NumberOfRemovedRows != null)
						{
							producer.NumberOfRemovedRows = producer.NumberOfRemovedRows + totalRemovedRows;
						}
						else
						{
							producer.NumberOfRemovedRows = null;
						}
					}
				}
				// Absorbed producers are removed only after all chains have been rewired, so the
				// walk above never meets a producer that is no longer owned.
				foreach (RemoveRowsColumnProducer producer in purgedProducers)
				{
					this.RemoveProducer(producer);
				}
			});
		}

		internal void EnsureNoForcedPrompting(Executor executor)
		{
			using (this.BeginEnsureNoForcedPrompting())
			{
				executor.Invoke();
			}
		}

		internal EnsureNoForcedPromptingHandle BeginEnsureNoForcedPrompting()
		{
			return new EnsureNoForcedPromptingHandle(this.Context.GetService<DataManager>(), this);
		}

		#region Version handling overrides

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// The pre-5.0 external id cleanup runs only when the document is marked with the
			// "pre_6_5" compatibility item.
			if (compatibilityItems.Get(this, "pre_6_5") != null)
			{
				this.Producer.RemoveErroneusExternalIdsPre50();
			}
			// The low-level id is set later through a configure callback, and never for a data
			// view.
			if (!(this is DataView)) // Unable to set because getter will throw
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, FixLowLevelId, true);
			}
			this.UpdateInDbConnection();
		}

		private static void FixLowLevelId(CompatibilityItemCollection compatibilityItems, DocumentNode thisNode)
		{
			DataTable thisTable = (DataTable)thisNode;
			thisTable.UpdateLowLevelId();
		}

		internal void UpdateLowLevelId()
		{
			this.lowLevelId.Value = this.Producer.LowLevelId;
		}

		#endregion

		internal bool AreEmbeddedColumnsValid()
		{
			foreach (DataColumn column in this.Columns)
			{
				SourceColumnImpl sourceColImpl = column.Source as SourceColumnImpl;
				if (sourceColImpl != null)
				{
					IDataColumn dataColumn;
					if (!Producer.TryGetColumn(sourceColImpl.ColumnProducerColumnName, out dataColumn))
					{
						return false;
					}
				}
			}

			return true;
		}

		#region Streaming support

		internal StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			var handles = new List<StreamingSubscriptionHandle>();
			foreach (DataColumnProducer producer in this.Producers)
			{
				producer.SubscribeToStreamingData(handles);
			}
			return new AggregatedStreamingSubscriptionHandle(handles);
		}

		internal bool IsAwaitingStreamingData()
		{
			return this.Producers.Any(p => p.IsAwaitingStreamingData());
		}

		internal Trigger GetStreamingDataTrigger()
		{
			return Trigger.CreateSubTreeTrigger(this, typeof(DataColumnProducer), DataColumnProducer.PropertyNames.StreamingData);
		}

		#endregion

		/// <summary>
		/// Refreshes everything dependent on this DataTable.
		/// </summary>
		/// <device internal="true">Used internally by Elteno.</device>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Usage", "CA2234:PassSystemUriObjectsInsteadOfStrings", Justification = "String for api")]
		internal void Refresh(bool reportColumnsChangedResultToNotificationService, Predicate<DataColumnProducer> isLeafAffected, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			using (DisposableCollection prompts = new DisposableCollection())
			{
				// The prompt handles are disposed when the refresh returns; any exception passed
				// to the error handler is rethrown.
				BeginRefresh(reportColumnsChangedResultToNotificationService, false, delegate(Exception e) { if (e != null) throw e; }, prompts, isLeafAffected, refreshEmbeddedSources, loadSettings);
			}
		}

		internal IEnumerable<PromptRequest> RefreshWithReturnedPrompts(bool reportColumnsChangedResultToNotificationService, Predicate<DataColumnProducer> isLeafAffected, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			using (DisposableCollection disposable = new DisposableCollection())
			{
				// Because this method is an iterator, nothing refreshes until the caller
				// enumerates it, and the prompt handles live until enumeration ends or the
				// enumerator is disposed.
				foreach (var item in BeginRefreshYield(reportColumnsChangedResultToNotificationService: reportColumnsChangedResultToNotificationService, async: false, disposableCollection: disposable, isLeafAffected: isLeafAffected, refreshEmbeddedSources: refreshEmbeddedSources, loadSettings: loadSettings, resultContinuation: delegate(Exception e) { if (e != null) throw e; }))
				{
					yield return item;
				}
			}
		}

		internal HashSet<DataColumnProducer> UpdateConnectionDependentProducers(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, bool willRefreshDataAfterUpdate, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			// The connection update fills this set with the producers it changed.
			HashSet<DataColumnProducer> producersToRefresh = new HashSet<DataColumnProducer>();
			Producer.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, producersToRefresh, actionsToPerformBeforeLoadingOnDemand);
			// A warning is added when a refresh will follow but some changed producer cannot be
			// refreshed by the root producer, which the warning text ties to embedded tables.
			if (willRefreshDataAfterUpdate && !producersToRefresh.All(p => this.Producer.CanProducerBeRefreshed(p)))
			{
				base.Context.GetService<NotificationService>().AddWarningNotification(
					Resources.RefreshingSchemaForEmbeddedTableWarningTitle,
					Localization.FormatInvariant(Resources.RefreshingSchemaForEmbeddedTableWarningSummary, this.Name));
			}
			return producersToRefresh;
		}

		internal bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return this.Producer.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
		}

		internal bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return this.Producer.DependsOnDataConnection(dataConnection);
		}

		internal String GetKeyExpression(QualifiedName columnName)
		{
			string escapedColumnName = ExpressionUtilities.EscapeQualifiedName(columnName);
			// When key methods are supported the column is wrapped as KeyOf([Name]); otherwise the
			// escaped name is returned unchanged.
			return Capabilites.SupportsKeyMethod ? Localization.FormatInvariant("{0}({1})", "KeyOf", escapedColumnName) : escapedColumnName;
		}

		/// <summary>
		/// Triggers a refresh of an external data table.
		/// </summary>
		/// <exception cref="InvalidOperationException">The exception is thrown if the table is not an external database table.</exception>
		/// <device internal="true">Used internally by Elteno.</device>
		[DoNotUseOutsideAssembly]
		internal void RefreshExternal()
		{
			if (!IsExternal)
			{
				throw new InvalidOperationException("Table is not external");
			}
			// Incrementing this value is what signals the refresh of an external table.
			this.externalTableReferesh.Value++;
		}

		/// <summary>
		/// Gets the data connection that this table is embdedded or attached to. May be null if it is attached to the inbuilt DxP connection.
		/// </summary>
		internal ManagedDataConnection GetDataConnection()
		{
			// Throws for a table whose root producer is not a connector producer; the returned
			// reference may still be null.
			IConnectorInDbColumnProducer connectorProducer = Producer as IConnectorInDbColumnProducer;
			if (connectorProducer == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to get the data access source for a non external table.");
			}
			return connectorProducer.DataConnectionReference;
		}

		#region Convenience API methods

		/// <summary>
		/// Does the data table contain a table column (a column that is not a hierarchy column) with the given name?
		/// </summary>
		/// <param name="columnName">The name of the column.</param>
		/// <returns>Whether the data table contains table column with the given name.</returns>
		/// <device internal="false"><KeepInAPI /></device>
		internal bool ContainsColumn(string columnName)
		{
			DataColumn column;
			if (!this.Columns.TryGetValue(columnName, out column))
			{
				return false;
			}
			// A hierarchy column with the given name makes this return false, and
			// ContainsHierarchy return true.
			return !column.IsHierarchyColumn;
		}

		/// <summary>
		/// Does the data table contain a hierarchy column with the given name?
		/// </summary>
		/// <param name="hierarchyName">The name of the hierarchy column.</param>
		/// <returns>Whether the data table contains hierarchy column with the given name.</returns>
		/// <device internal="false"><KeepInAPI /></device>
		internal bool ContainsHierarchy(string hierarchyName)
		{
			DataColumn column;
			if (!this.Columns.TryGetValue(hierarchyName, out column))
			{
				return false;
			}
			return (column.IsHierarchyColumn);
		}

		/// <summary>
		/// Makes a selection from a whereClause in this data table.
		/// </summary>
		/// <device internal="false"><KeepInAPI /></device>
		internal Selection Select2(string whereClause)
		{
			ValidateNotDataView();
			// The clause is parsed and type checked only to surface errors early; the selection
			// itself is built from the original string.
			ColumnExpressionParsed parsedWhereClause = ColumnExpressionParsed.Create(whereClause, this);
			if (parsedWhereClause.ParseException != null)
			{
				throw parsedWhereClause.ParseException;
			}
			if (!String.IsNullOrEmpty(parsedWhereClause.Alias))
			{
				throw new ExpressionParseException("The where clause may not have an alias.");
			}
			parsedWhereClause = parsedWhereClause.QualifyNames(this.Name);
			GlobalMethodRegistry methodRegistry = this.Context.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry annotationRegistry = Context.GetService<IDataPropertyRegistry>();
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, annotationRegistry, this.Context.GetService<CxxSession>());
			typeCheckContext.Add(this);
			parsedWhereClause.CreateTypecheckedExpression(typeCheckContext, Name);
			return Selection.CreateFromQuery(whereClause, this, 1);
		}

		/// <summary>
		/// Removes rows from the data table.
		/// </summary>
		/// <param name="rowMask">The mask saying which rows to remove.</param>
		/// <device internal="false"><KeepInAPI /></device>
		internal void RemoveRows(Selection rowMask)
		{
			Robustness.ValidateArgumentNotNull("rowMask", rowMask);
			ValidateNotExternal("Remove rows");

			// This transaction is an internal transaction in order to make the reverting of a selection mask into a 
			// RemoveRows transaction possible (will makes things look as if it was user initiated).
			this.Transactions.ExecuteTransaction(delegate()
			{
				this.InternalTransaction(delegate
				{
					IndexSet removedIndexSet = rowMask.GetIndexSet(this);

					// The new producer wraps the current root, so each call stacks one more
					// remove-rows step on top of the tree; the row indexes are taken from the mask
					// against this table before the swap.
					RemoveRowsColumnProducer newProducer = new RemoveRowsColumnProducer(this.Producer, removedIndexSet);
					this.columnProducers.Add(newProducer);
					this.columnProducer.Value = newProducer;
					this.SendUpdateArgumentEvent(new RemoveRowsSelectionUpdateArgument(removedIndexSet), true);

					this.RefreshAdditionalProducers();
					this.EnsureAllDataTypeInvariants();
				});

				this.TryCacheDistinctValueCount();
			});
			this.ValidateColumnOwnership();
		}

		#endregion

		#region Misc private methods

		[DoNotUseOutsideAssembly]
		internal void ValidateNotDataView()
		{
			if (this is DataView)
			{
				throw ExceptionHelper.InvalidOperation("This operation is not supported on a data view.");
			}
		}

		#endregion

		#region SharedState overrides

		internal override void ShareNode(SharedComponentFactory sharedComponentFactory)
		{
			base.ShareNode(sharedComponentFactory);

			if (this.rowSelectionEventHandlers != null)
			{
				this.rowSelectionEventHandlers = new SharedBag<InternalEventHandlerConnection>(this.rowSelectionEventHandlers, sharedComponentFactory);
			}
		}

		internal override void UnshareNode(SharedComponentFactory sharedComponentFactory)
		{
			base.UnshareNode(sharedComponentFactory);

			if (this.rowSelectionEventHandlers != null)
			{
				this.rowSelectionEventHandlers = CreateBag(this.rowSelectionEventHandlers, sharedComponentFactory);
			}
		}

		#endregion

		#region Copy methods

		internal void RemoveProducer(DataColumnProducer producerToRemove)
		{
			this.columnProducers.Remove(producerToRemove);
		}

		internal HashSet<DataSelection> GetUsedSelections()
		{
			HashSet<DataSelection> list = new HashSet<DataSelection>(ReferenceEqualityComparer<DataSelection>.Default);
			foreach (DataColumnProducer producer in this.Producers)
			{
				list.AddRange(producer.GetUsedSelections());
			}
			return list;
		}

		internal bool EditSettings()
		{
			return this.Producer.EditSettings(this.EmbedAllSourceData());
		}
		#endregion

		private void SuppressPrompting(bool suppress, Action action)
		{
			if (suppress)
			{
				// The action runs inside the prompt service with import prompting suppressed, so
				// prompts raised while it runs are suppressed too.
				this.Context.GetService<PromptService>().ExecuteInPromptMode(PromptMode.NotAllowed, delegate () { action(); });
			}
			else
			{
				action();
			}
		}
	}

	#endregion
}
