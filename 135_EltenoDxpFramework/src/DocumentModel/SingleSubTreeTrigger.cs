/*
 * Binds one property on nodes of a given type within the sub-tree under a document node to handler
 * connections and runtime invalidation targets. The constructor refuses Undoable* node types and
 * validates the property name against the given type rather than the root node's type. It then
 * stores the root's snapshot multiplexor, the type and the property name. Each Add and Remove
 * method passes the connection, the type and the property to the sub-tree trigger registry of the
 * multiplexor's current live document node. Runtime dependencies go to the multiplexor directly.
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
    /// sub-tree node changes when a specific event occurs. 
    /// </summary>
    [DoNotUseOutsideAssembly] // Used by generated code.
    internal sealed class SingleSubTreeTrigger : Trigger
    {
        private DocumentNodeSnapshotMultiplexor nodeMux;
        private PropertyName propertyName;
        /// <summary>
        /// The node type whose instances in the sub-tree are watched; it is passed with every
        /// registration and removal.
        /// </summary>
        private Type nodeType;

        /// <summary>
        /// Construct a SingleSubTreeTrigger 
        /// This class listens to property changes in a sub-tree of nodes that are of a certain type. It only listens to
        /// changes of a specific property.
        /// </summary>
        internal SingleSubTreeTrigger(DocumentNode node, Type nodeType, PropertyName propertyName)
        {
            Robustness.ValidateArgumentNotNull("node", node);
            ValidateTriggersMayBeSetUp(node);
            // Any type assignable to UndoableNodeBase is refused, so subclasses of it are rejected
            // too, not only the base class.
            if (typeof(UndoableNodeBase).IsAssignableFrom(nodeType)) throw ExceptionHelper.Argument("The nodeType may not be an Undoable* class.");
            // Validated against nodeType, not against node.GetType(), because the property belongs
            // to the watched sub-tree nodes rather than to the root.
            DocumentNode.ValidateProperyNameIsRelevantForNode(nodeType, propertyName);
            // Only the root node's multiplexor is kept; the type and the property travel with each
            // call into the live node's registry.
            this.nodeMux = node.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor;
            this.nodeType = nodeType;
            this.propertyName = propertyName;
        }

        [DoNotUseOutsideAssembly] // Used by generated code.
        internal static SingleSubTreeTrigger InternalCreate(DocumentNode node, Type nodeType, PropertyName propertyName)
        {
            return new SingleSubTreeTrigger(node, nodeType, propertyName);
        }


        /// <summary>
        /// Registers the external connection for this type-and-property pair under the live root;
        /// RemoveExternal needs the same connection to undo it.
        /// </summary>
        internal override void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.AddSubTreePropertyTrigger(externalEventHandlerConnection,
                nodeType,
                propertyName);
        }

        internal override void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection)
        {
nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.RemoveSubTreePropertyTrigger(externalEventHandlerConnection,
                nodeType,
                propertyName);
        }

        /// <summary>
        /// The internal counterpart of AddExternal, kept in a separate registry from the external
        /// handlers.
        /// </summary>
        internal override void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.AddSubTreePropertyTrigger(internalEventHandlerConnection,
                nodeType,
                propertyName);
        }

        internal override void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection)
        {
            nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.RemoveSubTreePropertyTrigger(
                internalEventHandlerConnection,
                nodeType,
                propertyName);
        }

        internal override void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue)
        {
            // Runtime dependencies carry the type filter too, but go to the multiplexor rather
            // than to the live node's trigger registry.
            nodeMux.AddRuntimeInvalidationSubTreePropertyTrigger(runtimePropertyValue, nodeType, propertyName);
        }

        internal override void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue)
        {
            nodeMux.RemoveRuntimeInvalidationSubTreePropertyTrigger(runtimePropertyValue, nodeType, propertyName);
        }

        internal override void ApplyToNode(Action<Elteno.Dxp.Framework.DocumentModel.Node> action)
        {
            // The action gets only the sub-tree root's live node, not each matching node in the
            // sub-tree.
            action(nodeMux.LiveDocumentNode);
        }
    }
}
