/*
 * Holds the command history, the reference count and the runtime property values owned by one
 * snapshot document or one per-session copy of it. Every count change happens under a lock and
 * throws once the count is zero. The decrement that reaches zero hands the owned collection to the
 * caller and clears it. From then on, TakeOwnership returns false so that callers try another
 * owner.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal class SnapshotDocumentState
	{
		private readonly CommandHistory commandHistory;
		private RuntimePropertyValueCollection ownedRuntimePropertyValues;
		private int referenceCount;
		private DisposeTracker disposeTracker;

		public SnapshotDocumentState(CommandHistory commandHistory, RuntimePropertyValueCollection ownedRuntimePropertyValues, int referenceCount)
		{
			this.commandHistory = commandHistory;
			this.ownedRuntimePropertyValues = ownedRuntimePropertyValues;
			this.referenceCount = referenceCount;

			this.disposeTracker = DisposeTrackerLog<SnapshotDocumentState>.CreateDisposeTracker();
		}

		internal CommandHistory CommandHistory
		{
			get
			{
				return this.commandHistory;
			}
		}

		#region internal methods
		internal void IncreaseReferenceCount()
		{
			lock (this)
			{
				if (this.referenceCount <= 0)
				{
					throw ExceptionHelper.InvalidOperation("Corrupt reference count.");
				}
				this.referenceCount++;
			}
		}

		internal bool DecreaseReferenceCount(out RuntimePropertyValueCollection runtimePropertyValues)
		{
			lock (this)
			{
				if (this.referenceCount <= 0)
				{
					throw ExceptionHelper.InvalidOperation("Corrupt reference count.");
				}
				this.referenceCount--;
				if (this.referenceCount == 0)
				{
					// The collection moves to the caller, who becomes responsible for reassigning
					// or disposing it.
					runtimePropertyValues = this.ownedRuntimePropertyValues;
					this.ownedRuntimePropertyValues = null;

					DisposeTracker.DisposeAndClear(ref this.disposeTracker);
					return true;
				}
			}
			runtimePropertyValues = null;
			return false;
		}

		internal bool TakeOwnership(int firstGeneration, IRuntimePropertyValueBase runtimePropertyValue)
		{
			lock (this)
			{
				if (this.referenceCount == 0)
				{
					// Returning false instead of throwing lets the manager fall back to an older
					// snapshot.
					return false;
				}
				if (this.ownedRuntimePropertyValues == null)
				{
					// The collection is created on first use, since the base state starts with
					// none.
					this.ownedRuntimePropertyValues = new RuntimePropertyValueCollection();
				}
				this.ownedRuntimePropertyValues.Add(firstGeneration, runtimePropertyValue);
				return true;
			}
		}

		internal bool TakeOwnership(RuntimePropertyValueCollection runtimePropertyValues)
		{
			lock (this)
			{
				if (this.referenceCount == 0)
				{
					return false;
				}
				if (this.ownedRuntimePropertyValues == null)
				{
					// With no collection of its own, the state adopts the incoming collection as
					// it is; otherwise the values are merged into the existing one.
					this.ownedRuntimePropertyValues = runtimePropertyValues;
				}
				else
				{
					this.ownedRuntimePropertyValues.MergeFrom(runtimePropertyValues);
				}
				return true;
			}
		}
		#endregion
	}
}
