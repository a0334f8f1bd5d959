/*
 * Represents a comparison between two checked operands that has a resolved implementation method
 * and a return type chosen by the caller. The node is aggregating when either operand is
 * aggregating. It is aggregating-or-constant only when both operands are. Its column origin
 * combines the origins of the two operands. One constructor computes properties from the return
 * type and both operands and then chains to the other, which accepts properties given directly.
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
	internal sealed class TypecheckedSearchComparisonOperator : TypecheckedColumnExpression
	{
		private readonly TypecheckedColumnExpression first;
		private readonly TypecheckedColumnExpression second;
		/// <summary>
		/// Stored and exposed exactly as given, with no checks, for later stages that evaluate the
		/// comparison.
		/// </summary>
		private readonly DataMethodInformation implementationMethod;

		/// <summary>
		/// Properties come from returnType.DataType together with both operands, so the operands
		/// affect the properties as well as the return type.
		/// </summary>
		public TypecheckedSearchComparisonOperator(ParsedSearchComparisonOperator parsedSearchComparisonOperator, TypecheckedColumnExpression first, TypecheckedColumnExpression second,
			DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType returnType, CxxMetaDataId metaDataId)
			: this(parsedSearchComparisonOperator, first, second, implementationMethod, alias, returnType, CreateProperties(returnType.DataType, new[] { first, second }), metaDataId)
		{
		}

		/// <summary>
		/// Example flags: if first.IsAggregating is true and second.IsAggregating is false, the
		/// node is aggregating; if only first is aggregating-or-constant, true &amp;&amp; false
		/// makes the node false on that flag.
		/// </summary>
		public TypecheckedSearchComparisonOperator(ParsedSearchComparisonOperator parsedSearchComparisonOperator, TypecheckedColumnExpression first, TypecheckedColumnExpression second,
			DataMethodInformation implementationMethod, TypecheckedAlias alias, CalculationType returnType, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId)
			: base(parsedSearchComparisonOperator, alias, returnType, first.IsAggregating || second.IsAggregating, first.IsAggregatingOrConstant && second.IsAggregatingOrConstant,
				properties, metaDataId, ColumnOrigin.Combine(first, second))
		{
			this.first = first;
			this.second = second;
			this.implementationMethod = implementationMethod;
		}

		public new ParsedSearchComparisonOperator Parsed
		{
			get { return (ParsedSearchComparisonOperator)base.Parsed; }
		}

		public TypecheckedColumnExpression First
		{
			get { return first; }
		}

		public TypecheckedColumnExpression Second
		{
			get { return second; }
		}

		public DataMethodInformation ImplementationMethod
		{
			get { return implementationMethod; }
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
