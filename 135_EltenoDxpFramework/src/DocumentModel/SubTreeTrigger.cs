/*
 * Trigger built from a document node, a node type and a set of property names. The constructor
 * validates the node, rejects Undoable node types and checks the property names against the type,
 * then keeps the node's snapshot multiplexor. Every add and remove call registers or unregisters
 * one subtree property trigger per property name. External and internal event handlers are
 * registered on the live node's trigger tables, and runtime invalidation targets on the
 * multiplexor. Add and remove calls therefore need the same connection or target to undo each
 * other.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal sealed class SubTreeTrigger : Trigger
	{
		DocumentNodeSnapshotMultiplexor nodeMux;
		PropertyName[] propertyNames;
		Type nodeType;

		private SubTreeTrigger(DocumentNode node, Type nodeType, PropertyName[] propertyNames)
		{
			Robustness.ValidateArgumentNotNull("node", node);
			ValidateTriggersMayBeSetUp(node);

			// Any type deriving from UndoableNodeBase is refused with an argument exception; other
			// types go on to the property-name check.
			if (typeof(UndoableNodeBase).IsAssignableFrom(nodeType))
				throw ExceptionHelper.Argument("The nodeType may not be an Undoable* class.");

			DocumentNode.ValidateProperyNameIsRelevantForNode(nodeType, propertyNames);
			this.nodeMux = node.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor;
			this.nodeType = nodeType;
			this.propertyNames = propertyNames;
		}

		[DoNotUseOutsideAssembly]
		internal static SubTreeTrigger InternalCreate(DocumentNode node, Type nodeType,
			PropertyName[] propertyNames)
		{
			return new SubTreeTrigger(node, nodeType, propertyNames);
		}

		internal override void AddExternal(
			ExternalEventHandlerConnection externalEventHandlerConnection)
		{
			foreach (PropertyName propertyName in propertyNames)
			{
				nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.AddSubTreePropertyTrigger(
					externalEventHandlerConnection, nodeType, propertyName);
			}
		}

		internal override void RemoveExternal(
			ExternalEventHandlerConnection externalEventHandlerConnection)
		{
			foreach (PropertyName propertyName in propertyNames)
			{
				nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.RemoveSubTreePropertyTrigger(
					externalEventHandlerConnection, nodeType, propertyName);
			}
		}

		internal override void AddInternal(
			InternalEventHandlerConnection internalEventHandlerConnection)
		{
			foreach (PropertyName propertyName in propertyNames)
			{
				nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.AddSubTreePropertyTrigger(
					internalEventHandlerConnection, nodeType, propertyName);
			}
		}

		internal override void RemoveInternal(
			InternalEventHandlerConnection internalEventHandlerConnection)
		{
			foreach (PropertyName propertyName in propertyNames)
			{
				nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.RemoveSubTreePropertyTrigger(
					internalEventHandlerConnection, nodeType, propertyName);
			}
		}

		internal override void AddRuntimePropertyValueDependencies(
			IThreadSafeInvalidationTarget runtimePropertyValue)
		{
			foreach (PropertyName propertyName in propertyNames)
			{
				nodeMux.AddRuntimeInvalidationSubTreePropertyTrigger(runtimePropertyValue,
					nodeType, propertyName);
			}
		}

		internal override void RemoveRuntimePropertyValueDependencies(
			IThreadSafeInvalidationTarget runtimePropertyValue)
		{
			foreach (PropertyName propertyName in propertyNames)
			{
				nodeMux.RemoveRuntimeInvalidationSubTreePropertyTrigger(runtimePropertyValue, nodeType,
					propertyName);
			}
		}

		/// <summary>
		/// Applies the action only to the live node behind the multiplexor.
		/// </summary>
		internal override void ApplyToNode(Action<Node> action)
		{
			action(nodeMux.LiveDocumentNode);
		}
	}
}
