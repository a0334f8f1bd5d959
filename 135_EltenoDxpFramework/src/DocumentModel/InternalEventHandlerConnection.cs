/*
 * Runs an internal event handler on a document node when a trigger fires, and picks the document
 * view it runs in from the connection's execution mode. Raise does not call the handler when
 * streaming caused the trigger, and logs a warning instead. It also skips nodes that are neither
 * attached nor shared. Each handler call runs inside DocumentView.Use, wrapped by start and stop
 * logging. The connection serves as its own shared form.
 */
using System;
using System.Globalization;
using log4net;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal class InternalEventHandlerConnection : ITriggerTarget, ISharedComponent
	{
		private static readonly ILog Logger = LogManager.GetLogger( typeof( InternalEventHandlerConnection ) );

		private readonly DocumentNode documentNode;
		private readonly InternalEventHandler internalEventHandler;
		private readonly int documentViewId;
		private readonly InternalEventExecutionMode eventExecutionMode;
		private readonly bool suppressStreamingEventWarnings;

		internal InternalEventHandlerConnection( DocumentNode documentNode, InternalEventHandler internalEventHandler, DocumentView documentView, InternalEventExecutionMode eventExecutionMode, bool suppressStreamingEventWarnings )
		{
			this.documentNode = documentNode;
			this.internalEventHandler = internalEventHandler;
			// The view is stored by id and looked up again on each raise. ExecuteWithoutView
			// stores -1 and needs no view, but every other mode reads documentView.Id, so
			// documentView must be non-null there.
			if( eventExecutionMode != InternalEventExecutionMode.ExecuteWithoutView)
				this.documentViewId = documentView.Id;
			else
				this.documentViewId = -1;
			this.eventExecutionMode = eventExecutionMode;
			this.suppressStreamingEventWarnings = suppressStreamingEventWarnings;
		}

		private void LogStopRunningEventHandler( DocumentNode eventSource, PropertyName propertyName)
		{
			if ( TraceLogger.IsTraceEnabled( Logger ) )
			{
				var trace = Localization.FormatInvariant( "Stop running internal event handler for node {0} of type {1}: {2}", documentNode.DocumentNodeId, documentNode.GetType().Name, internalEventHandler.Method.Name );
				TraceLogger.Trace( Logger, trace );
			}
			// The counter goes up on each completed handler call, whether tracing is on or not. A
			// handler that throws skips it, because this runs after the handler returns.
			CorePerformanceCounters.DocumentModelFramework.InternalEventHandlerCalled();
		}

		private void LogStartRunningEventHandler( DocumentNode eventSource, PropertyName propertyName )
		{
			if ( TraceLogger.IsTraceEnabled( Logger ) )
			{
				// Delaying load of constants _and_ localization lookup behind the logging if-test, to increase performance of no-logging scenario.
				var trace = Localization.FormatInvariant( "Start running internal event handler for node {0} of type {1}: {2}", documentNode.DocumentNodeId, documentNode.GetType().Name, internalEventHandler.Method.Name );
				TraceLogger.Trace( Logger, trace );
			}
		}

		internal void Raise( DocumentNode eventSource, PropertyName propertyName, DocumentViewKey documentViewKey, DocumentView activeDocumentView, StreamingTriggerTrace streamingTriggerTrace )
		{
			// A trigger caused by streaming never runs the handler. Unless warnings are
			// suppressed, it logs a fixed warning and traces the streaming call stack.
			if ( streamingTriggerTrace != null )
			{
				if( !suppressStreamingEventWarnings )
				{
					string objectMessage = "Internal event triggered due to streaming";
#pragma warning disable FS0002 // Warning about StringFormatter suggestion.
					string.Format( CultureInfo.InvariantCulture, "The event handler {0} on node {1} of type {2} was triggered by the property {3} on a node of type {4}"
								, internalEventHandler.Method.Name, documentNode.DocumentNodeId, documentNode.GetType().Name, propertyName.Internals.Name, eventSource.GetType().FullName );
#pragma warning restore FS0002 // Warning about StringFormatter suggestion.

					string stackTrace = streamingTriggerTrace.ToString();

					Logger.Warn( objectMessage );
					TraceLogger.Trace( Logger, stackTrace );
				}

				return;
			}

			// Nodes in any other state are skipped without logging.
			var isReferenced = documentNode.InternalNodeState == InternalNodeState.Attached || documentNode.InternalNodeState == InternalNodeState.Shared;
			if ( isReferenced )
			{
				if(eventExecutionMode == InternalEventExecutionMode.ExecuteWithoutView )
				{
					// A view-scoped trigger must not reach a handler that runs without a view, so
					// this case throws.
					if( documentViewKey != null )
						throw new InvalidOperationException( "A view property triggers an event handler which execute without view." );

					// The handler runs under the active view, marked with the without-view
					// execution state.
					DocumentView.Use( activeDocumentView, DocumentViewExecutionState.ExecutingInternalEventHandlerWithoutView, () =>
						{
							LogStartRunningEventHandler( eventSource, propertyName );
							internalEventHandler( eventSource, propertyName );
							LogStopRunningEventHandler( eventSource, propertyName );
						} );
				}
				else
				{
					if( eventExecutionMode == InternalEventExecutionMode.ExecuteInCurrentView )
					{
						// For example, a handler connected in view 3 is skipped while view 5 is
						// active, and also when no view is active.
						if (activeDocumentView == null || this.documentViewId != activeDocumentView.Id)
						{
							return;
						}
					}

					// The handler runs in the connection's own view, fetched by id from the live
					// view manager, and not in whichever view is active.
					DocumentView documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentView(this.documentViewId);

					if ( documentViewKey != null )
					{
						// Make sure the event handler is active only for the view that triggered it
						if ( documentView.IsDescendantOf( documentViewKey ) )
						{
							DocumentView.Use( documentView, () =>
							{
								LogStartRunningEventHandler( eventSource, propertyName );
								internalEventHandler( eventSource, propertyName );
								LogStopRunningEventHandler( eventSource, propertyName );
							} );
						}
					}
					else
					{
						// Without a view key the trigger is not tied to a view, so the handler
						// always runs in its own view.
						DocumentView.Use( documentView, () =>
						{
							LogStartRunningEventHandler( eventSource, propertyName );
							internalEventHandler( eventSource, propertyName );
							LogStopRunningEventHandler( eventSource, propertyName );
						} );
					}
				}
			}
		}

		internal DocumentNode DocumentNode { get { return this.documentNode; } }

		public override string ToString()
		{
			return Localization.Format( "Internal event handler on a node of type '{0}' with method name '{1}'.", this.DocumentNode.GetType().FullName, this.internalEventHandler.Method.Name );
		}

		ISharedComponent ISharedComponent.ToShared( SharedComponentFactory sharedComponentFactory )
		{
			// The connection is used unchanged in shared form. FromShared goes through ToShared,
			// so both return this instance, and there are no session overrides to remove.
			return this;
		}

		ISharedComponent ISharedComponent.FromShared( SharedComponentFactory sharedComponentFactory )
		{
			return ( (ISharedComponent)this ).ToShared( sharedComponentFactory );
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
		}
	}
}
