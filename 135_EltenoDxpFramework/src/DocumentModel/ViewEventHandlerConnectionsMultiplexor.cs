/*
 * Keeps one set of event handler connections for every document view. ViewEventHandler records
 * what to connect: node, handler, triggers, execution mode and warning flag. The static
 * multiplexor turns each record into an InternalEventHandlerConnection per view and adds it to
 * every trigger. It keeps the connection with its triggers in a caller-owned dictionary keyed by
 * view id, so the same triggers can be unhooked later. For any view, attach must come before
 * detach: detaching a view that has no entry throws, and attaching a view id twice throws from
 * Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Describes an event handler that is to be connected once per DocumentView.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ViewEventHandler
	{
		private readonly DocumentNode documentNode;
		private readonly InternalEventHandler internalEventHandler;
		/// <summary>
		/// This same array instance is stored beside the connection in every view's entry, so
		/// detaching walks the same triggers that attaching added to.
		/// </summary>
		private readonly Trigger[] triggers;
		private readonly InternalEventExecutionMode eventExecutionMode;
		private readonly bool suppressStreamingEventWarnings;

		public ViewEventHandler(DocumentNode documentNode, InternalEventHandler internalEventHandler, bool suppressStreamingEventWarnings, Trigger[] triggers, InternalEventExecutionMode eventExecutionMode)
		{
			this.documentNode = documentNode;
			this.internalEventHandler = internalEventHandler;
			this.triggers = triggers;
			this.eventExecutionMode = eventExecutionMode;
			this.suppressStreamingEventWarnings = suppressStreamingEventWarnings;
		}

		#region Properties

		public DocumentNode DocumentNode { get { return this.documentNode; } }

		public InternalEventHandler InternalEventHandler { get { return this.internalEventHandler; } }

		public bool SuppressStreamingEventWarnings { get { return this.suppressStreamingEventWarnings; } }

		public Trigger[] Triggers { get { return this.triggers; } }

		public InternalEventExecutionMode EventExecutionMode { get { return this.eventExecutionMode; } }

		#endregion
	}

	/// <summary>
	/// Contains the code needed to keep one set of event handler connections per DocumentView
	/// </summary>
	[DoNotUseOutsideAssembly]
	static class ViewEventHandlerConnectionsMultiplexor
	{
		/// <summary>
		/// Visits each view and throws at once if a visited view has no entry. Each entry is
		/// removed from the dictionary before its connections are taken off their triggers.
		/// </summary>
		public static void DetachEventHandlers(Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> viewEventHandlerConnectionsMultiplexor)
		{
			SessionOverrides.CurrentOverrides.DocumentViewManager.ForEachDocumentView(() =>
			{
				var viewId = DocumentView.Current.Id;
				List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>> viewEventHandlerConnections;
				if (!viewEventHandlerConnectionsMultiplexor.TryGetValue(viewId, out viewEventHandlerConnections))
				{
					throw new InvalidOperationException("missing event handler connections for view when detaching event handlers");
				}

				viewEventHandlerConnectionsMultiplexor.Remove(viewId);
				foreach (var viewEventHandlersConnection in viewEventHandlerConnections)
				{
					foreach (Trigger trigger in viewEventHandlersConnection.Value)
					{
						trigger.RemoveInternal(viewEventHandlersConnection.Key);
					}
				}
			});
			// Anything left belongs to a view the manager did not visit. For example, with entries
			// for views 1, 2 and 3 but only 1 and 2 visited, Count is 1 and this throws after the
			// other views are already detached.
			if (viewEventHandlerConnectionsMultiplexor.Count != 0)
			{
				throw new InvalidOperationException("event handler connections has not been detached for all views");
			}
		}

		/// <summary>
		/// Builds fresh connections for each view the manager visits, where DocumentView.Current is
		/// the visited view. Add throws if that view id already has an entry.
		/// </summary>
		public static void AttachEventHandlers(List<ViewEventHandler> viewEventHandlers, Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> viewEventHandlerConnectionsMultiplexor)
		{
			SessionOverrides.CurrentOverrides.DocumentViewManager.ForEachDocumentView(() =>
			{
				var documentView = DocumentView.Current;
				var viewEventHandlerConnections = new List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>();
				viewEventHandlerConnectionsMultiplexor.Add(documentView.Id, viewEventHandlerConnections);
				foreach (ViewEventHandler viewEventHandler in viewEventHandlers)
				{
					// There is one connection per handler per view, so 3 views and 2 handlers give
					// 6 connections, each added to all of its handler's triggers.
					var internalEventHandlerConnection = new InternalEventHandlerConnection(viewEventHandler.DocumentNode, viewEventHandler.InternalEventHandler, DocumentView.Current, viewEventHandler.EventExecutionMode, viewEventHandler.SuppressStreamingEventWarnings);
					viewEventHandlerConnections.Add(new KeyValuePair<InternalEventHandlerConnection, Trigger[]>(internalEventHandlerConnection, viewEventHandler.Triggers));
					foreach (Trigger trigger in viewEventHandler.Triggers)
					{
						trigger.AddInternal(internalEventHandlerConnection);
					}
				}
			});
		}

		/// <summary>
		/// Does for a single newly added view what one iteration of AttachEventHandlers does.
		/// DocumentView.Use makes that view current while its connections are created.
		/// </summary>
		public static void AttachDocumentView(List<ViewEventHandler> viewEventHandlers, DocumentView documentView, Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> viewEventHandlerConnectionsMultiplexor)
		{
			DocumentView.Use(documentView, () =>
			{
				var viewEventHandlerConnections = new List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>();
				viewEventHandlerConnectionsMultiplexor.Add(documentView.Id, viewEventHandlerConnections);
				foreach (ViewEventHandler viewEventHandler in viewEventHandlers)
				{
					InternalEventHandlerConnection internalEventHandlerConnection = new InternalEventHandlerConnection(viewEventHandler.DocumentNode, viewEventHandler.InternalEventHandler, documentView, viewEventHandler.EventExecutionMode, viewEventHandler.SuppressStreamingEventWarnings);
					viewEventHandlerConnections.Add(new KeyValuePair<InternalEventHandlerConnection, Trigger[]>(internalEventHandlerConnection, viewEventHandler.Triggers));
					foreach (Trigger trigger in viewEventHandler.Triggers)
					{
						trigger.AddInternal(internalEventHandlerConnection);
					}
				}
			});
		}

		/// <summary>
		/// The lookup throws before anything changes. After that, the entry is dropped and each
		/// connection is removed from its triggers with the view made current.
		/// </summary>
		public static void DetachDocumentView(DocumentView documentView, Dictionary<int, List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>>> viewEventHandlerConnectionsMultiplexor)
		{
			List<KeyValuePair<InternalEventHandlerConnection, Trigger[]>> viewEventHandlerConnections;
			var viewId = documentView.Id;
			if (!viewEventHandlerConnectionsMultiplexor.TryGetValue(viewId, out viewEventHandlerConnections))
			{
				throw new InvalidOperationException("missing event handler connections for view when detaching view");
			}

			viewEventHandlerConnectionsMultiplexor.Remove(viewId);
			DocumentView.Use(documentView, () =>
			{
				foreach (var kvp in viewEventHandlerConnections)
				{
					var triggers = kvp.Value;
					var internalEventHandlerConnection = kvp.Key;
					foreach (Trigger trigger in triggers)
					{
						trigger.RemoveInternal(internalEventHandlerConnection);
					}
				}
			});
		}
	}
}
