/*
 * Turns trigger invalidations into at most one queued not-up-to-date callback per arming. The
 * constructor registers the object with the trigger, and the first invalidation disarms it and
 * hands RaiseNotUpToDateCallback to the command history. EnableNotifications re-arms it. Dispose
 * unregisters once, and a callback that runs after disposal does nothing. Sharing is not
 * supported, and all three ISharedComponent members throw.
 */
using System;
using System.Diagnostics.Contracts;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class SnapshotProperty : IDisposable, IThreadSafeInvalidationTarget, ISharedComponent
	{
		private readonly Trigger trigger;
		private readonly NotUpToDateCallback notUptoDateCallback;
		private readonly CommandHistory commandHistory;
		private bool disposed;
		private bool notifyNotUptoDate;

		public SnapshotProperty(DocumentNode node, Trigger trigger, NotUpToDateCallback notUptoDateCallback)
		{
			this.commandHistory = node.CommandHistory;
			this.trigger = trigger;
			this.notUptoDateCallback = notUptoDateCallback;
			this.notifyNotUptoDate = true;
			this.trigger.AddRuntimePropertyValueDependencies(this);
		}

		public void Dispose()
		{
			lock (this)
			{
				if(!disposed)
				{
					// Setting disposed before unregistering makes a second Dispose call a no-op.
					disposed = true;
					trigger.RemoveRuntimePropertyValueDependencies(this);
				}
			}
		}

		public void EnableNotifications()
		{
			lock(this)
			{
				notifyNotUptoDate = true;
			}
		}

		/// <inheritdoc />
		void IThreadSafeInvalidationTarget.OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
		{
			// The flag is read and cleared in one locked step, so when several invalidations race,
			// only one of them queues a callback until EnableNotifications sets the flag again.
			bool notify;
			lock (this)
			{
				notify = notifyNotUptoDate;
				notifyNotUptoDate = false;
			}
			if(notify && notUptoDateCallback != null)
			{
				commandHistory.AddNotUptoDateCallback(RaiseNotUpToDateCallback);
			}
		}

		[DoNotUseOutsideAssembly]
		private void RaiseNotUpToDateCallback()
		{
			bool isDisposed;
			// The disposed flag is copied under the lock, and the callback then runs outside the
			// lock.
			lock (this)
			{
				isDisposed = disposed;
			}
			if (!isDisposed)
			{
				notUptoDateCallback();
			}
		}

		/// <inheritdoc />
		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			throw ExceptionHelper.NotSupported("SnapshotProperty does not support sharing.");
		}

		/// <inheritdoc />
		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			throw ExceptionHelper.NotSupported("SnapshotProperty does not support sharing.");
		}

		/// <inheritdoc />
		void ISharedComponent.RemoveSessionOverrides()
		{
			throw ExceptionHelper.NotSupported("SnapshotProperty does not support sharing.");
		}
	}
}
