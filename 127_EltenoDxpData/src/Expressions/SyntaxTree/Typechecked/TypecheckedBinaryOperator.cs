using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked binary expression
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedBinaryOperator : TypecheckedColumnExpression
	{
		private readonly TypecheckedColumnExpression leftHandSide;
		private readonly TypecheckedColumnExpression rightHandSide;
		private readonly DataMethodInformation implementationMethod;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedBinaryOperator">The parsed syntax</param>
		/// <param name="leftHandSide">The left hand side</param>
		/// <param name="rightHandSide">The right hand side</param>
		/// <param name="implementationMethod">The implementation information</param>
		/// <param name="alias">The alias</param>
		/// <param name="calculationType">The return type</param>
		/// <param name="metaDataId">The <see cref="CxxMetaData"/> instance to use</param>
		public TypecheckedBinaryOperator(ParsedBinaryOperator parsedBinaryOperator, TypecheckedColumnExpression leftHandSide, TypecheckedColumnExpression rightHandSide, DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType calculationType, Data.Cxx.CxxMetaDataId metaDataId) : this(parsedBinaryOperator, leftHandSide, rightHandSide, implementationMethod, alias, calculationType, CreateProperties(calculationType.DataType, new TypecheckedColumnExpression[] { leftHandSide, rightHandSide }), metaDataId)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsedBinaryOperator">The parsed syntax</param>
		/// <param name="leftHandSide">The left hand side</param>
		/// <param name="rightHandSide">The right hand side</param>
		/// <param name="implementationMethod">The implementation information</param>
		/// <param name="alias">The alias</param>
		/// <param name="calculationType">The return type</param>
		/// <param name="properties">The properties</param>
		/// <param name="metaDataId">The <see cref="CxxMetaData"/> instance to use</param>
		public TypecheckedBinaryOperator(ParsedBinaryOperator parsedBinaryOperator, TypecheckedColumnExpression leftHandSide, TypecheckedColumnExpression rightHandSide, DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType calculationType, Data.DataProperties.ImmutableDataColumnProperties properties, Data.Cxx.CxxMetaDataId metaDataId) : base(parsedBinaryOperator,
			alias,
			calculationType,
			leftHandSide.IsAggregating || rightHandSide.IsAggregating,
			leftHandSide.IsAggregatingOrConstant && rightHandSide.IsAggregatingOrConstant,
			properties,
			metaDataId,
			ColumnOrigin.Combine(new TypecheckedColumnExpression[] { leftHandSide, rightHandSide }))
		{
			// The children are kept alongside the combined flags so that visitors can still walk
			// into each operand.
			this.leftHandSide = leftHandSide;
			this.rightHandSide = rightHandSide;
			this.implementationMethod = implementationMethod;
		}

		/// <summary>
		/// The parsed syntax
		/// </summary>
		public new ParsedBinaryOperator Parsed
		{
			// The cast holds only because both constructors take a ParsedBinaryOperator as the
			// parsed node.
			get { return (ParsedBinaryOperator)base.Parsed; }
		}

		/// <summary>
		/// The left hand side
		/// </summary>
		public TypecheckedColumnExpression LeftHandSide
		{
			// Checked before the right-hand side only by convention; the order the operands are
			// kept in matches the order passed to the implementation method.
			get { return leftHandSide; }
		}

		/// <summary>
		/// The right hand side
		/// </summary>
		public TypecheckedColumnExpression RightHandSide
		{
			get { return rightHandSide; }
		}

		/// <summary>
		/// Information about how the operator should be implemented
		/// </summary>
		public DataMethodInformation ImplementationMethod
		{
			// The return type and properties were derived when the node was built; this value is
			// kept for code generation and is not consulted again here.
			get { return implementationMethod; }
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <typeparam name="T">The return type of the visitor</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		/// <returns>The resulting type of the visitor</returns>
		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}
	}
}
