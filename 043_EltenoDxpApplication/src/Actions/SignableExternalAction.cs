/*
 * Represents a signed external action: name, description, endpoint, icon type and a collection of
 * inputs, serialized field by field. VerifyConsistency is the entry point for comparing it with a
 * signed copy. It gathers managed expressions from both input collections and pairs them into a
 * substitution context; only then does it walk the fields through VerifyConsistencyCore. For file
 * formats 120 and 121 the fields are compared here one by one, with mesh endpoints compared by a
 * looser equality, while other formats are left to the base implementation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableExternalAction : SignableNode
	{
		public SignableExternalAction(string name, string description, ExternalActionEndPoint endPoint, IconType iconType, SignableExternalActionInputCollection inputs)
		{
			this.name = name;
			this.description = description;
			this.endPoint = endPoint;
			this.iconType = iconType;
			this.inputs = inputs;
		}

		public SignableExternalAction(SerializationInfo info, StreamingContext context)
		{
			name = info.GetString("Name");
			description = info.GetString("Description");
			endPoint = (ExternalActionEndPoint) info.GetValue("EndPoint", typeof(ExternalActionEndPoint));
			iconType = (IconType)info.GetValue("IconType", typeof(IconType));
			inputs = info.GetValue<SignableExternalActionInputCollection>("Inputs");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", name);
			info.AddValue("Description", description);
			info.AddValue("EndPoint", endPoint);
			info.AddValue("IconType", iconType);
			info.AddValue("Inputs", inputs);
		}

		public ConsistencyVerificationResult VerifyConsistency(SignableExternalAction signedExternalAction, string fileFormatVersion)
		{
			List<SignableManagedExpression> impl = inputs.GetManagedExpressions();
			List<SignableManagedExpression> oldImpl = signedExternalAction.inputs.GetManagedExpressions();
			// Pairing the current and signed expressions must succeed before any field is
			// compared, because the comparison writes its errors into the context this call
			// produces; a failed pairing is returned as is.
			var result = SignableManagedExpression.TryCreateSubstitution(impl, oldImpl, out var context);
			if(!result.IsConsistent())
			{
				return result;
			}

			// The action's frame gets an empty name, as it is the outermost node compared.
			using (context.NewFrame(string.Empty, GetType()))
			{
				VerifyConsistencyCore(context, signedExternalAction, fileFormatVersion);
				return context.GetVerificationResult();
			}
		}

		protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
		{
			if(fileFormatVersion != FileMetadata.FileFormatVersion120 && fileFormatVersion != FileMetadata.FileFormatVersion121)
			{
				base.VerifyConsistencyCore(context, signedSignable, fileFormatVersion);
				return;
			}
			// A signed node of another type is reported once and nothing further is compared.
			if(!(signedSignable is SignableExternalAction signedAction))
			{
				context.AddError(InconsistentReason.TypeDiffer, $"{GetType()} != {signedSignable.GetType()}");
				return;
			}
			AddErrorIfNotEqual(context, name, signedAction.name, nameof(name));
			AddErrorIfNotEqual(context, description, signedAction.description, nameof(description));
			AddErrorIfNotEqual(context, iconType, signedAction.iconType, nameof(iconType));
			inputs.VerifyConsistency(context, signedAction.inputs, fileFormatVersion);
			using(context.NewFrame("endPoint", endPoint.GetType()))
			{
				if(endPoint is MeshActionEndPoint meshEndPoint)
				{
					// Mesh endpoints use EqualsWithGsbcAllowedToBeNull instead of plain equality;
					// any other endpoint type falls back to AddErrorIfNotEqual.
					if (!meshEndPoint.EqualsWithGsbcAllowedToBeNull(signedAction.endPoint))
					{
						context.AddError(InconsistentReason.EqualsDiffer, $"{endPoint} != {signedAction.endPoint}");
					}
				}
				else
				{
					AddErrorIfNotEqual(context, endPoint, signedAction.endPoint, nameof(endPoint));
				}
			}
		}

		private readonly string name;
		private readonly string description;
		private readonly ExternalActionEndPoint endPoint;
		private readonly IconType iconType;
		private readonly SignableExternalActionInputCollection inputs;

		/// <summary>
		/// Read-only accessors for the stored fields; the inputs collection has no accessor.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		public string Description
		{
			get { return description; }
		}

		public ExternalActionEndPoint ExternalActionEndPoint
		{
			get { return endPoint; }
		}

		public IconType IconType
		{
			get { return iconType; }
		}
	}
}
