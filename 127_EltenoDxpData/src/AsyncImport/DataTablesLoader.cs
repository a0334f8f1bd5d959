/*
 * Loads all data tables of a data manager in parallel by splitting each table into loadable
 * entities, sorting them topologically by their inputs and starting no more non-paused entities at
 * once than there are processors. LoadDataCore builds the entities and dependency maps, runs
 * initial prompts and builds data source limitations. It then loops: it starts entities whose
 * inputs have finished, pauses and resumes entities held back by limitations, turns failures into
 * prompts and empty broken tables, and applies finished results. Worker callbacks and the loop
 * share state under one pulsed lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.AsyncImport {
	/// <summary>
	/// Responsible for loading the data into DataTables in a parallel fashion.
	/// </summary>
	internal class DataTablesLoader {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DataTablesLoader));

		#region private classes

		/// <summary>
		/// Comparer implementing fifo order for the entities in the ready to resume queue.
		/// </summary>
		private sealed class PausedEntitiesComparer : IComparer<LoadableEntity> {
			/// <summary>
			/// Shared with LoadDataCore, which records an entity's time before adding it to the
			/// ready to resume set and removes the entity from that set before removing the time,
			/// because this comparer reads the map to place and find entries.
			/// </summary>
			private readonly Dictionary<LoadableEntity, DateTime> entityToLastAttemptTime;

			public PausedEntitiesComparer(Dictionary<LoadableEntity, DateTime> entityToLastAttemptTime) {
				this.entityToLastAttemptTime = entityToLastAttemptTime;
			}

			/// <summary>
			/// Orders by last attempt time, earliest first, so Min gives the entity paused longest;
			/// equal times fall back to CollisionGuid so two entities paused at the same instant
			/// are both kept by the SortedSet.
			/// </summary>
			public int Compare(LoadableEntity x, LoadableEntity y) {
				if (x == y)
					return 0;

				// First sorted by execution attempt time
				DateTime xLastAttemptTime = this.entityToLastAttemptTime[x];
				DateTime yLastAttemptTime = this.entityToLastAttemptTime[y];
				if (xLastAttemptTime < yLastAttemptTime)
					return -1;
				if (xLastAttemptTime > yLastAttemptTime)
					return 1;

				// Second sorted by collision guid
				return x.CollisionGuid.CompareTo(y.CollisionGuid);
			}
		}

		/// <summary>
		/// Helper class implementing the sorted collection (FIFO with regard to runtime dependency path length).
		/// </summary>
		private sealed class SortedEntities {
			/// <summary>
			/// Pairs an entity with the summed dependent path length computed when the key was
			/// made; the set orders keys by this stored value.
			/// </summary>
			private class Key {
				internal Key(LoadableEntity entity, int dependencyLength) {
					this.Entity = entity;
					this.DependencyLength = dependencyLength;
				}

				internal LoadableEntity Entity {
					get;
				}

				internal int DependencyLength {
					get;
				}
			}

			private sealed class ParallelLoadComparer : IComparer<Key> {
				/// <summary>
				/// Lower summed length sorts first, with CollisionGuid breaking ties. Example: an
				/// entity whose dependents have path lengths 2 and 3 gets 5 and is taken before an
				/// entity with a single dependent of length 7.
				/// </summary>
				public int Compare(Key x, Key y) {
					if (x.Entity == y.Entity)
						return 0;
					if (x.DependencyLength < y.DependencyLength)
						return -1;
					if (x.DependencyLength > y.DependencyLength)
						return 1;
					return x.Entity.CollisionGuid.CompareTo(y.Entity.CollisionGuid);
				}
			}

			private readonly SortedSet<Key> sorted;
			private readonly Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToAllDependents;

			public SortedEntities(Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToAllDependents) {
				this.entityToAllDependents = entityToAllDependents;
				this.sorted = new SortedSet<Key>(new ParallelLoadComparer());
			}

			public int Count => this.sorted.Count;

			/// <summary>
			/// Locates the stored key through the comparer, using a length recomputed the same way
			/// as in Add; removing an entity that is not in the set leaves the set unchanged.
			/// </summary>
			public void Remove(LoadableEntity entity) {
				this.sorted.Remove(new Key(entity, this.CountDependencyLength(entity)));
			}

			public void Add(LoadableEntity entity) {
				this.sorted.Add(new Key(entity, this.CountDependencyLength(entity)));
			}

			/// <summary>
			/// Sums InternalPathLength over every transitive dependent of the entity, so an entity
			/// with no dependents gets 0 and sorts ahead of the rest; an entity missing from the
			/// map makes the indexer throw KeyNotFoundException.
			/// </summary>
			private int CountDependencyLength(LoadableEntity e) {
				int length = 0;
				foreach (var dep in this.entityToAllDependents[e]) {
					length += dep.InternalPathLength;
				}
				return length;
			}

			/// <summary>
			/// Returns the smallest key's entity; Enumerable.First throws on an empty set, so the
			/// loop checks Count before calling it.
			/// </summary>
			public LoadableEntity First() {
				return this.sorted.First().Entity;
			}
		}

		/// <summary>
		/// Counts how many entities sharing one connection limit currently hold it. The count
		/// changes only in OnEntityStartedExecuting and OnEntityStoppedExecuting, both under
		/// loopLock, and RetryTimeOut is the wait in milliseconds before a paused entity may be
		/// resumed.
		/// </summary>
		private sealed class Limitation {
			private readonly int maxConcurrentCount;
			private readonly int retryTimeOut;
			private int currentlyExecutingCount;

			public Limitation(int maxConcurrentCount, int retryTimeOut) {
				this.maxConcurrentCount = maxConcurrentCount;
				this.retryTimeOut = retryTimeOut;
				this.currentlyExecutingCount = 0;
			}

			public int MaxConcurrentCount => this.maxConcurrentCount;

			public int RetryTimeOut => this.retryTimeOut;

			public int CurrentlyExecutingCount {
				get { return this.currentlyExecutingCount; }
				set { this.currentlyExecutingCount = value; }
			}
		}
		#endregion

		/// <summary>
		/// Lazy iterator: nothing runs until it is enumerated. When the current progress is
		/// monitorable, the core runs inside a new child progress that is set as current, so the
		/// per-table progresses created in BuildLoadableEntities become its children.
		/// </summary>
		internal static IEnumerable<PromptRequest> LoadData(DataManager dataManager, DataLoadSettings loadSettings) {
			Logger.Debug("Loading data in parallel.");

			// Create a child progress with the purpose of being the main parent for the individual data table progresses.
			MonitorableProgress parentOfMonitorableProgress = ProgressService.CurrentProgress as MonitorableProgress;
			if (parentOfMonitorableProgress != null) {
				MonitorableProgress subProgress = parentOfMonitorableProgress.CreateChild(Properties.Resources.ParallelLoad_DataTablesSubProgressTitle, true);

				using (subProgress.SetAsCurrentProgress()) {

					foreach (var request in subProgress.Start(() => LoadDataCore(dataManager, loadSettings))) {
						yield return request;
					}
				}
			} else {
				foreach (var request in LoadDataCore(dataManager, loadSettings)) {
					yield return request;
				}
			}
		}

		/// <summary>
		/// Runs the whole load as an iterator on the application thread; each yielded prompt is
		/// handled by the caller before enumeration resumes. Entities report back through callbacks
		/// that take loopLock, and the local functions below share the captured collections.
		/// </summary>
		private static IEnumerable<PromptRequest> LoadDataCore(DataManager dataManager, DataLoadSettings loadSettings) {
			var toDispose = new DisposableCollection();
			var sortedEntities = new List<LoadableEntity>();
			// Holds every started entity that has not reported completion, paused ones included;
			// the finally block waits until it is empty.
			var currentlyExecuting = new Dictionary<LoadableEntity, LoadableEntityBusyToken>(ReferenceEqualityComparer<LoadableEntity>.Default);
			// Guards all scheduling collections below; every change made from a callback pulses it
			// so the waiting loop re-evaluates its conditions.
			var loopLock = new object();
			var tableProgresses = new Dictionary<DataTable, MonitorableProgress>();

			// Set by the async prompt handler and cleared only after the loop has consumed the
			// queued prompt requests.
			bool hasPendingBackgroundPrompts = false;

			Snapshot<DataManager> currentDataManagerSnapshot = null;
			DataPropertyRegistrySnapshot currentDataPropertyRegistrySnapshot = null;

			PromptService promptService = dataManager.Context.GetService<PromptService>();
			// The handler only raises the flag and wakes the loop; the queued prompts are consumed
			// by the loop under loopLock.
			var asyncPromptScope = promptService.WithAsyncPromptServiceHandler(() => {
				lock (loopLock) {
					hasPendingBackgroundPrompts = true;
					Monitor.PulseAll(loopLock);
				}
			});

			// Paused entities with the token they paused through; each such entity is also in
			// exactly one of pausedEntities or readyToResumeEntities.
			Dictionary<LoadableEntity, LoadableEntityBusyToken> pausedEntitiesToTokens = new Dictionary<LoadableEntity, LoadableEntityBusyToken>(ReferenceEqualityComparer<LoadableEntity>.Default);
			Dictionary<LoadableEntity, DateTime> entityToLastAttemptTime = new Dictionary<LoadableEntity, DateTime>(ReferenceEqualityComparer<LoadableEntity>.Default);
			// Paused entities whose limitations for their pause reason are still full.
			HashSet<LoadableEntity> pausedEntities = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
			// Paused entities whose limitations have room, ordered so Min is the one paused
			// earliest.
			SortedSet<LoadableEntity> readyToResumeEntities = new SortedSet<LoadableEntity>(new PausedEntitiesComparer(entityToLastAttemptTime));

			// Executing entities of broken tables that CancelBrokenTables told to cancel; each
			// one's completion lowers its top entity's count below.
			HashSet<LoadableEntity> cancellingEntities = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
			// Top entity of a broken table mapped to how many of its feeding entities are still
			// cancelling; when the count reaches 0 the top entity's dependents are released.
			Dictionary<LoadableEntity, uint> emptyTopEntitiesToCancelCount = new Dictionary<LoadableEntity, uint>(ReferenceEqualityComparer<LoadableEntity>.Default);

			DataTablesLoader.SortedEntities readyToExecute;
			HashSet<LoadableEntity> notExecuted;
			List<LoadableEntity> toPostProcess;
			List<Tuple<LoadableEntity, Exception>> toPostProcessWithExceptions;

			Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToAllDependents;
			Dictionary<LoadableEntity, DataTable> entityToTable;
			Dictionary<DataTable, HashSet<LoadableEntity>> tableToEntities;
			Dictionary<LoadableEntity, Dictionary<LoadableEntityLimitationReason, HashSet<Limitation>>> entityToLimitations;

			// Number of entities that may execute at the same time (not counting paused ones).
			int maxParallelCount;

			//Map dependents and direct dependents will also be used for cancelation later
			Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToDirectDependents;
			// Shrinks as inputs finish; an entity becomes ready to execute when its set becomes
			// empty.
			Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToUnfinishedDirectInputs;
			// Tree producer entity per table; an entity feeds it when the top entity is among the
			// entity's transitive dependents.
			Dictionary<DataTable, LoadableEntity.TreeProducerLoadableEntity> topTreeEntities;
			AsyncLoadInfo loadInfo;

			try {
				// The loop and result application must run on the application thread; that
				// thread's settings are passed to each started entity.
				ApplicationThread.ValidateCurrentThreadIsApplicationThread();
				ApplicationThreadSettings currentThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

				// The returned actions are invoked only after every entity has finished and the
				// last results were applied.
				List<Action> handledDataSharingRoutinesBuildReport = dataManager.LogAndSynchronizeConnectionsWithLibraryBeforeLoad();

				// Add transaction info for DataColumnProducer objects that need to be handled after all DataTables created and loaded
				TransactionContext.SetInfo(DataManager.LoadTransactionMarker, "PendingProducers", new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default));

				// Every created entity is registered in toDispose, even when building stops part
				// way through a table, so the finally block disposes it.
				BuildLoadableEntities(toDispose, dataManager, out sortedEntities, out entityToAllDependents, out entityToTable, out tableToEntities, out tableProgresses,
				out entityToDirectDependents, out entityToUnfinishedDirectInputs, out topTreeEntities, out loadInfo);

				// Entities not started yet; CancelBrokenTables marks only such entities as
				// explicitly canceled.
				notExecuted = new HashSet<LoadableEntity>(sortedEntities, ReferenceEqualityComparer<LoadableEntity>.Default);
				var tablesWithStartedProgresses = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);

				// Enumerate the initial prompts
				foreach (var promptRequest in PerformInitialPrompting(sortedEntities, loadSettings, entityToTable)) {
					yield return promptRequest;
					// Checked after the caller has handled the prompt and before the next prompt
					// is produced.
					promptRequest.ValidateAndThrowExceptionIfNecessary();
				}

				// Entities without any data source limitation get no entry, and
				// OnEntityStartedExecuting and OnEntityStoppedExecuting then skip them.
				BuildLimitations(sortedEntities, dataManager, out entityToLimitations);

				// Seeds the queue with entities that have no inputs; all others enter through
				// ReleaseDependents once their direct inputs finish.
				readyToExecute = new SortedEntities(entityToAllDependents);
				foreach (LoadableEntity entity in sortedEntities) {
					if (entity.Inputs.Count == 0)
						readyToExecute.Add(entity);
				}

				toPostProcess = new List<LoadableEntity>();

				// Tables that already got problems from the initial prompting end up empty.
				CancelBrokenTables(loadSettings.BrokenTables);

				// At least one worker, otherwise an analysis without tables would wait forever.
				maxParallelCount = Math.Max(1, Math.Min(Environment.ProcessorCount, sortedEntities.Count));
				// Failures reported by callbacks, drained on this thread by
				// HandleExecutionExceptions.
				toPostProcessWithExceptions = new List<Tuple<LoadableEntity, Exception>>();

				// Starts true so the first pass enters the inner loop; example: 8 processors and 3
				// entities give maxParallelCount 3, and no entities give 1.
				bool isParallelWorkerRunning = true;
				bool isPromptWorkerRunning = false;

				// Alternates between starting work in the inner loop and waiting on loopLock
				// below; it exits only when nothing is queued, failed, prompting, paused or
				// running.
				while (true) {
					// Continues while a worker slot is free or background prompts are waiting.
					while (isParallelWorkerRunning || isPromptWorkerRunning) {
						// Failures are turned into prompts before the next entity is picked, so
						// entities of a newly broken table leave the queue first.
						foreach (var promptRequest in HandleExecutionExceptions()) {
							yield return promptRequest;
						}

						LoadableEntity current;
						lock (loopLock) {
							// Prompts raised by running entities are answered here under loopLock;
							// with no free slot the pass ends right after that.
							if (isPromptWorkerRunning) {
								promptService.GetAsyncPromptServiceHandler().ConsumePromptRequests();
								hasPendingBackgroundPrompts = false;
								if (!isParallelWorkerRunning) {
									break;
								}
							}

							if (readyToResumeEntities.Count > 0) {
								// We have something in the ready to resume collection.
								var entity = readyToResumeEntities.Min;
								// Uses the shortest retry timeout among the limitations for the
								// reason the entity paused; example: limitations with 30000 and
								// 5000 ms give 5000.
								int retryTimeout = int.MaxValue;
								foreach (Limitation limitation in entityToLimitations[entity][pausedEntitiesToTokens[entity].Reason]) {
									if (limitation.RetryTimeOut < retryTimeout)
										retryTimeout = limitation.RetryTimeOut;
								}
								// Resumes only once that timeout has passed since the pause; the
								// flag passed to Resume is false only when nothing is queued and
								// every running entity is paused.
								if (entityToLastAttemptTime[entity].AddMilliseconds(retryTimeout) <= DateTime.Now) {
									bool isEmptyLoadRoundNow = readyToExecute.Count == 0 && currentlyExecuting.Count == pausedEntitiesToTokens.Count;
									pausedEntitiesToTokens[entity].Resume(isEmptyLoadRoundNow ? false : true);
									// Resuming may take the last slot; continue re-evaluates the
									// inner loop condition, which then exits unless a prompt is
									// waiting.
									isParallelWorkerRunning = IsParallelWorkerAvailable();
									isPromptWorkerRunning = hasPendingBackgroundPrompts;
									if (!isParallelWorkerRunning) {
										continue;
									}
								}
							}

							if (readyToExecute.Count == 0) {
								// Nothing more to start right now, wait for work below.
								break;
							}
							// Takes the entity with the smallest summed dependent path length off
							// the queue while still holding the lock.
							current = readyToExecute.First();
							readyToExecute.Remove(current);
						}

						// Results finished so far are applied before the snapshot is taken, so the
						// next entity starts from a snapshot that includes them.
						ApplyResultOfCurrentLoad();

						// Update the data manager snapshot for the next entity.
						UpdateSnapshots();

						// The registry snapshot is cloned from the same transaction snapshot that
						// StartExecuting receives below.
						current.UpdateDataPropertyRegistrySnapshot(currentDataPropertyRegistrySnapshot);

						// The closures capture current, which is declared inside the loop body, so
						// each token's callbacks refer to their own entity. The pause callback
						// returns whether the entity paused: true for a canceled token or after
						// parking the entity, false when no limitation exists for the reason, so
						// the entity keeps running. The resume callback undoes the pause
						// bookkeeping and takes the limitations again.
						LoadableEntityBusyToken busyToken = new LoadableEntityBusyToken(
							(paused, reason) => {
								lock (loopLock) {
									// A canceled token is reported as paused without any
									// bookkeeping; the pulse only wakes the loop.
									if (paused.IsCanceled) {
										Monitor.PulseAll(loopLock);
										return true;
									}

									// Only a known limitation for this reason can pause the entity.
									if (!entityToLimitations.TryGetValue(current, out var reasonToLimitations) ||
										!reasonToLimitations.TryGetValue(reason, out var limitations) || limitations.Count == 0) {
										return false;
									}

									// Releasing the entity's slots first may move other paused
									// entities to ready to resume; the attempt time is recorded
									// before readyToResumeEntities.Add because that set's comparer
									// reads it.
									OnEntityStoppedExecuting(current);
									entityToLastAttemptTime.Add(current, DateTime.Now);
									pausedEntitiesToTokens.Add(current, paused);

									// The entity goes straight to ready to resume only if every
									// limitation for this reason has a free slot; example:
									// MaxConcurrentCount 1 with one other holder keeps it in
									// pausedEntities.
									bool canResume = true;
									foreach (Limitation limitation in limitations) {
										if (limitation.CurrentlyExecutingCount >= limitation.MaxConcurrentCount)
											canResume = false;
									}
									if (canResume) {
										readyToResumeEntities.Add(current);
									} else {
										pausedEntities.Add(current);
									}

									Monitor.PulseAll(loopLock);
									return true;
								}
							},
							() => {
								lock (loopLock) {
									// Acts only while the entity is still registered as paused; a
									// resume after its pause entries were removed, for example
									// after it failed, changes nothing.
									if (pausedEntitiesToTokens.ContainsKey(current)) {
										RemovePausedEntity(current);
										OnEntityStartedExecuting(current);
									}
								}
							});

						lock (loopLock) {
							// Registered before StartExecuting so a callback arriving at once
							// finds the entity in currentlyExecuting, whose token
							// OnExecutionFinished cancels on failure.
							currentlyExecuting.Add(current, busyToken);
							notExecuted.Remove(current);
							OnEntityStartedExecuting(current);
							var top = entityToTable[current];
							// Each table's progress is marked started once, when its first entity
							// starts.
							if (!tablesWithStartedProgresses.Contains(top)) {
								tablesWithStartedProgresses.Add(top);
								if (tableProgresses.TryGetValue(top, out MonitorableProgress monitorableProgress)) {
									monitorableProgress.ExplicitlySetStarted();
								}
							}
						}
						// A synchronous throw is reported like an asynchronous failure, so it
						// lands in toPostProcessWithExceptions.
						try {
							current.StartExecuting(currentDataManagerSnapshot, loadInfo, currentThreadSettings, OnExecutionFinished, busyToken);
						} catch (Exception exception) {
							OnExecutionFinished(exception);
						}
						// Recomputed after each start; the inner loop exits once starts fill every
						// slot and no prompt is waiting.
						lock (loopLock) {
							isParallelWorkerRunning = IsParallelWorkerAvailable();
							isPromptWorkerRunning = hasPendingBackgroundPrompts;
						}

						// Receives null on success. Success releases direct dependents and queues
						// the result for application; failure queues the exception, drops any
						// pause bookkeeping and cancels the token. Both outcomes return the
						// entity's limitation slots, remove it from currentlyExecuting and wake
						// the loop and the finally block.
						void OnExecutionFinished(Exception exception) {
							lock (loopLock) {
								var parent = entityToTable[current];
								var parentTopEntity = topTreeEntities[parent];
								// True when the table's top tree entity is among this entity's
								// transitive dependents.
								bool forTopEntity = entityToAllDependents[current].Contains(parentTopEntity);
								if (exception != null) {
									// Picks the first inner exception that is not a
									// CanceledException, falling back to the first one; example:
									// inner exceptions [canceled, I/O error] yield the I/O error,
									// while [canceled] yields the cancellation.
									if (exception is AggregateException aggregateException) {
										var innerExceptions = aggregateException.Flatten().InnerExceptions;
										// get the base exception
										exception = innerExceptions[0];

										foreach (var innerException in innerExceptions) {
											// bail out if we find the first non cancel exception
											if (!ExceptionHelper.IsOfType(typeof(CanceledException), innerException, true)) {
												exception = innerException;
												break;
											}
										}
									}
									// For a broken table a feeding entity's failure is reported as
									// LoadEmptyDataException; if CancelBrokenTables had cancelled
									// this entity, the last of those to finish releases the top
									// entity's dependents.
									if (loadSettings.BrokenTables.Contains(parent) && forTopEntity) {
										if (cancellingEntities.Contains(current)) {
											// Example: three cancelled feeders set the count to 3,
											// and the third completion brings it to 0.
											if (--emptyTopEntitiesToCancelCount[parentTopEntity] == 0)
												ReleaseDependents(parentTopEntity);
											cancellingEntities.Remove(current);
										}
										exception = new LoadEmptyDataException();
									}
									toPostProcessWithExceptions.Add(new Tuple<LoadableEntity, Exception>(current, exception));
									// if the entity was in the paused collection it is of course removed
									if (pausedEntitiesToTokens.ContainsKey(current))
										RemovePausedEntity(current);
									// The failed entity's token is canceled after its pause
									// entries are gone.
									currentlyExecuting[current].Cancel();
								} else {
									// Dependents are released before the result is applied; a
									// result that feeds a broken table's top entity is not queued.
									ReleaseDependents(current);
									if (!loadSettings.BrokenTables.Contains(parent) || !forTopEntity)
										toPostProcess.Add(current);
								}
								// Runs for both outcomes to return the entity's limitation slots
								// and possibly move paused entities to ready to resume.
								OnEntityStoppedExecuting(current);

								// Removing the entry lets the finally block's wait end once the
								// last entity reports.
								currentlyExecuting.Remove(current);

								Monitor.PulseAll(loopLock);
							}
						}
					}

					//Await work to do
					lock (loopLock) {
						// With an empty queue, first waits until a slot frees or a prompt arrives.
						if (readyToExecute.Count == 0) {
							while (!IsParallelWorkerAvailable() && !hasPendingBackgroundPrompts) {
								Monitor.Wait(loopLock);
							}

							// We have NO more new tasks but are waiting for non-paused threads.
							while (currentlyExecuting.Count - pausedEntitiesToTokens.Count > 0 &&
								readyToExecute.Count == 0 && toPostProcessWithExceptions.Count == 0 && !hasPendingBackgroundPrompts) {
								// With a paused entity pending a retry, waits only until its retry
								// time so the inner loop can resume it; example: paused 2 s ago
								// with a 5000 ms timeout waits about 3 s, and a timed out wait or
								// an already passed time leaves this loop.
								if (readyToResumeEntities.Count > 0) {
									var entity = readyToResumeEntities.Min;
									int retryTimeout = int.MaxValue;
									foreach (Limitation limitation in entityToLimitations[entity][pausedEntitiesToTokens[entity].Reason]) {
										if (limitation.RetryTimeOut < retryTimeout)
											retryTimeout = limitation.RetryTimeOut;
									}
									DateTime resumeTime = entityToLastAttemptTime[entity].AddMilliseconds(retryTimeout);
									DateTime now = DateTime.Now;
									if (now >= resumeTime)
										break;

									if (!Monitor.Wait(loopLock, resumeTime - now))
										break;
								} else {
									Monitor.Wait(loopLock);
								}
							}

							if (readyToExecute.Count == 0 && toPostProcessWithExceptions.Count == 0 && hasPendingBackgroundPrompts == false && pausedEntitiesToTokens.Count == 0) {
								//This time we are really done (no scheduled work or paused work).
								break;
							}
						} else {
							// Atleast one new pending.
							while (!IsParallelWorkerAvailable() && !hasPendingBackgroundPrompts) {
								Monitor.Wait(loopLock);
							}
						}

						// Feeds the inner loop condition for the next pass.
						isParallelWorkerRunning = IsParallelWorkerAvailable();
						isPromptWorkerRunning = hasPendingBackgroundPrompts;
						//Replay the flow logic above
					}
				}

				// Handles any failures still queued when the loop ended.
				foreach (var promptRequest in HandleExecutionExceptions()) {
					yield return promptRequest;
				}

				// Applies results that finished after the last start, so the post-load steps below
				// see every table loaded.
				ApplyResultOfCurrentLoad();
				dataManager.HandleOnDemandsRequiringRebuild();

				// Runs the actions returned by LogAndSynchronizeConnectionsWithLibraryBeforeLoad.
				foreach (Action action in handledDataSharingRoutinesBuildReport) {
					action();
				}

				foreach (var promptRequest in dataManager.HandleDataFunctionsAfterLoad(loadSettings)) {
					yield return promptRequest;
				}

				foreach (var promptRequest in dataManager.InitializeOnDemandAfterLoad(loadSettings)) {
					yield return promptRequest;
				}

				// Consistency checks run after data functions and on-demand initialization,
				// relations first.
				dataManager.Relations.EnsureConsistency();

				dataManager.Tables.EnsureConsistency();
				dataManager.Markings.EnsureConsistency();
				dataManager.Properties.EnsureConsistency();

				// Could be an expensive operation depending on how many columns need renaming.
				dataManager.Tables.RenameColumnsUsingReservedNames();
			} finally {
				// Ends the async prompt scope before waiting on workers.
				asyncPromptScope.Dispose();

				lock (loopLock) {
					// Reached on normal completion, on exceptions and when the iterator is
					// disposed early; cancels every still running entity, paused ones included,
					// and waits for each to report through OnExecutionFinished.
					foreach (KeyValuePair<LoadableEntity, LoadableEntityBusyToken> executingEntry in currentlyExecuting) {
						executingEntry.Key.Cancel();
					}
					while (currentlyExecuting.Count > 0) {
						// We need to wait for ongoing threads if any before disposing any tables.
						Monitor.Wait(loopLock);
					}
				}

				// we need to wait with the disposal of the entities until we are sure that no other thread is operating on it.
				toDispose.Dispose();

				// Finish all progress that we have already started.
				foreach (var pair in tableProgresses) {
					MonitorableProgress progress = pair.Value;
					if (progress.IsRunning) {
						progress.ExplicitlySetFinished();
					}
				}

				// Disposes the last snapshot pair; earlier pairs were disposed by UpdateSnapshots.
				currentDataManagerSnapshot?.Dispose();
				currentDataPropertyRegistrySnapshot?.Dispose();
			}

			// Disposes each old snapshot before creating its successor; the registry snapshot is
			// cloned from the new transaction snapshot, so the two stay in step.
			void UpdateSnapshots() {
				currentDataManagerSnapshot?.Dispose();
				currentDataManagerSnapshot = Snapshot<DataManager>.CreateTransactionSnapshot(dataManager);
				currentDataPropertyRegistrySnapshot?.Dispose();
				currentDataPropertyRegistrySnapshot = DataPropertyRegistrySnapshot.CreateFromSnapshotClone(currentDataManagerSnapshot);
			}

			// Removes the entity from readyToResumeEntities before removing its attempt time,
			// because that set's comparer reads the time to find the entity.
			void RemovePausedEntity(LoadableEntity entity) {
				pausedEntities.Remove(entity);
				pausedEntitiesToTokens.Remove(entity);
				readyToResumeEntities.Remove(entity);
				entityToLastAttemptTime.Remove(entity);
			}

			// Gives the broken tables empty data and cancels or drops the entities that feed their top entity.
			void CancelBrokenTables(HashSet<DataTable> newlyBrokenTables) {
				// Called before any entity starts or under loopLock. Example: a broken table whose
				// entities A (executing) and B (queued) both feed the top entity cancels A with
				// count 1, drops and disposes B, and releases the top entity's dependents only
				// when A reports.
				foreach (DataTable brokenTable in newlyBrokenTables) {
					var topEntity = topTreeEntities[brokenTable];
					// The top entity receives empty data instead of loading, and is marked
					// canceled only if it never started.
					topEntity.AssignEmptyData(loadInfo);
					topEntity.ForceColumnsRuntimeProperty();
					if (notExecuted.Contains(topEntity)) {
						topEntity.ExplicitlySetCanceled();
					}

					uint cancellingCount = 0;
					foreach (LoadableEntity entity in tableToEntities[brokenTable]) {
						if (entityToAllDependents[entity].Contains(topEntity)) {
							// Running feeders are cancelled and counted; the others lose any
							// queued result, leave the queue and are disposed.
							if (currentlyExecuting.TryGetValue(entity, out _)) {
								entity.Cancel();
								cancellingCount++;
								cancellingEntities.Add(entity);
							} else {
								toPostProcess.Remove(entity);
								readyToExecute.Remove(entity);
								if (notExecuted.Contains(entity)) {
									entity.ExplicitlySetCanceled();
								}
								entity.Dispose();
							}
						}
					}

					// Taken off the queue so the empty top entity never executes; its dependents
					// are released now or by the last cancelled feeder in OnExecutionFinished.
					readyToExecute.Remove(topEntity);
					if (cancellingCount > 0) {
						emptyTopEntitiesToCancelCount.Add(topEntity, cancellingCount);
					} else {
						ReleaseDependents(topEntity);
					}
				}
			}

			// Prompts for the tables whose loading failed and marks them as broken.
			IEnumerable<PromptRequest> HandleExecutionExceptions() {
				// Failures are copied and cleared under the lock, then prompted for outside it
				// with cloned settings, so callbacks can keep running while the user is asked.
				List<Tuple<LoadableEntity, Exception>> failures;
				DataLoadSettings currentLoadSettings;
				lock (loopLock) {
					currentLoadSettings = loadSettings.Clone();
					failures = new List<Tuple<LoadableEntity, Exception>>(toPostProcessWithExceptions);
					toPostProcessWithExceptions.Clear();
				}

				var newlyBrokenTables = new HashSet<DataTable>();
				var previouslyBrokenTables = new HashSet<DataTable>(currentLoadSettings.BrokenTables);
				foreach (var failure in failures) {
					LoadableEntity entity = failure.Item1;
					DataTable table = entityToTable[entity];
					// Only a DataException from an entity feeding the table's top entity, or from
					// the top entity itself, becomes a prompt; any other failure ends the load
					// with TargetInvocationException.
					if (ExceptionHelper.Unwrap(failure.Item2) is DataException dataException) {
						if (entityToAllDependents[entity].Contains(topTreeEntities[table]) || entity == topTreeEntities[table]) {
							// HandlePromptException throws on cancellation or when empty loading
							// is not allowed; a null result means the table was already broken or
							// was just marked broken by a LoadEmptyDataException.
							FailedToOpenDataTableModel failedToOpenModel = HandlePromptException(dataException, currentLoadSettings, table);
							if (failedToOpenModel != null) {
								foreach (var pr in HandleFailedToOpen(failedToOpenModel, currentLoadSettings, table)) {
									yield return pr;
								}
								newlyBrokenTables.Add(table);
								continue;
							}

							// A table broken before this pass already went through
							// CancelBrokenTables, so only the failed entity is disposed.
							if (previouslyBrokenTables.Contains(table)) {
								entity.Dispose();
								continue;
							}

							newlyBrokenTables.Add(table);
							continue;
						}
					}

					throw new TargetInvocationException(failure.Item2);
				}

				// Merges the choices into the shared settings and empties the newly broken tables
				// under the lock, because callbacks read BrokenTables.
				lock (loopLock) {
					loadSettings.BrokenTables.AddRange(currentLoadSettings.BrokenTables);
					loadSettings.LoadAllTablesWithErrorsEmpty |= currentLoadSettings.LoadAllTablesWithErrorsEmpty;
					CancelBrokenTables(newlyBrokenTables);
				}
			}

			// Entities are copied out under the lock so callbacks can keep adding while results
			// are applied on this thread.
			void ApplyResultOfCurrentLoad() {
				var finishedEntities = new List<LoadableEntity>();
				lock (loopLock) {
					finishedEntities.AddRange(toPostProcess);
					toPostProcess.Clear();
				}
				foreach (LoadableEntity entity in finishedEntities) {
					entity.ApplyResult(dataManager);
					entity.ForceColumnsRuntimeProperty();
				}
			}

			// Moves the direct dependents whose inputs are all finished to the ready to execute collection.
			void ReleaseDependents(LoadableEntity finishedEntity) {
				// Dependents that feed a broken table's top entity are skipped and never become
				// ready. Example: dependent D with inputs {A, B}: A finishing leaves {B}, and B
				// finishing empties the set and queues D.
				foreach (LoadableEntity dependent in entityToDirectDependents[finishedEntity]) {
					DataTable table = entityToTable[dependent];
					bool forTopEntity = entityToAllDependents[dependent].Contains(topTreeEntities[table]);
					if (!loadSettings.BrokenTables.Contains(table) || !forTopEntity) {
						entityToUnfinishedDirectInputs[dependent].Remove(finishedEntity);
						if (entityToUnfinishedDirectInputs[dependent].Count == 0) {
							readyToExecute.Add(dependent);
						}
					}
				}
			}

			// Paused entities hold no slot. Example: maxParallelCount 4 with six running, three of
			// them paused, counts 3 busy, so a slot is free.
			bool IsParallelWorkerAvailable() {
				return currentlyExecuting.Count - pausedEntitiesToTokens.Count < maxParallelCount;
			}

			// Releases the limitations held by the entity and moves paused entities that now fit to the ready to resume set.
			void OnEntityStoppedExecuting(LoadableEntity noLongerExecutingEntity) {
				// Decrements every limitation the entity holds under any reason, then checks
				// paused entities in set order, adding each fitting one to tentative counts so two
				// paused entities cannot claim the same freed slot. Example: limit 2 and count
				// dropping from 2 to 1; the first fitting entity raises the tentative count to 2
				// and the next stays paused.
				if (entityToLimitations.TryGetValue(noLongerExecutingEntity, out var reasonToLimitations)) {
					var toResume = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
					var limitationCounts = new Dictionary<Limitation, int>(ReferenceEqualityComparer<Limitation>.Default);
					foreach (var pair in reasonToLimitations) {
						foreach (Limitation limitation in pair.Value) {
							limitation.CurrentlyExecutingCount--;
							limitationCounts.Add(limitation, limitation.CurrentlyExecutingCount);
						}
					}

					foreach (LoadableEntity pausedEntity in pausedEntities) {
						HashSet<Limitation> limitations = entityToLimitations[pausedEntity][pausedEntitiesToTokens[pausedEntity].Reason];
						bool canResume = true;
						foreach (Limitation limitation in limitations) {
							if (!limitationCounts.TryGetValue(limitation, out int count)) {
								count = limitation.CurrentlyExecutingCount;
								limitationCounts.Add(limitation, count);
							}
							if (count >= limitation.MaxConcurrentCount) {
								canResume = false;
								break;
							}
						}
						if (canResume) {
							toResume.Add(pausedEntity);
							foreach (Limitation limitation in limitations) {
								if (!limitationCounts.ContainsKey(limitation)) {
									limitationCounts.Add(limitation, limitation.CurrentlyExecutingCount);
								}
								limitationCounts[limitation]++;
							}
						}
					}

					pausedEntities.RemoveWhere(toResume.Contains);
					readyToResumeEntities.AddRange(toResume);
				}
			}

			// Takes the limitations for the entity and moves ready to resume entities that no longer fit back to the paused set.
			void OnEntityStartedExecuting(LoadableEntity newExecutingEntity) {
				// Increments every limitation the entity holds, then moves each ready to resume
				// entity that no longer fits back to pausedEntities, lowering the tentative counts
				// of its limitations for the entities checked after it.
				if (entityToLimitations.TryGetValue(newExecutingEntity, out var reasonToLimitations)) {
					var toPause = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
					var limitationCounts = new Dictionary<Limitation, int>(ReferenceEqualityComparer<Limitation>.Default);
					foreach (var pair in reasonToLimitations) {
						foreach (Limitation limitation in pair.Value) {
							limitation.CurrentlyExecutingCount++;
							limitationCounts.Add(limitation, limitation.CurrentlyExecutingCount);
						}
					}

					foreach (LoadableEntity resumableEntity in readyToResumeEntities) {
						HashSet<Limitation> limitations = entityToLimitations[resumableEntity][pausedEntitiesToTokens[resumableEntity].Reason];
						bool canResume = true;
						foreach (Limitation limitation in limitations) {
							if (!limitationCounts.TryGetValue(limitation, out int count)) {
								count = limitation.CurrentlyExecutingCount;
								limitationCounts.Add(limitation, count);
							}
							if (count >= limitation.MaxConcurrentCount) {
								canResume = false;
								break;
							}
						}
						if (!canResume) {
							toPause.Add(resumableEntity);
							foreach (Limitation limitation in limitations) {
								if (!limitationCounts.ContainsKey(limitation)) {
									limitationCounts.Add(limitation, limitation.CurrentlyExecutingCount);
								}
								limitationCounts[limitation]--;
							}
						}
					}

					readyToResumeEntities.RemoveWhere(toPause.Contains);
					pausedEntities.AddRange(toPause);
				}
			}
		}

		/// <summary>
		/// Each entity registers the data sources it uses through InitLimitations. One limitation
		/// per returned source caps its entities at MaxConnections, and one shared limitation with
		/// a cap of 1 covers every entity using any source under the server busy reason. If loading
		/// the source elements fails, only the shared limitation is built.
		/// </summary>
		private static void BuildLimitations(IEnumerable<LoadableEntity> sortedEntities, DataManager dataManager, out Dictionary<LoadableEntity, Dictionary<LoadableEntityLimitationReason, HashSet<Limitation>>> entityToLimitations) {
			entityToLimitations = new Dictionary<LoadableEntity, Dictionary<LoadableEntityLimitationReason, HashSet<Limitation>>>(ReferenceEqualityComparer<LoadableEntity>.Default);

			var dataSourceToEntities = new Dictionary<Guid, HashSet<LoadableEntity>>();
			var directoriesUsed = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
			var directoryToLimitation = new Dictionary<Guid, Tuple<int, HashSet<LoadableEntity>>>();

			foreach (LoadableEntity entity in sortedEntities) {
				entity.InitLimitations(dataSourceToEntities);
			}

			foreach (var pair in dataSourceToEntities) {
				directoriesUsed.AddRange(pair.Value);
			}

			if (dataSourceToEntities.Count > 0) {
				IList<InformationModelElement> dataSources;
				try {
					if (FeatureToggles.DebugDataSourcesMockInformationServices) {
						dataSources = dataManager.Context.GetService<InformationServicesMock>().LoadElements(new List<Guid>(dataSourceToEntities.Keys));
					} else {
						dataSources = dataManager.Context.GetService<InternalInformationModelManager>().LoadElements(new List<Guid>(dataSourceToEntities.Keys));
					}
				} catch (InformationModelException) {
					// forgetting about limitations
					dataSources = new List<InformationModelElement>();
				}

				// Cast throws if a returned element is not a DataSourceInformationElement.
				foreach (DataSourceInformationElement dataSource in dataSources.Cast<DataSourceInformationElement>()) {
					int maxConnections = dataSource.MaxConnections;

					// Example: MaxConnections 0 becomes int.MaxValue, so that source never holds
					// anyone back, while 3 allows three entities at once.
					if (maxConnections == 0) {
						maxConnections = int.MaxValue;
					}
					directoryToLimitation.Add(dataSource.Id, new Tuple<int, HashSet<LoadableEntity>>(maxConnections, dataSourceToEntities[dataSource.Id]));
				}
			}

			foreach (var pair in directoryToLimitation) {
				var count = pair.Value.Item1;
				var entities = pair.Value.Item2;
				// One instance per source is shared by all its entities, so their counts add up in
				// the same object.
				var directoryLimitation = new Limitation(count, InternalInformationModelManager.Timeout);
				foreach (var entity in entities) {
					if (!entityToLimitations.TryGetValue(entity, out var reasonToLimitations)) {
						reasonToLimitations = new Dictionary<LoadableEntityLimitationReason, HashSet<Limitation>>();
						entityToLimitations.Add(entity, reasonToLimitations);
					}
					if (!reasonToLimitations.TryGetValue(LoadableEntityLimitationReason.InformationLinkDataSourceBusy, out var limitations)) {
						limitations = new HashSet<Limitation>(ReferenceEqualityComparer<Limitation>.Default);
						reasonToLimitations.Add(LoadableEntityLimitationReason.InformationLinkDataSourceBusy, limitations);
					}
					limitations.Add(directoryLimitation);
				}
			}

			// A single instance with a cap of 1 shared by every entity that uses a data source.
			var serializingLimitation = new Limitation(1, InternalInformationModelManager.Timeout);
			foreach (LoadableEntity entity in directoriesUsed) {
				if (!entityToLimitations.TryGetValue(entity, out var reasonToLimitations)) {
					reasonToLimitations = new Dictionary<LoadableEntityLimitationReason, HashSet<Limitation>>();
					entityToLimitations.Add(entity, reasonToLimitations);
				}
				if (!reasonToLimitations.TryGetValue(LoadableEntityLimitationReason.InformationLinkServerBusy, out var limitations)) {
					limitations = new HashSet<Limitation>(ReferenceEqualityComparer<Limitation>.Default);
					reasonToLimitations.Add(LoadableEntityLimitationReason.InformationLinkServerBusy, limitations);
				}
				limitations.Add(serializingLimitation);
			}
		}

		/// <summary>
		/// Per table, creates the tree entity (embedded or linked), entities for the remaining
		/// columns and a finalizer and records them per table. It then wires inputs, sorts
		/// topologically and derives the dependent maps with a reverse pass.
		/// </summary>
		private static void BuildLoadableEntities(
			DisposableCollection toDispose,
			DataManager dataManager,
			out List<LoadableEntity> sortedEntities,
			out Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToAllDependents,
			out Dictionary<LoadableEntity, DataTable> entityToTable,
			out Dictionary<DataTable, HashSet<LoadableEntity>> tableToEntities,
			out Dictionary<DataTable, MonitorableProgress> tableProgresses,

			// direct inputs everywhere, idea is for cancel minimal runtime impact.
			out Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToDirectDependents,
			out Dictionary<LoadableEntity, HashSet<LoadableEntity>> entityToUnfinishedDirectInputs,
			out Dictionary<DataTable, LoadableEntity.TreeProducerLoadableEntity> topTreeEntities,
			out AsyncLoadInfo loadInfo) {

			CxxSession cxxSession = dataManager.Context.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
			IPendingViewRequestsTrackerService pendingViewRequestsTrackerService = dataManager.Context.GetService<IPendingViewRequestsTrackerService>();
			LicenseManager licenseManager = dataManager.Context.GetService<LicenseManager>();

			var parentOfMonitorableProgress = ProgressService.CurrentProgress as MonitorableProgress;

			// Create a list of entities to take care of.
			sortedEntities = new List<LoadableEntity>();

			tableProgresses = new Dictionary<DataTable, MonitorableProgress>();
			tableToEntities = new Dictionary<DataTable, HashSet<LoadableEntity>>();
			entityToTable = new Dictionary<LoadableEntity, DataTable>();

			topTreeEntities = new Dictionary<DataTable, LoadableEntity.TreeProducerLoadableEntity>();

			var columnProducersToCapsuleInputs = new Dictionary<IDependentComponent, LoadableEntity>(ReferenceEqualityComparer<IDependentComponent>.Default);
			var tableToLoadableEntity = new Dictionary<DataTable, LoadableEntity>(ReferenceEqualityComparer<DataTable>.Default);

			bool didValidateLicense = false;
			foreach (var table in dataManager.Tables) {
				table.PurgeRedundantProducers();

				// A per-table progress exists only when the current progress is monitorable;
				// otherwise entities receive null.
				MonitorableProgress tableProgress = parentOfMonitorableProgress?.CreateChild(table.Name, true);
				if (tableProgress != null)
					tableProgresses.Add(table, tableProgress);

				var primaryKeyConstructor = new LoadableEntity.PrimaryKeyConstructor(table.GetAndClearPrimaryKeyColumnsFromDataPool());

				LoadableEntity treeLoadableEntity;
				// Calculated tables are never treated as embedded, even when they embed all source
				// data.
				var isEmbedded = table.EmbedAllSourceData() && table.TableType != DataTableType.Calculated;
				var capsulesForTable = new List<LoadableEntity>();
				try {
					if (isEmbedded) {
						topTreeEntities.Add(table, LoadableEntity.CreateForEmbeddedDataTable(table, capsulesForTable, out treeLoadableEntity));
					} else {
						// The linked data license is checked once, before the first linked table.
						if (!didValidateLicense) {
							DataTable.ValidateOpenLinkedDataLicense(licenseManager);
							didValidateLicense = true;
						}
						topTreeEntities.Add(table, LoadableEntity.CreateForLinkedDataTable(
							table, capsulesForTable, tableProgress, cxxSession, globalMethodRegistry, pendingViewRequestsTrackerService,
							columnProducersToCapsuleInputs, primaryKeyConstructor, out treeLoadableEntity));
					}
					tableToLoadableEntity.Add(table, treeLoadableEntity);

					LoadableEntity.CreateForNonTreeColumns(table, tableProgress, treeLoadableEntity,
						capsulesForTable, columnProducersToCapsuleInputs, primaryKeyConstructor, isEmbedded);

					LoadableEntity tableFinalizer = LoadableEntity.CreateTableFinalizer(table, tableProgress, primaryKeyConstructor);
					capsulesForTable.Add(tableFinalizer);
				} finally {
					toDispose.AddRange(capsulesForTable);
				}

				sortedEntities.AddRange(capsulesForTable);
				tableToEntities.Add(table, new HashSet<LoadableEntity>(capsulesForTable));
				foreach (var capsule in capsulesForTable) {
					entityToTable.Add(capsule, table);
				}
				// Set only after the table's entities were built without throwing.
				table.Refreshing = true;
			}

			//Set up dependencies
			foreach (LoadableEntity le in sortedEntities) {
				// Inputs are resolved after all tables' entities exist, since producers and tables
				// of other tables are looked up.
				le.InitDependencies(columnProducersToCapsuleInputs, entityToTable, tableToLoadableEntity);
			}

			// Inputs precede their dependents in the result; a cycle throws instead of loading.
			if (!TopologicalSort.SortTopologically(sortedEntities, le => le.Inputs, out sortedEntities)) {
				//The sorting algorithm should not find cyclic dependency
				throw ExceptionHelper.InvalidOperation("Cyclic dependency found");
			}

			// This is used to read the data and build columns
			entityToAllDependents = new Dictionary<LoadableEntity, HashSet<LoadableEntity>>(ReferenceEqualityComparer<LoadableEntity>.Default);

			//Map dependents and direct dependents will is also used for cancelation later
			entityToDirectDependents = new Dictionary<LoadableEntity, HashSet<LoadableEntity>>(ReferenceEqualityComparer<LoadableEntity>.Default);

			// This is used to evaluate if we are done and ready to do next wave or finish with remaining post processing.
			entityToUnfinishedDirectInputs = new Dictionary<LoadableEntity, HashSet<LoadableEntity>>(ReferenceEqualityComparer<LoadableEntity>.Default);

			// Init dependencies, i.e what each entity is dependent upon, for this group. We have to use the sorting alg else data hangs.
			for (int i = sortedEntities.Count - 1; i > -1; i--) {
				// Walking from last to first handles every dependent before its inputs, so its
				// transitive set is complete when merged into its inputs. Example: order A, B, C
				// with C depending on B and B on A: C gives B {C}, then B gives A {B, C}.
				LoadableEntity directDependent = sortedEntities[i];

				if (!entityToAllDependents.TryGetValue(directDependent, out var dependents)) {
					dependents = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
					entityToAllDependents.Add(directDependent, dependents);
				}

				if (!entityToDirectDependents.ContainsKey(directDependent)) {
					entityToDirectDependents.Add(directDependent, new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default));
				}

				// Starts with all direct inputs; ReleaseDependents removes them as they finish.
				entityToUnfinishedDirectInputs.Add(directDependent, new HashSet<LoadableEntity>(directDependent.Inputs, ReferenceEqualityComparer<LoadableEntity>.Default));
				foreach (LoadableEntity dependency in directDependent.Inputs) {
					if (!entityToAllDependents.TryGetValue(dependency, out var inputDependents)) {
						inputDependents = new HashSet<LoadableEntity>(ReferenceEqualityComparer<LoadableEntity>.Default);
						entityToAllDependents.Add(dependency, inputDependents);
					}
					if (!entityToDirectDependents.TryGetValue(dependency, out var inputDirectDependents)) {
						inputDirectDependents = new HashSet<LoadableEntity>();
						entityToDirectDependents.Add(dependency, inputDirectDependents);
					}

					inputDependents.Add(directDependent);
					inputDependents.AddRange(dependents);

					inputDirectDependents.Add(directDependent);
				}
			}

			// Shares the entity-to-table map with the running entities.
			loadInfo = new AsyncLoadInfo(entityToTable);
		}

		#region Public interface

		/// <summary>
		/// Indicates whether parallel loading can be done.
		/// </summary>
		internal static bool IsLoadingInParallelEnabled(DataManager dataManager) {

			// One can explicitly disable this feature.
			if (!FeatureToggles.ParallelDataLoadingOnDocumentLoad)
				return false;

			// Checks run in order: feature toggle, document compatibility, then two preferences;
			// the first one that disables parallel loading returns false.
			var documentCompatibility = dataManager.Context.GetService<IDocumentCompatibility>();
			if (documentCompatibility.UseLegacySerialDataLoading) {
				Logger.Debug("Parallel data loading has been turned off for this specific analysis.");
				return false;
			}

			var importSettingsPreferences = dataManager.Context.GetService<PreferenceManager>().GetPreference<DataImportSettingsPreferences>();
			if (importSettingsPreferences.ForceSerialDocumentDataLoading) {
				Logger.Debug("Parallel data loading has been turned off due preference ForceSerialDocumentDataLoading being set to true.");
				return false;
			}

			if (!importSettingsPreferences.LoadDocumentDataInParallel) {
				Logger.Debug("Parallel data loading has been turned off due preference LoadDocumentDataInParallel being set to false.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Indicates whether parallel loading should be used or if we should fall back to serial loading.
		/// </summary>
		internal static bool ShouldLoadInParallel(DataManager dataManager) {
			// Beyond the enabled checks, any table with a data sharing strategy or any custom
			// calculation makes loading serial, and the user receives an information notification
			// listing those tables or calculations.
			if (!IsLoadingInParallelEnabled(dataManager))
				return false;

			var notificationService = dataManager.Context.GetService<NotificationService>();

			// Is there any data sharing routines used?
			var tablesWithSharing = new List<DataTable>();

			foreach (var table in dataManager.Tables) {
				// Every strategy other than NeverShareData counts as sharing.
				if (table.UpdateSchedule.Strategy != DataSharingStrategy.NeverShareData) {
					tablesWithSharing.Add(table);
				}
			}

			if (tablesWithSharing.Count > 0) {
				var tableNames = new StringBuilder();
				tableNames.AppendLine();
				foreach (DataTable tableWithSharing in tablesWithSharing) {
					tableNames.AppendLine("'" + tableWithSharing.Name + "'");
				}
				Logger.Debug("Data will not be loaded in parallel because the analysis uses data sharing routines.");
				notificationService.AddInformationNotification(Properties.Resources.NoParallelLoadDueToSharingRoutines, Properties.Resources.NoParallelLoadDueToSharingRoutinesSummary,
					Localization.Format(Properties.Resources.NoParallelLoadDueToSharingRoutinesDetails, tableNames.ToString()));
				return false;
			}

			// Is there any custom calculations used?
			var customCalculationsUsed = new HashSet<Calculation>(ReferenceEqualityComparer<Calculation>.Default);

			foreach (DataTable dataTable in dataManager.Tables) {
				// Producers of frozen children are excluded; the set keeps a calculation used by
				// several producers only once.
				foreach (DataColumnProducer producer in dataTable.AllProducersExcludingFrozenChildren) {
					if ((producer is CalculationColumnProducer calcProducer) && (calcProducer.Calculation.IsCustom)) {
						customCalculationsUsed.Add(calcProducer.Calculation);
					}
				}
			}

			if (customCalculationsUsed.Count > 0) {
				var customCalculations = new StringBuilder(Properties.Resources.NoParallelLoadDueToCustomCalculationsDetails);
				customCalculations.AppendLine();
				foreach (var customCalculation in customCalculationsUsed) {
					customCalculations.AppendLine(Localization.Format(
						Properties.Resources.NoParallelLoadDueToCustomCalculationsDetailsItem,
						customCalculation.Name, customCalculation.GetType().FullName));
				}
				Logger.Debug("Data will not be loaded in parallel because the analysis contains custom calculations.");
				notificationService.AddInformationNotification(Properties.Resources.NoParallelLoadDueToCustomCalculations,
					Properties.Resources.NoParallelLoadDueToCustomCalculationsSummary, customCalculations.ToString());
				return false;
			}

			return true;
		}
		#endregion Public interface

		#region Prompting mechanisms

		/// <summary>
		/// Perform the initial prompting phase.
		/// </summary>
		/// <returns>List of prompts that will need later user attention.</returns>
		private static IEnumerable<PromptRequest> PerformInitialPrompting(List<LoadableEntity> sortedEntities,
			DataLoadSettings loadSettings, Dictionary<LoadableEntity, DataTable> entityToTable) {

			//Iterate over entities, allow each one to prompt the user if needed, so the tables
			//can be loaded without user attention.
			foreach (var entity in sortedEntities) {
				// Skips tables already broken, including those marked broken by earlier entities
				// in this same pass.
				if (loadSettings.BrokenTables.Contains(entityToTable[entity]))
					continue;

				IEnumerator<PromptRequest> subpromptRequests = null;
				FailedToOpenDataTableModel failedToOpenModel = null;
				// A DataException may come from creating the request sequence or from any
				// MoveNext; both go through HandlePromptException, and a null result ends
				// prompting for this entity.
				try {
					var promptRequest = entity.GetPromptRequests(loadSettings);
					subpromptRequests = promptRequest.GetEnumerator();
				} catch (DataException e) {
					failedToOpenModel = HandlePromptException(e, loadSettings, entityToTable[entity]);
					if (failedToOpenModel == null)
						continue;
				}

				if (failedToOpenModel != null) {
					foreach (var pr in HandleFailedToOpen(failedToOpenModel, loadSettings, entityToTable[entity])) {
						yield return pr;
					}
					continue;
				}

				// MoveNext and Current sit inside the try because yield return cannot appear in a
				// try block that has a catch; the yields come after it.
				using (subpromptRequests) {
					while (true) {
						PromptRequest subpromptRequest = null;
						try {
							if (!subpromptRequests.MoveNext())
								break;

							subpromptRequest = subpromptRequests.Current;
						} catch (DataException e) {
							failedToOpenModel = HandlePromptException(e, loadSettings, entityToTable[entity]);
							if (failedToOpenModel == null)
								break;
						}

						if (failedToOpenModel != null) {
							foreach (var pr in HandleFailedToOpen(failedToOpenModel, loadSettings, entityToTable[entity])) {
								yield return pr;
							}
							break;
						}
						yield return subpromptRequest;
					}
				}
			}
		}

		/// <summary>
		/// Unwraps nested ImportExceptions to the innermost cause. Cancellation is rethrown,
		/// LoadEmptyDataException marks the table broken, and a model to prompt with is returned
		/// only when empty loading is allowed and the table is not yet broken. Example:
		/// ImportException wrapping ImportException wrapping an I/O error unwraps to the I/O error.
		/// </summary>
		private static FailedToOpenDataTableModel HandlePromptException(DataException e, DataLoadSettings loadSettings, DataTable dataTable) {
			// Unwrap ImportExceptions
			ImportException importException = e as ImportException;
			Exception innermostException = importException != null ? null : e;
			while (importException != null) {
				innermostException = importException.InnerException;
				importException = innermostException as ImportException;
			}

			if (innermostException is CanceledException) {
				throw innermostException;
			}
			if (innermostException is LoadEmptyDataException) {
				loadSettings.BrokenTables.Add(dataTable);
				return null;
			}
			if (!loadSettings.CanLoadEmpty)
				throw e;

			if (loadSettings.BrokenTables.Contains(dataTable)) {
				Logger.Warn("Exception for table '" + dataTable.Name + "' where the user already has selected to load empty data.", e);
				return null;
			} else {
				Logger.Warn("Prompting for failed to open table '" + dataTable.Name + "'.", e);
				return new FailedToOpenDataTableModel(dataTable.Name, ExceptionHelper.GetErrorDialogStyleExceptionText(e));
			}
		}

		/// <summary>
		/// Unless all failing tables are already set to load empty, yields one prompt and reads its
		/// answer after the caller resumes the iterator; a default result or declining empty data
		/// cancels the whole load. Every path that does not throw marks the table broken.
		/// </summary>
		private static IEnumerable<PromptRequest> HandleFailedToOpen(FailedToOpenDataTableModel failedToOpenModel, DataLoadSettings loadSettings, DataTable dataTable) {
			if (loadSettings.LoadAllTablesWithErrorsEmpty == false) {
				var failedToOpenModelPromptRequest = new PromptRequest(failedToOpenModel);
				yield return failedToOpenModelPromptRequest;

				if (failedToOpenModelPromptRequest.PromptResult == default(PromptResult) || failedToOpenModel.OpenEmptyData == false)
					throw new ProgressCanceledException();

				if (failedToOpenModel.DoSameForAll)
					loadSettings.LoadAllTablesWithErrorsEmpty = true;
			}
			loadSettings.BrokenTables.Add(dataTable);
		}
		#endregion Prompting mechanisms
	}
}
