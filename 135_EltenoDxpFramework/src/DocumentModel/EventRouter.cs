/*
 * Forwards property changes seen on an owner node to runtime properties on other nodes. When the
 * property is activated, it asks its dependency declarer for a trigger and registers itself on
 * that trigger. It unregisters when an ancestor is detached or invalidated. When the trigger
 * fires, the route delegate maps the changed node and property to target node/property pairs. Each
 * target gets a queued event and fires its own invalidation triggers for the same view key.
 * Sharing wraps the router in SharedEventRouter, and the copy constructor gets the shared
 * counterpart of the trigger. Unsharing this base type throws.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// An object that routes a property event from an owner to zero or more nodes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EventRouter : INotPersistedProperty, IDocumentNodeChild, ISharedComponent, IThreadSafeInvalidationTarget, ITriggerTarget
    {

        /// <summary>
        /// Called with the owner on each activation to build a fresh trigger.
        /// </summary>
        private readonly StatelessDependencyDeclarer dependencyDeclarer;
        private readonly DocumentNode owner;
        /// <summary>
        /// Given the owner, the changed node and the changed property name, it returns the target
        /// node/property pairs that should be notified.
        /// </summary>
        private readonly StatelessEventRouter routeMethod;
        /// <summary>
        /// Null until SetUpTriggers runs, and set back to null by TearDownTriggers.
        /// </summary>
        private Trigger trigger;

        [DoNotUseOutsideAssembly]
        internal EventRouter(DocumentNode owner, StatelessEventRouter routeMethod, StatelessDependencyDeclarer dependencyDeclarer)
        {
            this.owner = owner;
            this.routeMethod = routeMethod;
            this.dependencyDeclarer = dependencyDeclarer;
            this.trigger = null;
        }

        /// <summary>
        /// Copies the delegates and owner, and gets the trigger through the factory.
        /// </summary>
        internal EventRouter(EventRouter other, SharedComponentFactory sharedComponentFactory)
        {
            this.owner = other.owner;
            this.routeMethod = other.routeMethod;
            this.dependencyDeclarer = other.dependencyDeclarer;
            // The trigger is assigned inside the factory's callback rather than from a return
            // value, so this.trigger is set whenever the factory calls it back.
            sharedComponentFactory.Get(other.trigger,
                shared =>
                {
                    this.trigger = shared;
                });
        }

        /// <summary>
        /// The router has no property name of its own.
        /// </summary>
        PropertyName INotPersistedProperty.PropertyName
        {
            get
            {
                return null;
            }
        }

        protected virtual Trigger Trigger
        {
            get
            {
                return trigger;
            }
            set
            { 
                trigger = value; 
            }
        }

        /// <summary>
        /// Both activation paths rebuild the trigger from the owner's current state.
        /// </summary>
        void INotPersistedProperty.Activate(int firstGeneration)
        {
            SetUpTriggers();
        }

        void INotPersistedProperty.ActivateForConfigureForRuntimeAttach()
        {
            SetUpTriggers();
        }

        /// <summary>
        /// Both detach and invalidate paths remove the trigger registration. The isStreaming flag
        /// is not used.
        /// </summary>
        void INotPersistedProperty.OnAncestorDetachedOrInvalidated(bool isStreaming)
        {
            TearDownTriggers();
        }

        void INotPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach()
        {
            TearDownTriggers();
        }

        void INotPersistedProperty.ReleaseValueManager()
        {
        }

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        /// <summary>
        /// Removes this router's value from the current session overrides in a thread-safe way.
        /// </summary>
        void ISharedComponent.RemoveSessionOverrides()
        {
            SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
        }

        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedEventRouter(this, sharedComponentFactory);
        }
        void IThreadSafeInvalidationTarget.OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
        {
            // Runs the route delegate once per firing and notifies every pair it yields. An empty
            // result does nothing.
            foreach (KeyValuePair<DocumentNode, PropertyName> eventTarget in routeMethod.Invoke(owner, changedProperty.Node, changedProperty.PropertyName))
            {
                DocumentNode node = eventTarget.Key;
                PropertyName propertyName = eventTarget.Value;
                // The event is queued with a null value, carrying the trace of the change that
                // caused it.
                node.EnqueueEventForNotPersistedProperty(propertyName, null, changedProperty.Trace);
                // The invalidation is raised with the view key, level and reason from the original
                // change, so each target is invalidated in the same view and at the same level.
                node.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(propertyName, changedProperty.DocumentViewKey, invalidationLevel, invalidationReason, false, changedProperty.Trace);
            }
        }

        /// <summary>
        /// In this base type unsharing is not supported and always throws. A virtual override can
        /// supply it.
        /// </summary>
        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }

        private void SetUpTriggers()
        {
            // The trigger has to be assigned before it registers this router, because the next
            // line reads it back through the property.
            this.Trigger = dependencyDeclarer(owner);
            this.Trigger.AddRuntimePropertyValueDependencies(this);
        }

        private void TearDownTriggers()
        {
            // Expects SetUpTriggers to have run first, since it unregisters from the current
            // trigger before clearing it.
            this.Trigger.RemoveRuntimePropertyValueDependencies(this);
            this.Trigger = null;
        }
    }
}
