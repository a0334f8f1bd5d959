/*
 * Connects an external event handler to a set of triggers. When a trigger reports a NotValidInLive
 * invalidation outside a transient transaction, and the change has no view key or the view
 * captured at construction descends from it, the handler is queued once as a not-up-to-date
 * callback on the command history captured at construction. Attach registers the connection with
 * each trigger, and Dispose unregisters it under a lock; a callback that runs after disposal does
 * nothing. ToShared and FromShared swap each trigger, in place, for the instance the factory
 * supplies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using Elteno.Dxp.Internal.Diagnostics;

#nullable enable
namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal class ExternalThreadSafeEventHandlerConnection : IDisposable, IThreadSafeInvalidationTarget, ISharedComponent
	{
		private readonly CommandHistory commandHistory;

		private readonly Trigger[] triggers;

		private readonly ExternalEventHandler eventHandler;

		/// <summary>
		/// Set when a callback is queued and cleared when it runs, so several invalidations before
		/// it runs queue it only once.
		/// </summary>
		private bool pendingNotUptoDateCallback;

		private bool disposed;

		/// <summary>
		/// May be null, in which case only changes without a view key schedule the handler.
		/// </summary>
		private readonly DocumentView? documentView;

		private readonly bool executeInCurrentView;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalThreadSafeEventHandlerConnection));

		public ExternalThreadSafeEventHandlerConnection(ExternalEventHandler eventHandler, bool executeInCurrentView, params Trigger[] triggers)
		{
			// Callbacks go to this history, while OnInvalidationTriggerFired checks for a
			// transient transaction on whatever session is current when it fires.
			commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
			this.triggers = triggers;
			this.eventHandler = eventHandler;
			pendingNotUptoDateCallback = false;
			documentView = DocumentView.UnsafeCurrent;
			this.executeInCurrentView = executeInCurrentView;
		}

		internal void Attach()
		{
			Trigger[] array = triggers;
			foreach (Trigger trigger in array)
			{
				trigger.AddRuntimePropertyValueDependencies(this);
			}
		}

		public void OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
		{
			// Any other invalidation level, or an open transient transaction, is ignored.
			if (SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext == null && invalidationLevel == InvalidationLevel.NotValidInLive)
			{
				DocumentViewKey documentViewKey = changedProperty.DocumentViewKey;
				// A null key matches every view; otherwise the captured view must descend from the
				// changed view.
				if (documentViewKey == null || (documentView != null && documentView.IsDescendantOf(documentViewKey)))
				{
					if (!pendingNotUptoDateCallback)
					{
						pendingNotUptoDateCallback = true;
						commandHistory.AddNotUptoDateCallback(RaiseNotUpToDateCallback);
					}
					return;
				}
			}
		}

		public void RaiseNotUpToDateCallback()
		{
			bool notDisposed = true;
			// Cleared before the disposed check, so a later invalidation can queue a fresh
			// callback.
			pendingNotUptoDateCallback = false;
			lock (this)
			{
				notDisposed = !disposed;
			}
			if (notDisposed)
			{
				if (TraceLogger.IsTraceEnabled(Logger))
				{
					TraceLogger.Trace(Logger, Localization.FormatInvariant("Start running external threadsafe event handler: {0}", eventHandler.Method.Name));
				}
				// True runs the handler in whatever view is current when the callback runs; false
				// runs it under the view captured at construction.
				if (executeInCurrentView)
				{
					eventHandler();
				}
				else
				{
					DocumentView.Use(documentView, delegate
					{
						eventHandler();
					});
				}
				if (TraceLogger.IsTraceEnabled(Logger))
				{
					TraceLogger.Trace(Logger, Localization.FormatInvariant("Stop running external threadsafe event handler: {0}", eventHandler.Method.Name));
				}
			}
		}

		public void Dispose()
		{
			// The same lock guards the disposed read in RaiseNotUpToDateCallback; a second Dispose
			// does nothing.
			lock (this)
			{
				if (!disposed)
				{
					disposed = true;
					using (DocumentView.BeginUse(documentView))
					{
						Trigger[] array = triggers;
						foreach (Trigger trigger in array)
						{
							trigger.RemoveRuntimePropertyValueDependencies(this);
						}
					}
				}
			}
		}

		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			// slot copies i because the for-loop variable is shared across iterations, so a
			// callback that ran after the loop would otherwise write to triggers[triggers.Length].
			for (int i = 0; i < triggers.Length; i++)
			{
				int slot = i;
				sharedComponentFactory.Get(triggers[i], delegate(Trigger value)
				{
					triggers[slot] = value;
				});
			}
			return this;
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			// Both directions perform the same in-place trigger swap.
			return ((ISharedComponent)this).ToShared(sharedComponentFactory);
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
		}
	}
}
