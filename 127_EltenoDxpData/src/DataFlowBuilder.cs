using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Import;
namespace Elteno.Dxp.Data {
	/// <summary>
	/// Builds and executes <see cref="DataFlow"/> configurations.
	/// </summary>
	[ApiVersion("2.1.0")] 
	public sealed class DataFlowBuilder : IDisposable {
		/// <summary>
		/// Kept for the builder's lifetime; every connect, execute and registry lookup resolves
		/// against it.
		/// </summary>
		private readonly ImportContext importContext;
		/// <summary>
		/// Holds clones of the added transformations, so a later change to a caller's instance has
		/// no effect here.
		/// </summary>
		private readonly List<DataTransformation> transformations;
		/// <summary>
		/// Keyed by transformation Id. Reassigned, not just edited, when a rollback restores the
		/// saved copy.
		/// </summary>
		private Dictionary<Guid, DataExecutionInfo> transformationNotifications;
		/// <summary>
		/// readers[0] is the source reader and readers[i] is the output of transformations[i - 1],
		/// so the count is at most transformations.Count + 1.
		/// </summary>
		private readonly List<DataRowReader> readers;
		
		private DataSource dataSource;
		private string documentTitle;
		
		private DataSourceConnection connection;
		private DataSourcePromptMode promptMode;

		private bool disposed;

		/// <summary>
		/// Constructs a builder based on a configured <see cref="DataSource"/>.
		/// See <see cref="DataSource.Connect"/> for information about how to configure a <see cref="DataSource"/>.
		/// </summary>
		/// <param name="dataSource">the <see cref="DataSource"/></param>
		/// <param name="importContext">The import context against which the data flow should be interpreted.</param>
		/// <exception cref="System.ArgumentNullException">If the data source or the import context is <c>null</c></exception>
		[ApiVersion("2.1.0")]
		public DataFlowBuilder(DataSource dataSource, ImportContext importContext) {
			// Only the import context is checked here; a null data source is left to the DataFlow
			// constructor.
			Robustness.ValidateArgumentNotNull("importContext", importContext);

			DataFlow dataFlow = new DataFlow(dataSource);
			this.importContext = importContext;
			// The builder keeps its own clone, so changes the caller makes to the data source
			// after construction are not seen.
			this.dataSource = dataFlow.DataSource.Clone();
			this.transformations = new List<DataTransformation>();
			this.transformationNotifications = new Dictionary<Guid, DataExecutionInfo>();
			this.readers = new List<DataRowReader>();
			
			// Each transformation goes through AddTransformation so that it is cloned and its
			// TypeId resolved like any later addition.
			foreach (DataTransformation transformation in dataFlow.ImmutableTransformations) {
				this.AddTransformation(transformation);
			}
		}

		/// <summary>
		/// Example: a document title of " Sales " with two transformations named A and B gives
		/// "Sales (A, B)". With no transformations it gives just "Sales".
		/// </summary>
		internal static string CreateDocumentTitle(DataSource dataSource, ICollection<DataTransformation> transformations) {
			StringBuilder title = new StringBuilder(dataSource.DocumentTitle.Trim());
			
			if (transformations.Count > 0) {
				title.Append(" (");
				int transformationNumber = 0;
				foreach (DataTransformation transformation in transformations) {
					title.Append(transformation.TypeId.DisplayName);
					// Adds a separator after every name except the last.
					if (transformationNumber < (transformations.Count - 1)) {
						title.Append(", ");
					}
					transformationNumber++;
				}
				title.Append(')');
			}
			
			return title.ToString();
		}

		internal string DocumentTitle {
			get {
				// Built lazily and cached. Setting the field to null or empty forces a rebuild on
				// the next read.
				if (string.IsNullOrEmpty(this.documentTitle)) {
					this.documentTitle = CreateDocumentTitle(this.dataSource, this.transformations);
				}
				return this.documentTitle;
			}
			set {
				this.documentTitle = value;
			}
		}

		internal IList<DataTransformation> ClonedTransformations {
			get {
				// Returns fresh clones on every read, so callers can't change the configured
				// steps.
				return this.transformations.Select<DataTransformation, DataTransformation>(dt => dt.Clone()).ToList<DataTransformation>();
			}
		}

		internal DataSource DataSource {
			get {
				return this.dataSource.Clone();
			}
		}

		/// <summary>
		/// Adds the provided transformation to the current configuration.
		/// </summary>
		/// <param name="transformation">the transformation to add.
		/// Normally <see cref="Elteno.Dxp.Data.Transformations.DataTransformation.TypeId"/> should be set, as
		/// it is used when resolving which transformation to add, but the builder has some manual fallback code
		/// so it should work also none is set.</param>
		/// <returns>The index of the new last added transformation</returns>
		[ApiVersion("2.1.0")]
		public int AddTransformation(DataTransformation transformation) {
			// The returned value is the new count, which is also the Execute index that runs up to
			// and including this transformation.
			this.InsertTransformation(transformation, this.transformations.Count, false);
			return this.transformations.Count;
		}

		internal void InsertAndConfigureTransformation(DataTransformation transformation, int index) {
			this.InsertTransformation(transformation, index, true);
		}

		/// <summary>
		/// With configuration, the new step is executed at once and removed again if that fails.
		/// Without it, only the readers from the insert point on are dropped, and they are rebuilt
		/// on the next Execute.
		/// </summary>
		private void InsertTransformation(DataTransformation transformation, int index, bool configureAndExecuteRemainingReaders) {
			Robustness.ValidateArgumentNotNull("transformation", transformation);
			
			// Fallback for a missing TypeId: take it from the first registered factory whose type
			// matches exactly. Subclasses don't match.
			if (transformation.TypeId == null) {
				LicensedDataTransformationRegistry registry = this.importContext.GetServiceInternal<LicensedDataTransformationRegistry>();
				if (registry != null) {
					foreach (DataTransformationFactory factory in registry.DataTransformations) {
						if (factory.DataTransformationType == transformation.GetType()) {
							transformation.TypeId = factory.TypeId;
							break;
						}
					}
				}
			}
			
			this.documentTitle = null;
			var clonedTransform = transformation.Clone();
			
			// The clone is checked as well, because a Clone that drops the TypeId would otherwise
			// store a step that Execute rejects later.
			if (transformation.TypeId == null || clonedTransform.TypeId == null) {
				throw new InvalidOperationException("Could not resolve TypeId for the added transformation");
			}
			
			this.transformations.Insert(index, clonedTransform);
			
			if (configureAndExecuteRemainingReaders) {
				try {
					this.ConfigureTransformation(index, true);
				} catch (Exception) {
					// Takes the step out again so the list matches what it was before the failed
					// insert; the call's own rollback has already restored the readers.
					this.transformations.RemoveAt(index);
					throw;
				}
			}
			else {
				// Keeps readers 0..index, so readers built on steps before the insert point stay
				// reusable.
				this.RemoveReaders(index, true);
			}
		}

		/// <summary>
		/// Remove the last added transformation to the DataFlowBuilder.
		/// </summary>
		/// <returns><c>true</c> if a transformation was present and was removed, otherwise <c>false</c></returns>
		[ApiVersion("2.1.0")]
		public bool RemoveTransformation() {
			int index = this.transformations.Count - 1;

			// The upper bound check can never be true here; only an empty list returns false.
			if (index < 0 || index >= this.transformations.Count) {
				return false;
			}
			this.transformations.RemoveAt(index);
			// Drops the removed step's reader and any after it, keeping the source reader and the
			// earlier step readers.
			this.RemoveReaders(index, true);
			this.documentTitle = string.Empty;
			return true;
		}

		/// <summary>
		/// Executes the configured <see cref="DataFlow"/> against a datasource.
		///
		/// The reader returned will be the last transformation in the flow.
		/// After a call to <see cref="AddTransformation"/>, the transformation added will
		/// not be executed until <see cref="Execute(DataSourcePromptMode)"/> is called again.
		///  
		/// Before or after this call a call to <see cref="Build"/> can be done to retrieve
		/// a new <see cref="DataFlow"/> object.
		/// </summary>
		/// <param name="promptMode">The <see cref="DataSourcePromptMode"/></param>
		/// <returns>The <see cref="DataRowReader"/> of the last transformation</returns>
		[ApiVersion("2.1.0")]
		public DataRowReader Execute(DataSourcePromptMode promptMode) {
			return this.Execute(this.transformations.Count, promptMode);
		}

		private void CreateInitialSourceReader(DataSourcePromptMode promptMode) {
			// The source reader must be readers[0], so it can only be created into an empty list.
			Robustness.Validate(this.readers.Count == 0, "Should have no readers when creating initial.");
			// Wrap connecting and executing the query in a progress service subtask
			ProgressService.CurrentProgress.ExecuteSubtask(this.dataSource.ConnectingProgressMessage, new ProgressOperation(delegate {
				// The connection is reused across runs and only reopened when the prompt mode
				// changes, because it was opened with the old mode.
				if (this.connection == null) {
					this.connection = this.dataSource.Connect(this.importContext, promptMode);
				} else if (this.promptMode != promptMode) {
					this.connection.Dispose();
					this.connection = this.dataSource.Connect(this.importContext, promptMode);
				}
				
				this.promptMode = promptMode;
				this.readers.Add(this.connection.ExecuteQuery2());
			}));
		}

		/// <summary>
		/// Executes the configured <see cref="DataFlow"/> against a datasource.
		/// The reader returned will be the last configured transformation.
		/// 
		/// Before or after this call a call to <see cref="Build"/> can be done to retrieve
		/// a new <see cref="DataFlow"/> object.
		/// </summary>
		/// <param name="transformationIndex">The transformationindex to execute to.
		/// `(transformationIndex == 0)` will execute up until the start datasource.</param>
		/// <param name="promptMode">The <see cref="DataSourcePromptMode"/></param>
		/// <returns>The <see cref="DataRowReader"/> of the last transformation</returns>
		[ApiVersion("2.1.0")]
		public DataRowReader Execute(int transformationIndex, DataSourcePromptMode promptMode) {
			Progress progress = ProgressService.CurrentProgress;
			
			// Index 0 returns just the source reader. Index Count runs every transformation.
			if ((transformationIndex < 0) || (transformationIndex > this.transformations.Count)) {
				throw new ArgumentOutOfRangeException("transformationIndex", transformationIndex, "Index out of range, must be greater than or equal to zero and less than or equal to the number of added transformations");
			}
			
			if (readers.Count == 0) {
				this.CreateInitialSourceReader(promptMode);
			} else {
				// Existing readers are rewound and reused instead of being run again.
				this.readers[0].Reset();
			}
			for (int i = 1; i <= transformationIndex; ++i) {
				DataTransformation transformation = this.transformations[i - 1];
				// Steps that already have a reader are only reset, so only the part from
				// readers.Count on is executed.
				if (i < this.readers.Count) {
					this.readers[i].Reset();
					continue;
				}
				
				if (transformation.TypeId == null) {
					throw new InvalidOperationException("The transformation got no type id, is it registered?");
				}

				// Wrap connecting the transformation and executing it in a progress service subtask
				progress.ExecuteSubtask(Localization.Format(Properties.Resources.ProgressForTheTransformation, transformation.Name), new ProgressOperation(delegate {
					// Chains onto the last reader, which at this point is always the output of the
					// step before.
					DataTransformationConnection cnt = transformation.Connect(this.importContext, this.readers[readers.Count - 1]);
					this.readers.Add(cnt.ExecuteTransformation());
					this.transformationNotifications[transformation.Id] = DataExecutionInfo.Create(transformation.LoadReport);
				}));
			}
			return this.readers[transformationIndex];
		}

		/// <summary>
		/// Builds the current DataFlow configuration.
		/// </summary>
		/// <returns>the current DataFlow configuration</returns>
		[ApiVersion("2.1.0")]
		public DataFlow Build() {
			// The connection's data source is preferred because connecting may have changed it,
			// for example through prompted values.
			DataSource dataSource = this.dataSource;
			if (this.connection != null) {
				dataSource = this.connection.DataSource;
			}
			DataFlowResult result = null;
			// Note that we must reset all the readers inside the datasource or the embedded data sources transformations will block future usages of it afterwards.
			foreach (DataRowReader reader in this.readers) {
				reader.Reset();
			}
			if (readers.Count > 0) {
				result = new DataFlowResult();
				foreach (DataRowReader reader in this.readers) {
					result.Add(reader);
				}
			}
			// The readers now belong to the returned result, so later Execute calls build new
			// ones.
			this.readers.Clear();
			return new DataFlow(dataSource, this.transformations, this.DocumentTitle, result);
		}

		/// <summary>
		/// Close the connection to the underlying datasource.
		/// After which <see cref="ConfigureTransformation"/> can not be called, as a new connection to the underlying datasource
		/// has to be created.
		/// Any underling transformations will also be disposed.
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Dispose() {
			this.Dispose(true);
		}

		/// <summary>
		/// Configure a transformation with all transformations following it on the current transformation configuration.
		/// All transformations on or after <paramref name="transformationIndex"/> will then be executed and return a <see cref="DataRowReader"/>.
		/// The <see cref="DataRowReader"/> at <paramref name="transformationIndex"/> will after a call to this method be the same as returned by
		/// <see cref="Execute(int, DataSourcePromptMode)"/>.
		/// </summary>
		/// <param name="transformationIndex">The index of the transformation to be configured</param>
		/// <param name="executeAndAddRemainingReaders">True if the rest of the transformations after the configured one should be executed</param>
		internal void ConfigureTransformation(int transformationIndex, bool executeAndAddRemainingReaders) {
			// transformationIndex is not range-checked; an out-of-range value throws from the list
			// indexer.
			Robustness.Validate((this.transformations.Count > 0), "No transformations added.");
			DataTransformation originalTransformation = this.transformations[transformationIndex];
			DataTransformation clonedTransformation = originalTransformation.Clone();
			// The clone is configured in place of the original, which the rollback action puts
			// back if anything fails.
			this.transformations[transformationIndex] = clonedTransformation;

			this.RunWithExceptionRollback(() => {
				
				PromptService promptService = this.importContext.PromptService;

				DataRowReader previousReader = null;
				// Upstream steps are replayed without user prompts; only the step being configured
				// is run in UserPrompt mode.
				promptService.ExecuteInPromptMode(PromptMode.NotAllowed, delegate { previousReader = this.Execute(transformationIndex, this.promptMode);} );

				promptService.ExecuteInPromptMode(PromptMode.Always, delegate {
					// Wrap connecting and configuring the transformation in a progress service subtask
					ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(Properties.Resources.DataFlowBuilderProgressTitleConfiguringTransformation, clonedTransformation.Name), new ProgressOperation(delegate {
						DataRowReader currentReader = clonedTransformation.Connect(this.importContext, previousReader).ExecuteTransformation();
						// The original and the clone can have different Ids, so the old entry is
						// removed and not left behind.
						this.transformationNotifications.Remove(originalTransformation.Id);
						this.transformationNotifications[clonedTransformation.Id] = DataExecutionInfo.Create(clonedTransformation.LoadReport);
						this.readers.Add(currentReader);
					}));
				});
				if (executeAndAddRemainingReaders) {
					this.ExecuteAndAddRemainingReaders();
				}
			}, transformationIndex, delegate { this.transformations[transformationIndex] = originalTransformation;});
		}

		private List<DataRowReader> RemoveReaders(int transformationIndex, bool dispose) {
			List<DataRowReader> readersToBeRemoved = new List<DataRowReader>();
			// Keeps readers 0..transformationIndex and returns the removed ones in their original
			// order, so a rollback can append them back as they were.
			while (this.readers.Count > transformationIndex + 1) {
				int readerIndex = readers.Count - 1;
				DataRowReader readerToRemove = this.readers[readerIndex];
				this.readers.RemoveAt(readerIndex);
				readersToBeRemoved.Insert(0, readerToRemove);
				if (dispose) {
					readerToRemove.Dispose();
				}
			}
			return readersToBeRemoved;
		}

		internal void CloseConnection() {
			if (this.disposed) {
				return;
			}
			if (this.connection != null) {
				// Store the datasource in case the connection is used again.
				this.dataSource = this.connection.DataSource;
				this.connection.Dispose();
				this.connection = null;
			}
			for (int i = this.readers.Count - 1; i >= 0; --i) {
				if (this.readers[i] != null) {
					this.readers[i].Dispose();
				}
			}
			readers.Clear();
		}

		private void RunWithExceptionRollback(Action action, int firstAffectedTransformationIndex, Action onException) {
			// Copies are taken before the action runs, because on failure the notifications and
			// trailing readers must go back to exactly this state.
			Dictionary<Guid, DataExecutionInfo> formerNotificationsStorage = new Dictionary<Guid, DataExecutionInfo>(this.transformationNotifications);
			// The readers are detached without being disposed, so a failed action can restore them
			// unchanged.
			List<DataRowReader> removedReadersStorage = RemoveReaders(firstAffectedTransformationIndex, false);
			bool success = false;
			try {
				action.Invoke();
				success = true;
			} catch (Exception) {
				this.transformationNotifications = formerNotificationsStorage;
				// Disposes whatever the failed action built before restoring the saved readers.
				this.RemoveReaders(firstAffectedTransformationIndex, true);
				foreach (DataRowReader reader in removedReadersStorage) {
					this.readers.Add(reader);
				}
				onException.Invoke();
				throw;
			} finally {
				if (success) {
					// The detached readers are disposed only once the new chain is fully built.
					foreach (DataRowReader reader in removedReadersStorage) {
						reader.Dispose();
					}
				}
			}
		}

		private void ExecuteAndAddRemainingReaders() {
			Progress progress = ProgressService.CurrentProgress;
			this.importContext.PromptService.ExecuteInPromptMode(PromptMode.NotAllowed, delegate {
				if (readers.Count == 0) {
					this.CreateInitialSourceReader(this.promptMode);
				} else {
					foreach (DataRowReader reader in this.readers) {
						reader.Reset();
					}
				}
				DataRowReader previousReader = this.readers.Last();
				// Runs until there is one reader per step plus the source reader, each taking its
				// input from the reader added just before it.
				while (this.readers.Count < (this.transformations.Count + 1)) {
					DataTransformation transformation = this.transformations[this.readers.Count - 1];
					// Wrap connecting the transformation and executing it in a progress service subtask
					progress.ExecuteSubtask(Localization.Format(Properties.Resources.ProgressForTheTransformation, transformation.Name), new ProgressOperation(delegate {
						DataRowReader cnt = transformation.Connect(this.importContext, previousReader).ExecuteTransformation();
						previousReader = cnt;
						this.readers.Add(cnt);
						this.transformationNotifications[transformation.Id] = DataExecutionInfo.Create(transformation.LoadReport);
					}));
				}
			});

		}

		private void Dispose(bool disposing) {
			if (disposing) {
				this.CloseConnection();
			}
			// Marked disposed in every case, so a later CloseConnection does nothing.
			this.disposed = true;
		}
	}
}
