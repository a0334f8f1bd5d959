using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.NameMappers
{
	/// <summary>
	/// A mapper reference that can be used in a <see cref="MapperReference"/> to refer to a function expression function node.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14)]
	internal sealed class DataFunctionExpressionNodeReference : MapperReference
	{
		private readonly UndoableCrossReferenceProperty<DataFunctionExpressionFunctionNode> reference;

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="value">the expression.</param>
		public DataFunctionExpressionNodeReference(DataFunctionExpressionFunctionNode value)
		{
			CreateProperty(PropertyNames.Reference, out reference, value);
			// Called on both creation paths because relays are never persisted.
			InitRuntimeNodes();
		}

		private DataFunctionExpressionNodeReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out reference);
			InitRuntimeNodes();
		}

		/// <summary>
		/// Property: The containing function.
		/// </summary>
		public DataFunctionExpressionFunctionNode Reference
		{
			get { return reference.Value; }
			private set { reference.Value = value; }
		}

		/// <summary>
		/// See <see cref="MapperReference.Identifier"/> for info.
		/// </summary>
		public override string Identifier
		{
			get
			{
				if (Reference == null)
				{
					// An empty name stands for a missing function, so callers can't tell it apart
					// from a function whose name is empty.
					return string.Empty;
				}

				return Reference.Value.Name;
			}
		}

		/// <summary>
		/// See <see cref="MapperReference.HasReference"/> for info.
		/// </summary>
		public override bool HasReference
		{
			get
			{
				return Reference != null;
			}
		}

		/// <summary>
		/// See <see cref="MapperReference.ComputeHashValue()"/> for info.
		/// </summary>
		public override HashValue ComputeHashValue()
		{
			HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
			// With no reference the hash comes from an empty builder, so every unset reference of
			// this type gets the same hash.
			if (reference.Value != null)
			{
				DataFunctionExpressionFunction function = reference.Value.Value;
				hashValueBuilder.Add(function.Name);
				hashValueBuilder.Add(function.ReturnType.Name);
				hashValueBuilder.Add(function.Script);
				// Approval stamps are part of the hash, so approving a script again changes the
				// hash even when the script text stays the same.
				hashValueBuilder.Add(function.TrustApproval.ApprovalStamp);
				hashValueBuilder.Add(function.TrustApproval.AdditionalApprovalStampsJoined);
				hashValueBuilder.Add(function.TypeIdentifier.Name);
			}
			return hashValueBuilder.Build();
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, reference);
		}

		private static readonly StatelessDependencyDeclarer ValuesTrigger = ValuesTrigger_;

		private static readonly StatelessDependencyDeclarer NameTrigger = NameTrigger_;

		private static readonly ReferenceTriggerDeclarer<DataFunctionExpressionFunctionNode> ValuesReferenceTrigger = ValuesReferenceTrigger_;

		private static Trigger ValuesTrigger_(DocumentNode node)
		{
			// Follows the Reference property, so the relay moves to a new function node when the
			// reference changes.
			return Trigger.CreateMutablePropertyTrigger(node,
				Columns.MapperReference.PropertyNames.Reference,
				ValuesReferenceTrigger);
		}

		private static Trigger NameTrigger_(DocumentNode node)
		{
			// Watches only the Reference property itself, so a name change inside the referenced
			// function does not fire this trigger.
			return Trigger.CreatePropertyTrigger(node,
				new PropertyName[] { Columns.MapperReference.PropertyNames.Reference });
		}

		private static Trigger ValuesReferenceTrigger_(DataFunctionExpressionFunctionNode referencedFunction)
		{
			return Trigger.CreatePropertyTrigger(referencedFunction,
				new PropertyName[] { DataFunctionExpressionFunctionNode.PropertyNames.Value });
		}

		private void InitRuntimeNodes()
		{
			CreateEventRelay(Columns.MapperReference.PropertyNames.Values,
				ValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(Columns.MapperReference.PropertyNames.Name,
				NameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			// Properties is relayed with the same trigger as Values, so any change to the function
			// value reports both.
			CreateEventRelay(Columns.MapperReference.PropertyNames.Properties,
				ValuesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="DataFunctionExpressionNodeReference"/>.
		/// </summary>
		public new abstract class PropertyNames : Columns.MapperReference.PropertyNames
		{
			/// <summary>
			/// Don't instantiate these.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
