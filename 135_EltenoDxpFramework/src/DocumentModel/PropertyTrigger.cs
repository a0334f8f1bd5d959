/*
 * Trigger that fires when any of a set of named properties on one document node changes. Each add
 * or remove call forwards the connection or invalidation target once per property name, to the
 * live node's external or internal event triggers or to the node's snapshot multiplexor, so a
 * removal undoes the matching addition name by name.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	
	[DoNotUseOutsideAssembly]
	internal sealed class PropertyTrigger : Trigger {

		private DocumentNodeSnapshotMultiplexor nodeMux;
		private PropertyName[] propertyNames;

		/// <summary>
		/// Validation runs before anything is stored: node not null, triggers allowed on it, each
		/// name relevant to the node's type, and a multiplexor present.
		/// </summary>
		private PropertyTrigger(DocumentNode node, params PropertyName[] propertyNames) {
			Robustness.ValidateArgumentNotNull("node", node);
			Trigger.ValidateTriggersMayBeSetUp(node);

			DocumentNode.ValidateProperyNameIsRelevantForNode(node.GetType(), propertyNames);

			nodeMux = node.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor;
			if(nodeMux == null) {
				throw ExceptionHelper.InvalidOperation("Internal error: The node's SnapshotMultiplexor is null.");
			}

			// Copies the names into a private array so later changes to the caller's array do not
			// alter what this trigger listens to.
			this.propertyNames = new PropertyName[propertyNames.Length];
			for(int i = 0; i < propertyNames.Length; i++) {
				this.propertyNames[i] = propertyNames[i];
			}
		}

		[DoNotUseOutsideAssembly]
		internal static PropertyTrigger InternalCreate(DocumentNode node, params PropertyName[] propertyNames) {
			return new PropertyTrigger(node, propertyNames);
		}

		
		/// <summary>
		/// With an empty name list nothing is registered here.
		/// </summary>
		internal override void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection) {
			foreach(PropertyName name in propertyNames) {
				nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.AddPropertyTrigger(externalEventHandlerConnection, name);
			}
		}

		
		internal override void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection) {
			foreach(PropertyName name in propertyNames) {
				nodeMux.LiveDocumentNode.EventTriggers.ExternalEventTriggers.RemovePropertyTrigger(externalEventHandlerConnection, name);
			}
		}

		
		internal override void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection) {
			foreach(PropertyName name in propertyNames) {
				nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.AddPropertyTrigger(internalEventHandlerConnection, name);
			}
		}

		
		internal override void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection) {
			foreach(PropertyName name in propertyNames) {
				nodeMux.LiveDocumentNode.EventTriggers.InternalEventTriggers.RemovePropertyTrigger(internalEventHandlerConnection, name);
			}
		}

		
		/// <summary>
		/// Runtime invalidation dependencies go through the multiplexor itself rather than through
		/// the live node's event triggers.
		/// </summary>
		internal override void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue) {
			foreach(PropertyName name in propertyNames) {
				nodeMux.AddRuntimeInvalidationPropertyTrigger(runtimePropertyValue, name);
			}
		}

		
		internal override void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue) {
			foreach(PropertyName name in propertyNames) {
				nodeMux.RemoveRuntimeInvalidationPropertyTrigger(runtimePropertyValue, name);
			}
		}

		internal override void ApplyToNode(Action<Node> action) {
			action(nodeMux.LiveDocumentNode);
		}
	}
}
