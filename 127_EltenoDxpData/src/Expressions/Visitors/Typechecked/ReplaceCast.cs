/*
 * Folds casts in a typechecked expression tree. A cast of a constant or null constant is evaluated
 * at once and replaced by the converted constant. Any other cast node becomes a Cast function call
 * whose method is built from the source and target data types. Single-argument calls whose
 * operator name is Cast$ followed by the argument's type name are folded the same way when the
 * argument is a constant. Conversions that produce null become typed null constants.
 */
using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using V2 = Elteno.Dxp.Data.Computations.CalculationMethods;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
	/// <summary>
	/// This class goes over a <see cref="TypecheckedSqlAst"/> and replaces casts of constants with the converted constants,
	/// and other cast expressions with calls to the Cast function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReplaceCast : TypecheckedCreator
	{
		/// <summary>
		/// Only passed on to each creator made by GetNewCreator.
		/// </summary>
		private readonly CxxSession session;

		#region Constructors
		/// <summary>
		/// Creates a new expression creator that does not touch aliases
		/// </summary>
		/// <param name="session">The session to create the new expression in</param>
		/// <param name="usedPreprocessorVariables">Which preprocessor variables the expression is using, used to generate <see cref="ColumnOrigin"/>.</param>
		public ReplaceCast(CxxSession session, UsedPreprocessorVariables usedPreprocessorVariables)
			: this(session, CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
		{
		}

		private ReplaceCast(CxxSession session, ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin) : base(preprocessorOrigin)
		{
			this.session = session;
		}

		/// <inheritdoc/>
		public override TypecheckedCreator GetNewCreator()
		{
			return new ReplaceCast(session, PreprocessorOrigin);
		}
		#endregion

		#region Do work
		/// <inheritdoc cref="TypecheckedCreator.Replace(TypecheckedFunctionCall)"/>
		protected override TypecheckedSqlAst Replace(TypecheckedFunctionCall old)
		{
			// A cast call has exactly one argument; any other call goes to the default handling.
			if (old.Arguments.Count != 1)
			{
				return base.Replace(old);
			}

			// For example, an argument whose data type is named Integer must match the operator
			// name "Cast$Integer".
			var expectedCastOperatorName = "Cast$" + old.Arguments[0].ReturnType.DataType.Name;
			if (old.ImplementationMethod.QueryOperatorName != expectedCastOperatorName)
			{
				return base.Replace(old);
			}

			if (old.Arguments[0] is TypeCheckedNullConstant)
			{
				return Cast(old, null);
			}

			// Only arguments whose parsed form is a constant are folded; other cast calls are left
			// to the base handling.
			if (old.Arguments[0].Parsed is IParsedConstant parsedConstant)
			{
				return Cast(old, parsedConstant.Value);
			}

			return base.Replace(old);
		}

		/// <inheritdoc cref="TypecheckedCreator.Replace(TypecheckedCast)"/>
		protected override TypecheckedSqlAst Replace(TypecheckedCast old)
		{
			if (old.Expression is TypeCheckedNullConstant)
			{
				return Cast(old, null);
			}

			if (old.Expression.Parsed is IParsedConstant parsedConstant)
			{
				return Cast(old, parsedConstant.Value);
			}

			// For a non-constant operand, a parsed Cast call is built around the operand's parsed
			// form and keeps the cast's alias.
			var newParsedFunctionCall = ParsedSelectItem.FunctionCall("Cast", new ImmutableList<ParsedSelectItem>(old.Expression.Parsed), old.Parsed.Alias, null);
			var newArguments = new ImmutableListBuilder<TypecheckedColumnExpression>();
			newArguments.Add(old.Expression);
			// The return type, aggregation flags, properties and metadata id are copied from the
			// cast, but the column origin is this creator's PreprocessorOrigin.
			return new TypecheckedFunctionCall(
				newParsedFunctionCall,
				newArguments.Build(),
				ImmutableList<TypecheckedColumnExpression>.Empty,
				old.Alias,
				new DataMethodInformation(V2.CastMethodFactory.Create(old.Expression.ReturnType.DataType, old.Parsed.ResultingDataType), null), old.ReturnType, old.IsAggregating, old.IsAggregatingOrConstant, old.Properties, old.MetaDataId, PreprocessorOrigin);
		}

		#endregion Do work

		#region Static functions
		private static TypecheckedSqlAst Cast(TypecheckedColumnExpression old, object value)
		{
			// A null input skips conversion and yields a null constant of the target type.
			if (value == null)
			{
				return new TypeCheckedNullConstant(new ParsedNullConstant(old.Parsed.Alias, null), old.Alias, old.ReturnType, old.Properties, old.MetaDataId, old.ColumnOrigin);
			}
			// A conversion result of null is also turned into a typed null constant.
			var castValue = V2.CastMethod<object>.ConvertConstant(value, old.ReturnType.DataType);
			if (castValue == null)
			{
				return new TypeCheckedNullConstant(new ParsedNullConstant(old.Parsed.Alias, null), old.Alias, old.ReturnType, old.Properties, old.MetaDataId, old.ColumnOrigin);
			}
			return old.ReturnType.DataType.Accept(new ConstantCreator(castValue, old));
		}
		#endregion Static functions

		#region Data Type Visitors

		private class ConstantCreator : DataTypeVisitorAdapter<TypecheckedColumnExpression>
		{
			private readonly object value;
			private readonly TypecheckedColumnExpression origin;

			public ConstantCreator(object value, TypecheckedColumnExpression origin)
			{
				this.value = value;
				this.origin = origin;
			}

			protected override TypecheckedColumnExpression Visit<T>(DataType dataType)
			{
				// The constant is typed by the target data type and keeps the replaced node's
				// alias, metadata id and column origin.
				return new TypecheckedConstant<T>(ParsedSelectItem.Constant((T)value, dataType, origin.Parsed.Alias), origin.Alias, dataType.CalculationType, origin.MetaDataId, origin.ColumnOrigin);
			}
		}
		#endregion
	}
}
