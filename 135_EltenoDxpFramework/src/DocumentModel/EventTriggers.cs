/*
 * Holds the event trigger collections of a document object: one for internal handler connections
 * and one for external handler connections. Each collection is created only when its property is
 * first read. Counting, emptiness checks, firing and validation test the Has properties first, so
 * an unused collection reads as empty and is not allocated. ToShared wraps the object in
 * SharedEventTriggers, and the protected copy constructor asks the SharedComponentFactory for the
 * counterpart of each collection. The base FromSharedCore throws, so only a subclass that
 * overrides it can turn a shared copy back into a plain one.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel.State;
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class EventTriggers : ISharedComponent
    {
        /// <summary>
        /// Null until InternalEventTriggers is first read, and HasInternalEventTriggers reports
        /// whether that has happened.
        /// </summary>
        private Triggers<InternalEventHandlerConnection> internalEventTriggers;
        private Triggers<ExternalEventHandlerConnection> externalEventTriggers;

        /// <summary>
        /// Builds from a shared instance by treating it as an EventTriggers and running the
        /// protected copy constructor.
        /// </summary>
        public EventTriggers(SharedEventTriggers sharedEventTriggers, SharedComponentFactory sharedComponentFactory)
            : this((EventTriggers)sharedEventTriggers, sharedComponentFactory)
        { }

        /// <summary>
        /// Leaves both collections null, and each is created on first access.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal EventTriggers()
        {
        }

        protected EventTriggers(EventTriggers eventTriggers, SharedComponentFactory sharedComponentFactory)
		{
            // The factory hands back the counterpart of the source collection through the
            // callback, which stores it in this instance's field instead of returning it.
            sharedComponentFactory.Get<Triggers<InternalEventHandlerConnection>>(eventTriggers.internalEventTriggers, value => internalEventTriggers = value);
            sharedComponentFactory.Get<Triggers<ExternalEventHandlerConnection>>(eventTriggers.externalEventTriggers, value => externalEventTriggers = value);
		}

		/// <summary>
		/// Reading this getter creates the collection if it is missing, so it marks the object as
		/// having internal triggers; checks that must not allocate should test
		/// HasInternalEventTriggers first.
		/// </summary>
		internal virtual Triggers<InternalEventHandlerConnection> InternalEventTriggers 
		{
			get 
			{ 
				if (this.internalEventTriggers == null)
						this.internalEventTriggers = new Triggers<InternalEventHandlerConnection>();
				return this.internalEventTriggers; 
			}
		}

		/// <summary>
		/// Returns 0 without creating the collection when none exists.
		/// </summary>
		internal int NoOfInternalEventTriggers 
		{
			get 
			{ 
				if (!HasInternalEventTriggers)
					return 0;
				return InternalEventTriggers.NoOfTriggers; 
			}
		}

        /// <summary>
        /// True when each collection is either absent or empty, and this check never creates an
        /// absent collection.
        /// </summary>
        [DoNotUseOutsideAssembly]
		internal bool IsEmpty 
		{
			get 
			{ 
				return (!HasInternalEventTriggers || InternalEventTriggers.IsEmpty) && (!HasExternalEventTriggers || ExternalEventTriggers.IsEmpty); 
			}
		}

		/// <summary>
		/// Same lazy creation as InternalEventTriggers, for external handler connections.
		/// </summary>
		internal virtual Triggers<ExternalEventHandlerConnection> ExternalEventTriggers 
		{
			get 
			{ 
				if (this.externalEventTriggers == null)
						this.externalEventTriggers = new Triggers<ExternalEventHandlerConnection>();
				return this.externalEventTriggers; 
			}
		}

		internal int NoOfExternalEventTriggers 
		{
			get 
			{ 
				if (!HasExternalEventTriggers)
					return 0;
				return ExternalEventTriggers.NoOfTriggers; 
			}
		}

		/// <summary>
		/// Virtual, so a subclass may decide presence by something other than the null test on the
		/// field.
		/// </summary>
		protected virtual bool HasExternalEventTriggers { get { return this.externalEventTriggers != null; } }

	    protected virtual bool HasInternalEventTriggers { get { return this.internalEventTriggers != null; } }

        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedEventTriggers(this, sharedComponentFactory);
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        /// <summary>
        /// For each collection, a local one clears its own overrides; when there is none, the entry
        /// recorded for this object in the current session is removed instead.
        /// </summary>
        void ISharedComponent.RemoveSessionOverrides()
        {
            if (internalEventTriggers != null)
            {
                ((ISharedComponent)internalEventTriggers).RemoveSessionOverrides();
            }
            else
            {
                SessionOverrides.CurrentOverrides.RemoveInternalEventTriggers(this);
            }

            if (externalEventTriggers != null)
            {
                ((ISharedComponent)externalEventTriggers).RemoveSessionOverrides();
            }
            else
            {
                SessionOverrides.CurrentOverrides.RemoveExternalEventTriggers(this);
            }
        }

        /// <summary>
        /// Does nothing when no internal collection exists, so firing never allocates one.
        /// </summary>
        internal void FireInternalEventPropertyTriggers(PropertyName propertyName, Action<InternalEventHandlerConnection> action)
        {
            if (this.HasInternalEventTriggers)
                InternalEventTriggers.FirePropertyTriggers(propertyName, action);
        }

        internal void FireExternalEventPropertyTriggers(PropertyName propertyName, Action<ExternalEventHandlerConnection> action)
        {
            if (this.HasExternalEventTriggers)
                ExternalEventTriggers.FirePropertyTriggers(propertyName, action);
        }

        /// <summary>
        /// Passes the changed node along with the property to the collection's subtree and category
        /// firing, and is skipped when there is no collection.
        /// </summary>
        internal void FireInternalEventSubTreePropertyTriggers(DocumentNode changedNode, PropertyName propertyName, Action<InternalEventHandlerConnection> action)
        {
            if (this.HasInternalEventTriggers)
                InternalEventTriggers.FireSubTreeAndCategoryTriggers(changedNode, propertyName, action);
        }

        internal void FireExternalEventSubTreePropertyTriggers(DocumentNode changedNode, PropertyName propertyName, Action<ExternalEventHandlerConnection> action)
        {
            if (this.HasExternalEventTriggers)
                ExternalEventTriggers.FireSubTreeAndCategoryTriggers(changedNode, propertyName, action);
        }

        /// <summary>
        /// Each collection gets a delegate that turns an offending connection into text: internal
        /// connections use ToString, and external ones name the handler target's full type and
        /// method name.
        /// </summary>
        internal void ValidateNoEventTriggers(DocumentNode node)
        {
            if (HasInternalEventTriggers)
            {
                InternalEventTriggers.ValidateNoEventTriggers(node, delegate (InternalEventHandlerConnection internalEventHandlerConnection)
                {
                    return internalEventHandlerConnection.ToString();
                });
            }

            if (HasExternalEventTriggers)
            {
                ExternalEventTriggers.ValidateNoEventTriggers(node, delegate (ExternalEventHandlerConnection externalEventHandlerConnection)
                {
                    ExternalEventHandler eventHandler = externalEventHandlerConnection.EventHandler;
                    return Localization.Format("External event handler on a node of type '{0}' with method name '{1}'.", eventHandler.Target.GetType().FullName, eventHandler.Method.Name);
                });
            }
        }

        /// <summary>
        /// A plain instance cannot be unshared, so this throws unless a subclass overrides it.
        /// </summary>
        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }
    }
}
