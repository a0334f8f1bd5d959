/*
 * Supplies an action value from an expression implementation tagged with a DataFunctionInputType;
 * both are serialized under fixed keys, and only the expression implementation contributes managed
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableExpressionValueSource : SignableValueSource
	{
		public SignableExpressionValueSource(SignableDataFunctionInputExpressionImpl impl, DataFunctionInputType inputType)
		{
			this.impl = impl;
			this.inputType = inputType;
		}

		public SignableExpressionValueSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Both keys are read unconditionally, as the type has a single layout since it was
			// added at 56.
			impl = info.GetValue<SignableDataFunctionInputExpressionImpl>("Impl");
			inputType = info.GetValue<DataFunctionInputType>("InputType");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Impl", impl);
			info.AddValue("InputType", inputType);
		}

		public override void AddManagedExpressions(List<SignableManagedExpression> mangedExpressions)
		{
			impl.AddManagedExpressions(mangedExpressions);
		}

		private readonly SignableDataFunctionInputExpressionImpl impl;
		private readonly DataFunctionInputType inputType;
	}
}
