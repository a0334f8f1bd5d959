/*
 * Owns thread-safe external event handler connections and registers with the current session's
 * SnapshotDocumentManager, raising its counter in the constructor and lowering it in Dispose.
 * Adding a handler creates and attaches a connection under lock(this); Dispose disposes each
 * connection, then unregisters.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class ThreadSafeEventManager : IDisposable
	{
		// thread safe if disposed is read and modified under the this-lock
		private readonly List<ExternalThreadSafeEventHandlerConnection> eventConnections;
		private bool disposed;
		private SnapshotDocumentManager snapshotDocumentManager;

		public ThreadSafeEventManager()
		{
			eventConnections = new List<ExternalThreadSafeEventHandlerConnection>();
			disposed = false;
			this.snapshotDocumentManager =
				SessionOverrides.CurrentOverrides.CommandHistory.SnapshotDocumentManager;
			this.snapshotDocumentManager.IncThreadSafeEventManagerCounter();
		}

		public void Dispose()
		{
			lock (this)
			{
				// A second Dispose throws, so the manager counter is never lowered twice.
				if (disposed)
					throw new InvalidOperationException(
						"Attempt to dispose a thread safe event manager that is already disposed.");

				disposed = true;
				foreach (ExternalThreadSafeEventHandlerConnection c in eventConnections)
				{
					((IDisposable)c).Dispose();
				}

				this.snapshotDocumentManager.DecThreadSafeEventManagerCounter();
				this.snapshotDocumentManager = null;
			}
		}

		internal void AddThreadSafeEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			Internal.Utilities.Robustness.ValidateArgumentNotNull("eventHandler", eventHandler);
			lock (this)
			{
				// No handler can be added after disposal, so Dispose covers every connection ever
				// created.
				if (disposed)
					throw new InvalidOperationException(
						"Attempt to add a thread safe event handler on a disposed thread safe event manager");

				ExternalThreadSafeEventHandlerConnection connection =
					new ExternalThreadSafeEventHandlerConnection(eventHandler, false, triggers);
				eventConnections.Add(connection);
				connection.Attach();
			}
		}
	}
}
