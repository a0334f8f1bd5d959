/*
 * Tracks the current generation number and the list of live snapshot documents, appended in
 * ascending generation order. It creates at most one snapshot per generation, caching it until
 * StepGeneration. It routes orphaned runtime property values to the newest surviving snapshot old
 * enough to see them. After Dispose, the master snapshot and the three service registries are
 * released only once no snapshots and no thread-safe event managers remain. Whoever makes that
 * condition true, whether Dispose, Remove or DecThreadSafeEventManagerCounter, performs the
 * release. Changes to the list pulse waiters whenever the count becomes one.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;

	internal class SnapshotDocumentManager
	{
		internal const int FirstGenerationNumber = 0;
		/// <summary>
		/// Equals the int.MaxValue that ValiditySpan uses for a span that is still open.
		/// </summary>
		internal const int IndefiniteGenerationNumber = int.MaxValue;

		private int currentGenerationNumber;
		private readonly List<SnapshotDocument> snapshotDocuments;
		private SnapshotDocument currentSnapshotDocument;
		private MasterSnapshotDocument masterSnapshotDocument;
		private bool disposed;
		/// <summary>
		/// Each thread-safe event manager counted here keeps the shared resources alive after
		/// Dispose.
		/// </summary>
		private int threadSafeEventManagerCount;

		private readonly GlobalServiceRegistry globalServiceRegistry;
		private readonly UserServiceRegistry userServiceRegistry;
		private readonly AnalysisServiceRegistry analysisServiceRegistry;

		private DisposeTracker disposeTracker;

		public SnapshotDocumentManager(int currentGenerationNumber, MasterSnapshotDocument masterSnapshotDocument, SnapshotDocument currentSnapshotDocument, IServiceProvider serviceProvider)
		{
			this.snapshotDocuments = new List<SnapshotDocument>();

			// A snapshot passed in is registered and becomes the cached current snapshot.
			if (currentSnapshotDocument != null)
			{
				snapshotDocuments.Add(currentSnapshotDocument);
				CorePerformanceCounters.DocumentModelFramework.SnapshotDocumentCreated();
			}

			this.currentGenerationNumber = currentGenerationNumber;
			this.disposed = false;
			this.threadSafeEventManagerCount = 0;

			this.masterSnapshotDocument = masterSnapshotDocument;
			this.currentSnapshotDocument = currentSnapshotDocument;

			this.globalServiceRegistry = serviceProvider.GetService<GlobalServiceRegistry>();
			// Each registry reference taken here is released once in ReleaseResources.
			this.globalServiceRegistry.IncreaseReferenceCount();

			this.userServiceRegistry = serviceProvider.GetService<UserServiceRegistry>();
			this.userServiceRegistry.IncreaseReferenceCount();

			this.analysisServiceRegistry = serviceProvider.GetService<AnalysisServiceRegistry>();
			this.analysisServiceRegistry.IncreaseReferenceCount();

			this.disposeTracker = DisposeTrackerLog<SnapshotDocumentManager>.CreateDisposeTracker();
		}

		#region internal methods
		internal int CurrentGenerationNumber
		{
			get
			{
				return this.currentGenerationNumber;
			}
		}

		internal SnapshotDocument CreateSnapshotDocument(Node node, CommandHistory commandHistory)
		{
			// Repeated calls in one generation return the cached snapshot, and node and
			// commandHistory are then not used.
			if (currentSnapshotDocument != null)
			{
				return currentSnapshotDocument;
			}

			Node root = node.GetRoot();

			SerializationContext serializationContext = new SerializationContext(null, null, null);
			DeserializationContext deserializationContext = new DeserializationContext(this.currentGenerationNumber);

			deserializationContext.State = PersistenceContextState.Snapshot;
			serializationContext.State = PersistenceContextState.Snapshot;

			System.Runtime.Serialization.StreamingContext SerializationStreamingContext = 
				new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Other, serializationContext);
			System.Runtime.Serialization.StreamingContext DeserializationStreamingContext =
				new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.Other, deserializationContext);

			// The snapshot is produced by serializing the root and deserializing it in snapshot
			// state, stamped with the current generation.
			Node rootSnapshotNode = root.NodeInternals.CreateSnapshot(SerializationStreamingContext, DeserializationStreamingContext);
			SnapshotDocument snapshot = new SnapshotDocument(commandHistory, this.currentGenerationNumber, (DocumentNode)rootSnapshotNode);

			lock (this)
			{
				// Appending keeps the list in generation order, because the generation only rises,
				// through StepGeneration.
				this.snapshotDocuments.Add(snapshot);
				if (snapshotDocuments.Count == 1)
				{
					// Wakes WaitUntilOnlyOneSnapshotGeneration when the list has just become one
					// entry.
					Monitor.PulseAll(this);
				}
			}

			CorePerformanceCounters.DocumentModelFramework.SnapshotDocumentCreated();

			this.currentSnapshotDocument = snapshot;
			return snapshot;
		}

		internal void StepGeneration()
		{
			this.currentGenerationNumber++;

			CorePerformanceCounters.DocumentModelFramework.DocumentGenerationStepped();

			// The manager releases its own reference only. The snapshot stays listed until its
			// last reference goes and it calls Remove.
			if (this.currentSnapshotDocument != null)
			{
				this.currentSnapshotDocument.DecreaseReferenceCount();
				this.currentSnapshotDocument = null;
			}
		}

		internal void Remove(SnapshotDocument snapshotDocument)
		{
			bool dispose;
			lock (this)
			{
				this.snapshotDocuments.Remove(snapshotDocument);
				if (this.snapshotDocuments.Count == 1)
				{
					Monitor.PulseAll(this);
				}

				// The release condition is evaluated under the lock, and ReleaseResources runs
				// outside it.
				dispose = this.disposed && this.snapshotDocuments.Count == 0 && this.threadSafeEventManagerCount == 0;
			}
			if (dispose)
			{
				this.ReleaseResources();
			}
			// The performance counter is decremented on every call, whether or not resources were
			// released.
			CorePerformanceCounters.DocumentModelFramework.SnapshotDocumentDisposed();
		}

		internal void DecThreadSafeEventManagerCounter()
		{
			bool dispose;
			lock (this)
			{
				this.threadSafeEventManagerCount--;
				dispose = this.disposed && this.snapshotDocuments.Count == 0 && this.threadSafeEventManagerCount == 0;
			}
			if (dispose)
			{
				this.ReleaseResources();
			}
		}

		internal void IncThreadSafeEventManagerCounter()
		{
			lock (this)
			{
				// New managers are refused once the manager is disposed and no snapshot remains,
				// even if other event managers are still counted.
				if (this.disposed && this.snapshotDocuments.Count == 0)
				{
					throw new InvalidOperationException("Attempt to create a thread safe event manager when the document and all snapshot have been disposed.");
				}
				this.threadSafeEventManagerCount++;
			}
		}
		#endregion

		#region test usage internal methods

		/// <summary>
		/// Blocks until exactly one snapshot is listed, relying on the PulseAll calls in
		/// CreateSnapshotDocument and Remove.
		/// </summary>
		internal void WaitUntilOnlyOneSnapshotGeneration()
		{
			lock (this)
			{
				while (snapshotDocuments.Count != 1)
				{
					Monitor.Wait(this);
				}
			}
		}

		internal bool HasOnlyOneSnaphotGeneration()
		{
			lock (this)
			{
				return snapshotDocuments.Count == 1;
			}
		}

		#endregion test usage internal methods

		#region private methods

		/// <summary>
		/// Walks from newest to oldest and returns the newest snapshot whose generation lies in
		/// [firstGeneration, lastGeneration]. With generations [2, 5, 9] and a span of 3..7, it
		/// skips 9 and returns 5. With a span of 6..8, 9 is skipped and 5 is below 6, so it returns
		/// null without looking further.
		/// </summary>
		private SnapshotDocument FindHighestSnapshotDocumentInGenerationSpan(int firstGeneration, int lastGeneration)
		{
			lock (this)
			{
				for (int snapshotDocumentIndex = snapshotDocuments.Count - 1; snapshotDocumentIndex >= 0; snapshotDocumentIndex--)
				{
					SnapshotDocument snapshotDocument = snapshotDocuments[snapshotDocumentIndex];
					int currentGeneration = snapshotDocument.Generation;
					if (currentGeneration < firstGeneration)
					{
						return null;
					}
					if (currentGeneration <= lastGeneration)
					{
						return snapshotDocument;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A false TakeOwnership means the candidate's count reached zero meanwhile. The search
		/// then retries on strictly older snapshots within the span, and the value is disposed if
		/// none is left.
		/// </summary>
		internal void AssignOwner(IRuntimePropertyValueBase runtimePropertyValue, int firstGeneration, int lastGeneration)
		{
			while (true)
			{
				SnapshotDocument snapshotDocument = this.FindHighestSnapshotDocumentInGenerationSpan(firstGeneration, lastGeneration);
				if (snapshotDocument == null)
				{
					runtimePropertyValue.Dispose();
					return;
				}

				if (snapshotDocument.TakeOwnership(firstGeneration, runtimePropertyValue))
				{
					return;
				}

				lastGeneration = snapshotDocument.Generation - 1;
			}
		}

		/// <summary>
		/// Searches from generation 0 up to just below the previous owner. Before each attempt,
		/// values whose first generation is newer than the candidate are disposed, since that
		/// snapshot cannot see them. With a previous owner at 9 and a candidate at 5, a value first
		/// valid at 7 is disposed.
		/// </summary>
		internal void AssignOwner(RuntimePropertyValueCollection runtimePropertyValues, int generationOfPreviousOwner)
		{
			int lastGeneration = generationOfPreviousOwner - 1;
			while (true)
			{
				SnapshotDocument snapshotDocument = this.FindHighestSnapshotDocumentInGenerationSpan(FirstGenerationNumber, lastGeneration);
				if (snapshotDocument == null)
				{
					runtimePropertyValues.DisposeAllRuntimePropertyValues();
					return;
				}

				int snapshotGeneration = snapshotDocument.Generation;
				runtimePropertyValues.DisposeAllRuntimePropertyValuesWithALargerFirstGeneration(snapshotGeneration);

				if (snapshotDocument.TakeOwnership(runtimePropertyValues))
				{
					return;
				}

				lastGeneration = snapshotGeneration - 1;
			}
		}

		/// <summary>
		/// Marks the manager disposed. When snapshots or event managers remain, the release is left
		/// to Remove or DecThreadSafeEventManagerCounter.
		/// </summary>
		internal void Dispose()
		{
			bool release;
			lock (this)
			{
				this.disposed = true;
				release = this.snapshotDocuments.Count == 0 && this.threadSafeEventManagerCount == 0;
			}
			if (release)
			{
				this.ReleaseResources();
			}
		}

		private void ReleaseResources()
		{
			// The null check and reset keep the master snapshot reference from being released
			// twice.
			if (this.masterSnapshotDocument != null)
			{
				this.masterSnapshotDocument.DecreaseReferenceCount();
				this.masterSnapshotDocument = null;
			}

			// The registries are released in the reverse order of acquisition.
			this.analysisServiceRegistry.DecreaseReferenceCount();
			this.userServiceRegistry.DecreaseReferenceCount();
			this.globalServiceRegistry.DecreaseReferenceCount();

			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
		}
		#endregion
	}
}
