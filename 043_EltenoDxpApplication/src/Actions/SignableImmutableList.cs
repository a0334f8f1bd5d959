/*
 * Wraps an ImmutableList<SignableNode> so that a list can be serialized and verified like any
 * other signable node. Verification stops after one error if the signed node is not a list or the
 * counts differ; 3 nodes against 2, for example, gives one CountDiffer error and no element
 * errors. Otherwise each pair at the same index is compared in its own frame, named like
 * "signableNodes[0]".
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(58, 0)]
	internal sealed class SignableImmutableList : SignableNode
	{
		public SignableImmutableList(ImmutableList<SignableNode> signableNodes)
		{
			this.signableNodes = signableNodes;
		}

		public SignableImmutableList(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.signableNodes = info.GetValue<ImmutableList<SignableNode>>("SignableNodes");
		}

		protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
		{
			SignableImmutableList other = signedSignable as SignableImmutableList;
			if(other == null)
			{
				context.AddTypeError(this, signedSignable);
				return;
			}

			if(signableNodes.Count != other.signableNodes.Count)
			{
				context.AddError(InconsistentReason.CountDiffer, $"{signableNodes.Count} != {other.signableNodes.Count}");
				return;
			}

			for(int i = 0; i < signableNodes.Count; i++)
			{
				using(context.NewFrame($"{nameof(signableNodes)}[{i}]", signableNodes[i].GetType()))
				{
					// Elements are matched by position, so a reordered list is reported as
					// differing elements.
					signableNodes[i].VerifyConsistency(context, other.signableNodes[i], fileFormatVersion);
				}
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("SignableNodes", signableNodes);
		}

		public ImmutableList<SignableNode> SignableNodes => signableNodes;

		private readonly ImmutableList<SignableNode> signableNodes;
	}
}
