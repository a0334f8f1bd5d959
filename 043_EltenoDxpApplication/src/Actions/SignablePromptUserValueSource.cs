/*
 * A value source that asks the user for a value, storing a label, a description and a boolean
 * default. Label and description were added at 58 and the boolean default at 60. Streams older
 * than each threshold read back empty strings and false, and saving in an older format omits the
 * fields that format lacks. It contributes no managed expressions.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "Label", typeof(string))]
	[PersistenceCompatibilityFieldAdded(58, 0, "Description", typeof(string))]
	[PersistenceCompatibilityFieldAdded(60, 0, "BooleanDefaultValue", typeof(bool))]
	internal sealed class SignablePromptUserValueSource : SignableValueSource
	{
		public SignablePromptUserValueSource(string label, string description, bool booleanDefaultValue)
		{
			this.label = label;
			this.description = description;
			this.booleanDefaultValue = booleanDefaultValue;
		}

		public SignablePromptUserValueSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The two version checks are independent, so a stream at 58 or 59 gets its label and
			// description but a false default.
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(SignablePromptUserValueSource));
			if (persistedVersion.IsGreaterThanOrEqual(58, 0))
			{
				label = info.GetString("Label");
				description = info.GetString("Description");
			}
			else
			{
				label = string.Empty;
				description = string.Empty;
			}
			if(persistedVersion.IsGreaterThanOrEqual(60, 0))
			{
				booleanDefaultValue = info.GetBoolean("BooleanDefaultValue");
			}
			else
			{
				booleanDefaultValue = false;
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Writing is keyed to the version being persisted, mirroring the two thresholds used
			// when reading.
			PersistenceVersionAttribute goingToSaveAs = context.GetPersistingVersion();
			if (goingToSaveAs.IsGreaterThanOrEqual(58, 0))
			{
				info.AddValue("Label", label);
				info.AddValue("Description", description);
			}
			if(goingToSaveAs.IsGreaterThanOrEqual(60, 0))
			{
				info.AddValue("BooleanDefaultValue", booleanDefaultValue);
			}
		}

		public override void AddManagedExpressions(List<SignableManagedExpression> mangedExpressions)
		{
			// do nothing - there are no expressional dependencies
		}

		private readonly string label;
		private readonly string description;
		private readonly bool booleanDefaultValue;
	}
}
