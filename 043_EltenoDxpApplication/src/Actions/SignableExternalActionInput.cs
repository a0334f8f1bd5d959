/*
 * Base class for the inputs of an external action, holding the name, required flag and description
 * that every input shares. Required and description were added at 58. Streams older than that read
 * back as required with an empty description, and saving in an older format writes only the name.
 * Subclasses supply their managed expressions and extend VerifyConsistencyCore, which here rejects
 * a signed node of another type and compares the three shared fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "Description", typeof(string))]
	[PersistenceCompatibilityFieldAdded(58, 0, "Required", typeof(bool))]
	internal abstract class SignableExternalActionInput : SignableNode
	{
		protected SignableExternalActionInput(string name, bool required, string description)
		{
			this.name = name;
			this.required = required;
			this.description = description;
		}

		protected SignableExternalActionInput(SerializationInfo info, StreamingContext context)
		{
			name = info.GetString("Name");
			// The version is taken for this base type, so it is independent of the version a
			// subclass such as SignableDataViewInput checks for its own fields.
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(SignableExternalActionInput));
			if(persistedVersion.IsLessThan(58, 0))
			{
				required = true;
				description = string.Empty;
				return;
			}
			required = info.GetValue<bool>("Required");
			description = info.GetString("Description");
		}

		public abstract void AddManagedExpressions(List<SignableManagedExpression> managedExpressions);
		protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
		{
			if(!(signedSignable is SignableExternalActionInput input))
			{
				context.AddError(InconsistentReason.TypeDiffer, $"{GetType()} != {signedSignable.GetType()}");
				return;
			}
			AddErrorIfNotEqual(context, this.name, input.name, nameof(this.name));
			AddErrorIfNotEqual(context, this.required, input.required, nameof(this.required));
			AddErrorIfNotEqual(context, this.description, input.description, nameof(this.description));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Name", name);
			if(context.GetPersistingVersion().IsGreaterThanOrEqual(58, 0))
			{
				info.AddValue("Required", required);
				info.AddValue("Description", description);
			}
		}

		private readonly string name;
		private readonly string description;
		private readonly bool required;
	}
}
