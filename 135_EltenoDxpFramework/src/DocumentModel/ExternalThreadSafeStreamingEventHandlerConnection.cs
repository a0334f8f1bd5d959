/*
 * Connects an external streaming event handler to a set of triggers, in the same way as the
 * non-streaming connection, with three differences. An invalidation at any level outside a
 * transient transaction can schedule the handler. When the change has a view key, the view
 * captured at construction must descend from it. The handler always runs under the captured view
 * and receives the captured command history's streaming flag. The pending flag merges repeated
 * invalidations into one queued callback, and a callback that runs after Dispose returns without
 * calling the handler.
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
	internal class ExternalThreadSafeStreamingEventHandlerConnection : IDisposable, IThreadSafeInvalidationTarget, ISharedComponent
	{
		private readonly CommandHistory commandHistory;

		private readonly Trigger[] triggers;

		private readonly ExternalStreamingEventHandler eventHandler;

		/// <summary>
		/// True while a callback sits queued on the command history; cleared when it runs.
		/// </summary>
		private bool pendingNotUptoDateCallback;

		private bool disposed;

		private readonly DocumentView? documentView;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalThreadSafeStreamingEventHandlerConnection));

		public ExternalThreadSafeStreamingEventHandlerConnection(ExternalStreamingEventHandler eventHandler, params Trigger[] triggers)
		{
			// The history of the session current at construction; callbacks are queued on it and
			// its streaming state is read from it.
			commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
			this.triggers = triggers;
			this.eventHandler = eventHandler;
			pendingNotUptoDateCallback = false;
			documentView = DocumentView.UnsafeCurrent;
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
			// The invalidation level is not checked, unlike the non-streaming connection.
			if (SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext == null)
			{
				DocumentViewKey documentViewKey = changedProperty.DocumentViewKey;
				// A null key matches every view; otherwise the captured view must descend from the
				// changed view.
				if (documentViewKey == null || documentView!.IsDescendantOf(documentViewKey))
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
			bool isStreaming;
			// Cleared before the disposed check, so a later invalidation can queue a new callback.
			pendingNotUptoDateCallback = false;
			bool notDisposed;
			lock (this)
			{
				notDisposed = !disposed;
			}
			if (!notDisposed)
			{
				return;
			}
			if (TraceLogger.IsTraceEnabled(Logger))
			{
				string text = Localization.FormatInvariant("Start running external threadsafe event handler: {0}", eventHandler.Method.Name);
				TraceLogger.Trace(Logger, text);
			}
			// Read once, just before the handler runs, and passed in as its only argument.
			isStreaming = commandHistory.IsStreamingTransaction;
			// The handler always runs with the view captured at construction in use, whatever view
			// is current.
			DocumentView.Use(documentView, delegate
			{
				eventHandler(isStreaming);
			});
			if (TraceLogger.IsTraceEnabled(Logger))
			{
				string text = Localization.FormatInvariant("Stop running external threadsafe event handler: {0}", eventHandler.Method.Name);
				TraceLogger.Trace(Logger, text);
			}
		}

		public void Dispose()
		{
			// Shares its lock with the disposed read above; repeat calls do nothing.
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
			// slot gives each callback its own index, because the loop variable i is shared across
			// iterations.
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
			// Performs the same in-place swap as ToShared.
			return ((ISharedComponent)this).ToShared(sharedComponentFactory);
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
		}
	}
}
