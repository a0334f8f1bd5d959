/*
 * Binds one named property of one document node to event-handler connections and runtime
 * invalidation targets. The constructor checks the node, checks that triggers may be set up on it,
 * and checks that the property name is relevant for the node's type. It then keeps the node's
 * snapshot multiplexor rather than the node itself. Each Add and Remove method looks up the
 * multiplexor's live document node at call time and forwards the connection and the property name
 * to that node's external or internal trigger registry. Runtime invalidation dependencies go to
 * the multiplexor itself.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Internal utility class that lets trigger a handler when a certain property in a 
    /// specific node changes when a specific event occurs. 
    /// </summary>
    [DoNotUseOutsideAssembly] // Used by generated code.
    internal sealed class SinglePropertyTrigger: Trigger
    {
        /// <summary>
        /// Held instead of the node, and LiveDocumentNode is read from it on every call, so
        /// registrations go to whichever live node the multiplexor holds at that moment.
        /// </summary>
        private DocumentNodeSnapshotMultiplexor nodeMux;
        private PropertyName propertyName;

        /// <summary>
        /// Construct a SinglePropertyTrigger 
        /// This class listens to property changes in a specific node instance. It only listens to
        /// changes of a specific property.
        /// </summary>
        internal SinglePropertyTrigger(DocumentNode node, PropertyName propertyName)
        {
            Robustness.ValidateArgumentNotNull("node", node);
            ValidateTriggersMayBeSetUp(node);

            // Checked against node.GetType(), the node's concrete runtime type, before any state
            // is stored, so an unrelated property fails construction.
            DocumentNode.ValidateProperyNameIsRelevantForNode(node.GetType(), propertyName);

            this.nodeMux = node.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor;
            // Rejected here so that every later Add or Remove call can dereference nodeMux without
            // a check.
            if (nodeMux == null) throw new InvalidOperationException("Internal error: The node's SnapshotMultiplexor is null.");
            this.propertyName = propertyName;
        }

        [DoNotUseOutsideAssembly] // Used by generated code.
        internal static SinglePropertyTrigger InternalCreate(DocumentNode node, PropertyName propertyName)
        {
            return new SinglePropertyTrigger(node, propertyName);
        }

        /// <summary>
        /// Registers this connection for just this one property; RemoveExternal undoes it when
        /// given the same connection.
        /// </summary>
        internal override void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.AddPropertyTrigger(
                externalEventHandlerConnection,
                propertyName);
        }

        internal override void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.RemovePropertyTrigger(
                externalEventHandlerConnection,
                propertyName);
            }

        /// <summary>
        /// Same as AddExternal but on the internal trigger registry, which keeps internal and
        /// external handlers separate.
        /// </summary>
        internal override void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.AddPropertyTrigger(
                internalEventHandlerConnection,
                propertyName);
            }

        internal override void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.RemovePropertyTrigger(
                internalEventHandlerConnection,
                propertyName);
            }

        internal override void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue)
        {
            // Unlike handler connections, runtime dependencies are registered on the multiplexor
            // and not on the live node's trigger registry.
            nodeMux.AddRuntimeInvalidationPropertyTrigger(runtimePropertyValue, propertyName);
        }

        internal override void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue)
        {
            nodeMux.RemoveRuntimeInvalidationPropertyTrigger(runtimePropertyValue, propertyName);
        }

        internal override void ApplyToNode(Action<Elteno.Dxp.Framework.DocumentModel.Node> action)
        {
            // The action runs once, on the live node only.
            action(nodeMux.LiveDocumentNode);
        }
    }
}
