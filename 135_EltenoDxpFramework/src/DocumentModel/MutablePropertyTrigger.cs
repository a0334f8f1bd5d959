/*
 * Makes a node react to another mutable property in two ways. It registers each connection or
 * invalidation target, together with the declarer, with the property's trigger host. It also
 * forwards the same call to a SinglePropertyTrigger on that property. Every add and remove method
 * calls the host first and the property trigger second. The constructor checks its arguments and
 * whether triggers may be set up on the node, and fails when the node has no host for the property
 * with element type T.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
    /// <summary>
    /// This class is used to create a trigger mechanism between mutable properties.
    /// 
    /// I.e. declares that a certain mutable property depends on the value of another mutable property.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class MutablePropertyTrigger<T> : Trigger {
        /// <summary>
        /// Passed along unchanged with every host call; this class never invokes it.
        /// </summary>
        private readonly ReferenceTriggerDeclarer<T> declarer;
        private readonly Trigger propertyTrigger;
        private IMutablePropertyTriggerHost<T> mutablePropertyTriggerHost;

        private MutablePropertyTrigger(DocumentNode node, PropertyName propertyName, ReferenceTriggerDeclarer<T> declarer) {
            Robustness.ValidateArgumentNotNull("node", node);
            Robustness.ValidateArgumentNotNull("propertyName", propertyName);
            Robustness.ValidateArgumentNotNull("declarer", declarer);

            ValidateTriggersMayBeSetUp(node);

            this.declarer = declarer;
            // The host is looked up by property name and type T; a null result, such as from a
            // wrong type argument, ends construction with ArgumentException.
            mutablePropertyTriggerHost = node.DocumentNodeInternals.GetMutablePropertyTriggerHost<T>(propertyName);
            if (mutablePropertyTriggerHost == null) {
                throw new ArgumentException("The mutable property could not be found. Maybe you specified the wrong type?");
            }
            // Created last, only after the host was found.
            propertyTrigger = SinglePropertyTrigger.InternalCreate(node, propertyName);
        }

        /// <summary>
        /// Only way to construct, since the constructor is private.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static MutablePropertyTrigger<T> InternalCreate(DocumentNode node, PropertyName propertyName, ReferenceTriggerDeclarer<T> declarer) {
            return new MutablePropertyTrigger<T>(node, propertyName, declarer);
        }

        internal override void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection) {
            mutablePropertyTriggerHost.AddExternal(externalEventHandlerConnection, declarer);
            propertyTrigger.AddExternal(externalEventHandlerConnection);
        }

        internal override void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection) {
            mutablePropertyTriggerHost.RemoveExternal(externalEventHandlerConnection, declarer);
            propertyTrigger.RemoveExternal(externalEventHandlerConnection);
        }

        internal override void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection) {
            mutablePropertyTriggerHost.AddInternal(internalEventHandlerConnection, declarer);
            propertyTrigger.AddInternal(internalEventHandlerConnection);
        }

        internal override void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection) {
            mutablePropertyTriggerHost.RemoveInternal(internalEventHandlerConnection, declarer);
            propertyTrigger.RemoveInternal(internalEventHandlerConnection);
        }

        internal override void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue) {
            mutablePropertyTriggerHost.AddInvalidation(runtimePropertyValue, declarer);
            propertyTrigger.AddRuntimePropertyValueDependencies(runtimePropertyValue);
        }

        internal override void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue) {
            mutablePropertyTriggerHost.RemoveInvalidation(runtimePropertyValue, declarer);
            propertyTrigger.RemoveRuntimePropertyValueDependencies(runtimePropertyValue);
        }

        /// <summary>
        /// Empty: this trigger passes no node to the action.
        /// </summary>
        internal override void ApplyToNode(Action<Node> action) {
        }

        /// <summary>
        /// The host is swapped for the factory's counterpart, so a shared document's trigger talks
        /// to the shared host rather than the original one.
        /// </summary>
        internal override void AdaptForSharing(SharedComponentFactory sharedComponentFactory) {
            base.AdaptForSharing(sharedComponentFactory);
            propertyTrigger.AdaptForSharing(sharedComponentFactory);
            sharedComponentFactory.Get(mutablePropertyTriggerHost, value => mutablePropertyTriggerHost = value);
        }
    }
}
