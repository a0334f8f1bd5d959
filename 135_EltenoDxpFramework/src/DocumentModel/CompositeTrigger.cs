/*
 * Combines several triggers into one that forwards every registration, removal, dependency and
 * node operation to each of its sub-triggers in array order. Null entries are dropped once at
 * construction, so the forwarding loops never test for null. An empty or all-null input gives a
 * trigger whose operations do nothing.
 */
using System;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Trigger of triggers.
    /// The trigger will fire if any of its sub-triggers fires.
    /// All sub-triggers must be of the same type.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CompositeTrigger : Trigger
    {
        private Trigger[] triggers;

        /// <summary>
        /// Where plus ToArray builds a new array, so later changes to the caller's array do not
        /// reach this trigger.
        /// </summary>
        private CompositeTrigger(Trigger[] triggers)
        {
            this.triggers = triggers.Where(t => t != null).ToArray();
        }

        /// <summary>
        /// This factory is the only way to get an instance, because the constructor is private.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static CompositeTrigger InternalCreate(Trigger[] triggers)
        {
            return new CompositeTrigger(triggers);
        }

        internal override void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            foreach (var t in triggers)
            {
                t.AddExternal(externalEventHandlerConnection);
            }
        }

        /// <summary>
        /// Removal walks the same sub-triggers as AddExternal, so passing the same connection
        /// undoes the registration on all of them.
        /// </summary>
        internal override void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            foreach (var t in triggers)
            {
                t.RemoveExternal(externalEventHandlerConnection);
            }
        }

        internal override void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection)
        {
            foreach (var t in triggers)
            {
                t.AddInternal(internalEventHandlerConnection);
            }
        }

        internal override void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection)
        {
            foreach (var t in triggers)
            {
                t.RemoveInternal(internalEventHandlerConnection);
            }
        }

        /// <summary>
        /// The same invalidation target goes to every sub-trigger;
        /// RemoveRuntimePropertyValueDependencies must get that same target to undo it on all of
        /// them.
        /// </summary>
        internal override void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue)
        {
            foreach (var t in triggers)
            {
                t.AddRuntimePropertyValueDependencies(runtimePropertyValue);
            }
        }

        internal override void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue)
        {
            foreach (var t in triggers)
            {
                t.RemoveRuntimePropertyValueDependencies(runtimePropertyValue);
            }
        }

        internal override void ApplyToNode(Action<Node> action)
        {
            foreach (var t in triggers)
            {
                t.ApplyToNode(action);
            }
        }

        /// <summary>
        /// The base adaptation runs first, and then each sub-trigger is adapted with the same
        /// factory.
        /// </summary>
        internal override void AdaptForSharing(SharedComponentFactory sharedComponentFactory)
        {
            base.AdaptForSharing(sharedComponentFactory);
            foreach (var t in triggers)
            {
                t.AdaptForSharing(sharedComponentFactory);
            }
        }
    }
}
