using System;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked cast
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedCast : TypecheckedColumnExpression
	{
		private readonly TypecheckedColumnExpression expression;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cast">The parsed cast</param>
		/// <param name="expression">The expression to cast</param>
		/// <param name="alias">The alias</param>
		/// <param name="calculationType">The return type</param>
		/// <param name="isAggregating">Indicates if the new expression is aggregating</param>
		/// <param name="isAggregatingOrConstant">Indicates if the new expression is aggregating or constant</param>
		/// <param name="metaDataId">The <see cref="CxxMetaData"/> instance to use</param>
		public TypecheckedCast(ParsedCast cast, TypecheckedColumnExpression expression, TypecheckedAlias alias, CalculationType calculationType, bool isAggregating, bool isAggregatingOrConstant, Data.Cxx.CxxMetaDataId metaDataId) :  this (cast, expression, alias, calculationType, isAggregating, isAggregatingOrConstant, CreateProperties(cast.ResultingDataType, new TypecheckedColumnExpression[] { expression }), metaDataId)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cast">The parsed cast</param>
		/// <param name="expression">The expression to cast</param>
		/// <param name="alias">The alias</param>
		/// <param name="calculationType">The return type</param>
		/// <param name="isAggregating">Indicates if the new expression is aggregating</param>
		/// <param name="isAggregatingOrConstant">Indicates if the new expression is aggregating or constant</param>
		/// <param name="properties">The properties</param>
		/// <param name="metaDataId">The <see cref="CxxMetaData"/> instance to use</param>
		public TypecheckedCast(ParsedCast cast,
			TypecheckedColumnExpression expression,
			TypecheckedAlias alias,
			CalculationType calculationType,
			bool isAggregating,
			bool isAggregatingOrConstant,
			Data.DataProperties.ImmutableDataColumnProperties properties,
			Data.Cxx.CxxMetaDataId metaDataId):
			base(cast, alias, calculationType, isAggregating, isAggregatingOrConstant, properties, metaDataId, expression.ColumnOrigin)
		{
			// Unlike the binary operator, the aggregation flags come from the caller rather than
			// from the operand, so a cast can report different flags from what it wraps.
			this.expression = expression;
		}

		/// <summary>
		/// The parsed cast
		/// </summary>
		public new ParsedCast Parsed
		{
			// The cast holds because every constructor takes a ParsedCast.
			get { return (ParsedCast) base.Parsed; }
		}

		/// <summary>
		/// The expressions to cast
		/// </summary>
		public TypecheckedColumnExpression Expression
		{
			// The origin was copied from this operand in the constructor, so replacing the operand
			// would not update ColumnOrigin.
			get { return expression; }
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
