/*
 * Connects one external event handler delegate to a fixed set of triggers in a document view and
 * queues it at most once until it is raised. Attach registers the connection with every trigger
 * and Dispose removes it again. When a trigger fires, Fire adds the connection to a
 * caller-supplied queue unless it is already marked as fired. Raise later clears that mark and
 * invokes the handler inside its view. The fired and attached flags go through virtual properties,
 * so SharedExternalEventHandlerConnection can keep them per session in SessionOverrides while
 * sharing the trigger array, handler and view.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class ExternalEventHandlerConnection : ITriggerTarget, IDisposable, ISharedComponent
    {
        /// <summary>
        /// Starts detached and not fired, and triggers know nothing of this connection until Attach
        /// is called.
        /// </summary>
        internal ExternalEventHandlerConnection(DocumentView documentView, ExternalEventHandler eventHandler, Trigger[] triggers)
        {
            this.eventHandler = eventHandler;
            this.triggers = triggers;
            this.hasFired = false;
            this.attached = false;
            this.documentView = documentView;
        }

        /// <summary>
        /// Copy constructor, used for sharing.
        /// </summary>
        protected ExternalEventHandlerConnection(ExternalEventHandlerConnection externalEventHandlerConnection, SharedComponentFactory sharedComponentFactory)
        {
            // Allocates an array of the same length and fills each slot with the factory's
            // counterpart of the matching source trigger.
            triggers = new Trigger[externalEventHandlerConnection.triggers.Length];
            for (int i = 0; i < externalEventHandlerConnection.triggers.Length; i++)
            {
                // Copies the counter because a for-loop variable is one variable shared by all
                // iterations; if the callback ran after the loop advanced, a lambda capturing i
                // would see the array length and write out of range.
                int index = i;
                sharedComponentFactory.Get<Trigger>(externalEventHandlerConnection.triggers[i], value => triggers[index] = value);
            }
            // Handler and view are taken by reference, and the flags are read from the source's
            // fields directly, so session overrides on a shared source do not carry into the copy.
            eventHandler = externalEventHandlerConnection.eventHandler;
            documentView = externalEventHandlerConnection.documentView;
            hasFired = externalEventHandlerConnection.hasFired;
            attached = externalEventHandlerConnection.attached;
        }


        /// <summary>
        /// Overload picked when the argument is statically the shared type, as in the shared
        /// subclass's FromSharedCore.
        /// </summary>
        public ExternalEventHandlerConnection(SharedExternalEventHandlerConnection sharedExternalEventHandlerConnection, SharedComponentFactory sharedComponentFactory)
            : this((ExternalEventHandlerConnection)sharedExternalEventHandlerConnection, sharedComponentFactory)
        { }

        internal ExternalEventHandler EventHandler { get { return eventHandler; } }

        // Members protected in order to make as shared easier
        protected virtual bool HasFired
        {
            get { return hasFired; }
            set { hasFired = value; }
        }
         
        // Members protected in order to make as shared easier
        protected virtual bool Attached
        {
            get { return attached; }
            set { attached = value; }
        }

        /// <summary>
        /// Registers with every trigger before setting Attached, so Raise and Dispose treat the
        /// connection as live only once all triggers hold it.
        /// </summary>
        internal void Attach()
		{
			foreach (Trigger trigger in triggers)
			{
				trigger.AddExternal(this);
			}
			this.Attached = true;
		}

		private void Detach()
		{
			foreach (Trigger trigger in triggers)
			{
				trigger.RemoveExternal(this);
			}
			this.Attached = false;
		}

        /// <summary>
        /// Detaches only when attached, so a repeated Dispose does nothing; the removal runs inside
        /// the scope DocumentView.BeginUse opens for this connection's view.
        /// </summary>
        public void Dispose()
        {
            if (Attached)
            {
                using (DocumentView.BeginUse(documentView))
                {
                    Detach();
                }
            }
        }

        /// <summary>
        /// A non-null documentViewKey means a view property caused the change, so the connection
        /// must have a view and is ignored unless that view is a descendant of the key. Example: a
        /// handler on view B under view A is queued for key A but skipped for an unrelated view C.
        /// </summary>
        internal void Fire(List<ExternalEventHandlerConnection> connectionQueue, DocumentViewKey documentViewKey, DocumentNode changedNode, PropertyName propertyName)
		{
            if (documentViewKey != null)
            {
                if (documentView == null)
                {
                    throw new System.InvalidOperationException("An external event that has no associated view was triggered by a view property");
                }
                if (!documentView.IsDescendantOf(documentViewKey))
                {
                    return;
                }
            }
			// The fired flag stops duplicate queueing, so three property changes before Raise add
			// the connection once; the flag is set only after the view check passes.
			if (!HasFired)
			{
				connectionQueue.Add(this);
				HasFired = true;
			}
		}

        internal void Raise()
        {
            // A connection detached after being queued, for example by Dispose, is not run.
            if (Attached)
            {
                // Guarded so the message is formatted only when tracing is on.
                if (TraceLogger.IsTraceEnabled(Logger))
                {
                    string message = Localization.FormatInvariant("Start running external event handler: {0}", eventHandler.Method.Name);
                    TraceLogger.Trace(Logger, message);
                }
                // Cleared before the handler runs, so changes the handler itself makes can queue
                // this connection again.
                HasFired = false;

                DocumentView.Use(documentView, () => eventHandler());

                if (TraceLogger.IsTraceEnabled(Logger))
                {
                    string message = Localization.FormatInvariant("Stop running external event handler: {0}", eventHandler.Method.Name);
                    TraceLogger.Trace(Logger, message);
                }
                // Counted only after the handler returns, so a handler that throws is not counted.
                CorePerformanceCounters.DocumentModelFramework.ExternalEventHandlerCalled();
            }
        }

        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedExternalEventHandlerConnection(this, sharedComponentFactory);
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        /// <summary>
        /// A plain connection cannot be unshared, so this throws unless overridden.
        /// </summary>
        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }

        void ISharedComponent.RemoveSessionOverrides()
        {
            RemoveSessionOverridesCore();
        }

        /// <summary>
        /// Empty because a plain connection keeps its flags in fields, not in session overrides.
        /// </summary>
        protected virtual void RemoveSessionOverridesCore()
        {

        }

        #region Fields

        private readonly ExternalEventHandler eventHandler;

        /// <summary>
        /// Fixed at construction, and Attach and Detach walk the same triggers.
        /// </summary>
        private readonly Trigger[] triggers;

        /// <summary>
        /// True from Fire until Raise.
        /// </summary>
        private bool hasFired;
        private bool attached;

        /// <summary>
        /// May be null, and then Fire throws when a view property triggers it.
        /// </summary>
        private DocumentView documentView;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalEventHandlerConnection));

        #endregion
    }

    /// <summary>
    /// Shares the trigger array, handler and view across sessions, while the fired and attached
    /// flags are read and written through SessionOverrides for the current session.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SharedExternalEventHandlerConnection : ExternalEventHandlerConnection
    {
        public SharedExternalEventHandlerConnection(ExternalEventHandlerConnection externalEventHandlerConnection, SharedComponentFactory sharedComponentFactory) :
            base(externalEventHandlerConnection, sharedComponentFactory)
        {
        }

        protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Resolves to the public constructor taking the shared type, giving a plain copy whose
            // flags come from the stored fields.
            return new ExternalEventHandlerConnection(this, sharedComponentFactory);
        }

        protected override bool HasFired
        {
            get
            {
                bool currentHasFired;
                // A value set in the current session wins; otherwise the flag copied in at
                // construction is used.
                if (SessionOverrides.CurrentOverrides.TryGetValue(this, out currentHasFired))
                {
                    return currentHasFired;
                }
                return base.HasFired;
            }

            set
            {
                // Writes only to the session and never to the field, so other sessions keep their
                // own value or the copied default.
                SessionOverrides.CurrentOverrides.SetValue(this, value);
            }
        }

        protected override bool Attached
        {
            get
            {
                bool currentAttached;
                // Uses the second override slot, separate from the one holding HasFired.
                if (SessionOverrides.CurrentOverrides.TryGetValue2(this, out currentAttached))
                {
                    return currentAttached;
                }
                return base.Attached;
            }

            set
            {
                SessionOverrides.CurrentOverrides.SetValue2(this, value);
            }
        }

        protected override void RemoveSessionOverridesCore()
        {
            // Clears both slots so later reads fall back to the copied fields.
            SessionOverrides.CurrentOverrides.RemoveValue(this);
            SessionOverrides.CurrentOverrides.RemoveValue2(this);
        }
    }
}
