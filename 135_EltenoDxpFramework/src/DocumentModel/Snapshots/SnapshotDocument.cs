/*
 * Frozen copy of the document tree at one generation, which owns runtime property values through a
 * SnapshotDocumentState that starts with one reference. While shared, every state access is
 * redirected to a per-session state that InitForSession registers in SessionOverrides. When the
 * last reference goes, the snapshot detaches from its root node and hands its owned values to the
 * manager to reassign to an older snapshot. It then removes itself from the manager.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.DocumentModel.State;
	using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;

	internal class SnapshotDocument : IDocumentNodeOwner, IServiceProvider
	{
		private readonly SnapshotDocumentState snapshotDocumentState;
		private readonly int generation;
		private readonly DocumentNode rootSnapshotNode;
		private bool isShared;

		/// <summary>
		/// Each thread sees its own Current, and it is null on a thread until set there.
		/// </summary>
		[ThreadStatic]
		private static SnapshotDocument current;

		public SnapshotDocument(CommandHistory commandHistory, int generation, DocumentNode rootSnapshot)
		{
			// The owned collection starts null and is created on the first TakeOwnership.
			this.snapshotDocumentState = new SnapshotDocumentState(commandHistory, null, 1);
			this.generation = generation;
			this.rootSnapshotNode = rootSnapshot;

			// Registers this snapshot as an owner of the root node; DecreaseReferenceCount undoes
			// this with RemoveSnapshotOwner.
			rootSnapshot.NodeInternals.AddOwner(this);

			this.isShared = false;
		}

		public object GetService(Type serviceType)
		{
			return this.SnapshotDocumentState.CommandHistory.ServiceProvider.GetService(serviceType);
		}

		public CommandHistory GetCommandHistory()
		{
			return this.SnapshotDocumentState.CommandHistory;
		}

		public int Generation
		{
			get
			{
				return this.generation;
			}
		}

		/// <summary>
		/// A snapshot document is a top-level owner, so it has no owner of its own.
		/// </summary>
		IDocumentNodeOwner IDocumentNodeOwner.Owner
		{
			get
			{
				return null;
			}
		}

		internal DocumentNode RootSnapshotNode
		{
			get
			{
				return this.rootSnapshotNode;
			}
		}

		internal static SnapshotDocument Current
		{
			get
			{
				return current;
			}
			set
			{
				current = value;
			}
		}

		internal void IncreaseReferenceCount()
		{
			this.SnapshotDocumentState.IncreaseReferenceCount();
		}

		internal void DecreaseReferenceCount()
		{
			RuntimePropertyValueCollection runtimePropertyValues;
			// True only when this call brought the count to zero. The state then hands over its
			// owned values and forgets them.
			if (this.SnapshotDocumentState.DecreaseReferenceCount(out runtimePropertyValues))
			{
				this.rootSnapshotNode.DocumentNodeInternals.RemoveSnapshotOwner(this);
				if (runtimePropertyValues != null)
				{
					// The manager looks for a surviving snapshot older than this generation to
					// take the values, or disposes them.
					this.SnapshotDocumentState.CommandHistory.SnapshotDocumentManager.AssignOwner(runtimePropertyValues, this.generation);
				}
				
				this.SnapshotDocumentState.CommandHistory.SnapshotDocumentManager.Remove(this);

				// Shared snapshots also drop their per-session state entry, so the session map
				// does not keep it.
				if (this.isShared)
				{
					SnapshotDocumentState removedState;
					SessionOverrides.CurrentOverrides.SnapshotDocumentStateMapping.TryRemove(this, out removedState);
				}
			}
		}

		internal bool TakeOwnership(int firstGeneration, IRuntimePropertyValueBase runtimePropertyValue)
		{
			return this.SnapshotDocumentState.TakeOwnership(firstGeneration, runtimePropertyValue);
		}

		internal bool TakeOwnership(RuntimePropertyValueCollection runtimePropertyValues)
		{
			return this.SnapshotDocumentState.TakeOwnership(runtimePropertyValues);
		}

		public void Share()
		{
			this.isShared = true;
		}


		public void UnShare()
		{
			this.isShared = false;
		}

		/// <summary>
		/// While shared, a missing entry for the current session throws, so InitForSession must run
		/// in each session before any use.
		/// </summary>
		private SnapshotDocumentState SnapshotDocumentState
		{
			get
			{
				if (this.isShared)
				{
					SnapshotDocumentState result;
					if (!SessionOverrides.CurrentOverrides.SnapshotDocumentStateMapping.TryGetValue(this, out result))
					{
						throw new InvalidOperationException("No override for SnapshotDocumentState");
					}
					return result;
				}
				return this.snapshotDocumentState;
			}
		}

		public void InitForSession(CommandHistory commandHistory)
		{
			// The per-session state starts with an empty collection and one reference, independent
			// of the base state's count.
			SnapshotDocumentState sessionState = new SnapshotDocumentState(commandHistory, new RuntimePropertyValueCollection(), 1);
			if (!SessionOverrides.CurrentOverrides.SnapshotDocumentStateMapping.TryAdd(this, sessionState))
			{
				throw new InvalidOperationException("Failed to override SnapshotDocumentState");
			}
		}
	}
}
