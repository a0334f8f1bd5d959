/*
 * Holds the inputs of an external action as a SignableImmutableList so they can be verified node
 * by node. At 58 the Inputs key changed from a typed ImmutableList<SignableExternalActionInput> to
 * a SignableImmutableList, so reading and writing convert between the two shapes depending on the
 * version. GetManagedExpressions gathers the managed expressions of every input in list order.
 * SignableExternalAction calls it on both the current and the signed collection to build its
 * substitution.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldRemoved(58, 0, "Inputs", typeof(ImmutableList<SignableExternalActionInput>))]
	[PersistenceCompatibilityFieldAdded(58, 0, "Inputs", typeof(SignableImmutableList))]
	internal sealed class SignableExternalActionInputCollection : SignableNode
	{
		public SignableExternalActionInputCollection(ImmutableList<SignableNode> inputs)
		{
			this.inputs = new SignableImmutableList(inputs);
		}

		public SignableExternalActionInputCollection(SerializationInfo info, StreamingContext context)
		{
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(SignableExternalActionInputCollection));
			if(persistedVersion.IsLessThan(58, 0))
			{
				ImmutableList<SignableExternalActionInput> oldList = info.GetValue<ImmutableList<SignableExternalActionInput>>("Inputs");
				// The old typed list is copied into an untyped builder so both stream versions end
				// up in the same field shape.
				ImmutableListBuilder<SignableNode> builder = new ImmutableListBuilder<SignableNode>(Array.Empty<SignableNode>());
				foreach(SignableExternalActionInput input in oldList)
				{
					builder.Add(input);
				}

				this.inputs = new SignableImmutableList(builder.Build());
			}
			else
			{
				inputs = info.GetValue<SignableImmutableList>("Inputs");
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (context.GetPersistingVersion().IsLessThan(58, 0))
			{
				// For older formats each node is cast back to SignableExternalActionInput to
				// rebuild the typed list those formats store.
				ImmutableListBuilder<SignableExternalActionInput> builder = new ImmutableListBuilder<SignableExternalActionInput>(Array.Empty<SignableExternalActionInput>());
				foreach(var input in this.inputs.SignableNodes)
				{
					builder.Add(input as SignableExternalActionInput);
				}

				info.AddValue("Inputs", builder.Build());
			}
			else
			{
				info.AddValue("Inputs", inputs);
			}
		}

		public List<SignableManagedExpression> GetManagedExpressions()
		{
			List<SignableManagedExpression> managedExpressions = new List<SignableManagedExpression>();
			foreach (SignableNode input in inputs.SignableNodes)
			{
				// Nodes that are not SignableExternalActionInput instances are passed over.
				if (input is SignableExternalActionInput externalActionInput)
				{
					externalActionInput.AddManagedExpressions(managedExpressions);
				}
			}
			return managedExpressions;
		}

		private readonly SignableImmutableList inputs;
	}
}
