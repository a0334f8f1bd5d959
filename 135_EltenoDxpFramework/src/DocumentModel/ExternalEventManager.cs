using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Container for triggers and external event handlers. Make an instance of <see cref="ExternalEventManager"/>,
	/// export it and configure it to invoke your own <see cref="ExternalEventHandler"/> when either of the specified <see cref="Trigger">
	/// triggers</see> is executed.
	/// </summary>
	[ApiVersion("2.0")]
	[ToolboxItem(false)]
	public sealed class ExternalEventManager : IComponent, ISharedComponent
	{
		private List<IDisposable> eventConnections = new List<IDisposable>();
		private bool disposed;
		private bool shared;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalEventManager"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public ExternalEventManager()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalEventManager"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public ExternalEventManager(IContainer container) : this()
		{
			Robustness.ValidateArgumentNotNull("container", container);
			// Adding to the container sets the site and lets the container dispose this component.
			container.Add(this);
		}

		#region IComponent Members
		/// <summary>
		/// Get or set the site of this component.
		/// </summary>
		ISite IComponent.Site
		{
			[ApiVersion("2.0")]
			get { return site; }
			[ApiVersion("2.0")]
			set { site = value; }
		}
		private ISite site;

		/// <summary>
		/// Release this object and all external events associated with this component.
		/// </summary>
		[ApiVersion("2.0")]
		public void Dispose()
		{
			// Repeated calls are no-ops, so connections are disposed and Disposed is raised at
			// most once per disposed state.
			if(!InternalDisposedFlag)
			{
				InternalDisposedFlag = true;
				foreach(IDisposable eventConnection in eventConnections)
				{
					eventConnection.Dispose();
				}
				OnDisposed();
				site = null;
			}
		}

		/// <summary>
		/// This event is triggered whenever when <see cref="ExternalEventManager.Dispose()"/> is called
		/// on this <see cref="ExternalEventManager"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public event EventHandler Disposed;

		private void OnDisposed()
		{
			if(Disposed != null)
			{
				Disposed(this, EventArgs.Empty);
				// Clearing the handler list after raising lets subscribers be collected and keeps
				// a later raise from reaching them again.
				Disposed = null;
			}
		}

		private bool InternalDisposedFlag
		{
			get
			{
				bool overridenValue;
				// Once shared, the disposed state lives per session: a value set through the
				// current session's overrides wins, and the field is the fallback for sessions
				// that never set one. Disposing in one session therefore does not mark the
				// component disposed for the others.
				if (shared && SessionOverrides.CurrentOverrides.TryGetValue(this, out overridenValue))
				{
					return overridenValue;
				}
				else
				{
					return disposed;
				}
			}
			set
			{
				if (shared)
				{
					SessionOverrides.CurrentOverrides.SetValue(this, value);
				}
				else
				{
					disposed = value;
				}
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Add an event listener to this component.
		/// </summary>
		[ApiVersion("2.0")]
		public void AddEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			// A disabled instance silently drops every registration, so HasEventHandlers stays
			// false.
			if (isDisabled)
			{
				return;
			}

			ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			if (applicationThread == null)
			{
				// Calls from a thread that is not an application thread register nothing and raise
				// no error.
				return;
			}

			// An active view takes priority. Otherwise the handler is bound to the application's
			// default view, which may be null when no application or view manager exists; in that
			// case it is registered without a view.
			DocumentView documentView = DocumentView.UnsafeCurrent;
			if (documentView != null)
			{
				AddEventHandler(documentView, eventHandler, triggers);
				return;
			}

			IAnalysisApplication analysisApplication = applicationThread.ApplicationThreadSettings.AnalysisApplication;
			if (analysisApplication != null)
			{
				DocumentViewManager documentViewManager = analysisApplication.DocumentViewManager;
				if (documentViewManager != null)
				{
					documentView = documentViewManager.GetDefaultDocumentViewForAddExternalEvent();
				}
			}
		
			DocumentView.Use(documentView, () => AddEventHandler(documentView, eventHandler, triggers));
		}

		/// <summary>
		/// Used internally by the framework.
		/// Add an event listener to this component 
		/// that will not be run in the context of a <see cref="DocumentView"/> and Undo operation, even if one is active.
		/// </summary>
		internal void AddEventHandlerWithoutView(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			// Runs with no current view, so the handler is registered independently of whichever
			// view is active.
			DocumentView.Use(null, () => AddEventHandler(null, eventHandler, triggers));
		}

		/// <summary>
		/// Used internally by the framework.
		/// Add an event listener to this component 
		/// that will run in the context of the current <see cref="DocumentView"/> without performing
		/// an Undo operation, but that is safe to perform on spinoff threads.
		/// </summary>
		internal void AddThreadSafeEventHandlerExecutingInCurrentView(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			// The current view is cleared while registering; the true flag tells the connection to
			// use the current view when the handler runs.
			DocumentView.Use(null, () => AddThreadSafeEventHandler(eventHandler, true, triggers));
		}

		/// <summary>
		/// Used internally by the framework.
		/// Add an event listener to this component 
		/// that will not run in the context of a <see cref="DocumentView"/> and not perform an Undo operation, 
		/// even if one is active, but that is safe to perform on spinoff threads.
		/// </summary>
		internal void AddThreadSafeEventHandlerExecutingWithoutView(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			DocumentView.Use(null, () => AddThreadSafeEventHandler(eventHandler, false, triggers));
		}

		private void AddEventHandler(DocumentView documentView, ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			foreach (Trigger trigger in triggers)
			{
				// Every node a trigger refers to must be Attached or Shared; any other state
				// throws before the connection is created, so a failed call leaves
				// eventConnections unchanged.
				trigger.ApplyToNode(node =>
				{
					switch (node.InternalNodeState)
					{
						case InternalNodeState.Attached:
						case InternalNodeState.Shared:
							break;
						default:
							throw new InvalidOperationException(string.Format(Localization.InvariantCulture, "Adding an external event handler to a node in state '{0}' is not allowed.", node.InternalNodeState));
					}
				});
			}
			// The connection is added to the list before Attach, so it is still released by
			// Dispose even if attaching throws.
			ExternalEventHandlerConnection eventConnection = new ExternalEventHandlerConnection(documentView, eventHandler, triggers);
			eventConnections.Add(eventConnection);
			eventConnection.Attach();
		}

		/// <summary>
		/// Add an event listener to this component to be invoked in spinoff threads through the introduction of batch mode.
		/// </summary>
		/// <param name="node">The node to which the trigger refers</param>
		/// <param name="eventHandler">The event handler to call</param>
		/// <param name="triggers">The triggers that will start a call to the event handler</param>
		/// <exception cref="ArgumentNullException">node or eventHandler was null</exception>
		[ApiVersion("2.2.0")]
		public void AddThreadSafeEventHandler(DocumentNode node, ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			// node is only checked for null and is not otherwise passed on; the triggers alone
			// decide what is observed.
			Robustness.ValidateArgumentNotNull("node", node);

			AddThreadSafeEventHandler(eventHandler, triggers);
		}

		/// <summary>
		/// Used internally by the framework.
		/// Add an event listener to this component to be invoked in spinoff threads through the introduction of batch mode.
		/// </summary>
		/// <param name="eventHandler">The event handler to call</param>
		/// <param name="triggers">The triggers that will start a call to the event handler</param>
		/// <exception cref="ArgumentNullException">eventHandler was null</exception>
		internal void AddThreadSafeEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			AddThreadSafeEventHandler(eventHandler, false, triggers);
		}

		private void AddThreadSafeEventHandler(ExternalEventHandler eventHandler, bool executeInCurrentView, params Trigger[] triggers)
		{
			// Validated before the disabled check, so a null handler throws even on a disabled
			// instance.
			Robustness.ValidateArgumentNotNull("eventHandler", eventHandler);
			
			if (isDisabled)
			{
				return;
			}

			ExternalThreadSafeEventHandlerConnection eventConnection = new ExternalThreadSafeEventHandlerConnection(eventHandler, executeInCurrentView, triggers);
			eventConnections.Add(eventConnection);
			eventConnection.Attach();
		}

		/// <summary>
		/// Same pattern as the thread-safe handler, but for streaming handlers, and without a view
		/// option.
		/// </summary>
		internal void AddThreadSafeStreamingEventHandler(ExternalStreamingEventHandler eventHandler, params Trigger[] triggers)
		{
			Robustness.ValidateArgumentNotNull("eventHandler", eventHandler);

			if (isDisabled)
			{
				return;
			}

			ExternalThreadSafeStreamingEventHandlerConnection eventConnection = new ExternalThreadSafeStreamingEventHandlerConnection(eventHandler, triggers);
			eventConnections.Add(eventConnection);
			eventConnection.Attach();
		}
		#endregion

		bool isDisabled;

		/// <summary>
		/// Creates an instance that ignores all event handlers added to it.
		/// </summary>
		internal static ExternalEventManager CreateDisabled()
		{
			return new ExternalEventManager()
			{
				isDisabled = true
			};
		}

		/// <summary>
		/// Used internally by the framework.
		/// Returns a value indicating whether or not this <see cref="ExternalEventManager"/> contains any event handlers.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool HasEventHandlers
		{
			get
			{
				return eventConnections.Count > 0;
			}
		}

		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			for (int i = 0; i < eventConnections.Count; i++)
			{
				ISharedComponent item = eventConnections[i] as ISharedComponent;
				if (item != null)
				{
					int localIndex = i;
					// Each shared connection may be replaced by the factory; the callback writes
					// the replacement back into the same slot. localIndex is copied so every
					// callback keeps its own index instead of the loop variable's final value.
					sharedComponentFactory.Get(item, delegate(ISharedComponent value)
					{
						eventConnections[localIndex] = ((IDisposable)value);
					});
				}
			}
			// Set after the connections are converted, so InternalDisposedFlag only switches to
			// session overrides once the whole component has been moved.
			shared = sharedComponentFactory.IsToShared;
			return this;
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			// Conversion back uses the same walk; the factory's IsToShared decides the direction
			// and therefore the resulting value of shared.
			return ((ISharedComponent)this).ToShared(sharedComponentFactory);
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
			for (int i = 0; i < eventConnections.Count; i++)
			{
				ISharedComponent item = eventConnections[i] as ISharedComponent;
				if (item != null)
				{
					item.RemoveSessionOverrides();
				}
			}
			// Removes this component's own override after those of its connections, so the
			// disposed state falls back to the field.
			SessionOverrides.CurrentOverrides.RemoveValue(this);
		}
	}
}
