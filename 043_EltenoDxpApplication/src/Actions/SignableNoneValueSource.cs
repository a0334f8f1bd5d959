/*
 * A value source with no value and no expressions: it stores no fields beyond the base class and
 * adds nothing when managed expressions are collected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(58, 0)]
	internal sealed class SignableNoneValueSource : SignableValueSource
	{
		public SignableNoneValueSource()
		{
		}

		public SignableNoneValueSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override void AddManagedExpressions(List<SignableManagedExpression> mangedExpressions)
		{
			// do nothing - there are no expressional dependencies
		}
	}
}
