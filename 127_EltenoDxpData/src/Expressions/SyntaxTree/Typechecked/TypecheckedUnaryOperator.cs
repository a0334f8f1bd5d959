/*
 * Represents a type-checked unary operator applied to one argument expression. The node keeps the
 * argument and the data method chosen to evaluate it. Its aggregation flags and column origin are
 * taken directly from the argument.
 */
using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedUnaryOperator : TypecheckedColumnExpression
	{
		private readonly TypecheckedColumnExpression argument;

		/// <summary>
		/// This is the method that computes the operator's value, chosen before the node is built
		/// and exposed unchanged.
		/// </summary>
		private readonly DataMethodInformation implementationMethod;

		public ParsedUnaryOperator Parsed => (ParsedUnaryOperator)base.Parsed;

		public TypecheckedColumnExpression Argument => argument;

		public DataMethodInformation ImplementationMethod => implementationMethod;

		/// <summary>
		/// Derives the column properties from the result data type and the single argument through
		/// CreateProperties, then chains to the constructor that takes explicit properties.
		/// </summary>
		public TypecheckedUnaryOperator(ParsedUnaryOperator parsedUnaryOperator, TypecheckedColumnExpression argument, DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType calculationType, CxxMetaDataId metaDataId)
			: this(parsedUnaryOperator, argument, implementationMethod, alias, calculationType, TypecheckedColumnExpression.CreateProperties(calculationType.DataType, new TypecheckedColumnExpression[1] { argument }), metaDataId)
		{
		}

		/// <summary>
		/// If argument.IsAggregating is true, the operator is aggregating too, and likewise for
		/// IsAggregatingOrConstant. The argument must be non-null, because these values are read
		/// before the fields are set.
		/// </summary>
		public TypecheckedUnaryOperator(ParsedUnaryOperator parsedUnaryOperator, TypecheckedColumnExpression argument, DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType calculationType, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId)
			: base(parsedUnaryOperator, alias, calculationType, argument.IsAggregating, argument.IsAggregatingOrConstant, properties, metaDataId, argument.ColumnOrigin)
		{
			this.argument = argument;
			this.implementationMethod = implementationMethod;
		}

		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}
	}
}
