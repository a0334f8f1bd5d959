using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Delegate of trigger declarer for reference properties.
	/// </summary>
	/// <param name="node">The target node that details on the triggers shall be declared for.</param>
	/// <returns>The declared trigger.</returns>
	[ApiVersion("2.0")]
	public delegate Trigger ReferenceTriggerDeclarer<T>(T node);

	/// <summary>
	/// Routes a change on changedNode's changedProperty to the node and property pairs that must be
	/// notified. An empty sequence notifies nothing.
	/// </summary>
	delegate IEnumerable<KeyValuePair<DocumentNode, PropertyName>> StatelessEventRouter(
		DocumentNode node, DocumentNode changedNode, PropertyName changedProperty);

	/// <summary>
	/// Stateless property computer which does not modify any nodes and does not depend on any global state.
	/// It computes a stateless property from an existing DocumentNode.
	/// </summary>
	/// <typeparam name="T">The property data type.</typeparam>
	/// <param name="documentNode">The node to use for computing the property.</param>
	/// <returns>The computed property.</returns>
	[ApiVersion("2.2.0")]
	public delegate T StatelessPropertyComputer<T>(DocumentNode documentNode);

	/// <summary>
	/// Delegate for a stateless dependency declarer.
	/// It adds triggers to stateless properties for when a stateless property is invalidated.
	/// </summary>
	/// <param name="documentNode">The node of type DocumentNode that the trigger should be attached to.</param>
	/// <returns>A trigger where start-method has been invoked.</returns>
	[ApiVersion("2.2.0")]
	public delegate Trigger StatelessDependencyDeclarer(DocumentNode documentNode);

	/// <summary>
	/// Applies a value of type T to a trigger. The value's meaning is set by each caller.
	/// </summary>
	delegate void TriggerAction<T>(Trigger trigger, T value);
}
