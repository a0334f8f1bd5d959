/*
 * Represents a comparison of one tuple of column expressions against a list of tuples. The result
 * is always Boolean and never aggregating, and its column origin is combined from every column on
 * both sides when the node is built.
 */
using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypeCheckedTuplesComparison : TypecheckedColumnExpression
	{
		private readonly ImmutableList<TypecheckedColumnExpression> lhs;

		/// <summary>
		/// Each inner list is one right-hand tuple and is compared against Lhs as a whole.
		/// </summary>
		private readonly ImmutableList<ImmutableList<TypecheckedColumnExpression>> rhs;

		public ImmutableList<ImmutableList<TypecheckedColumnExpression>> Rhs => rhs;

		public ImmutableList<TypecheckedColumnExpression> Lhs => lhs;

		public ParsedTuplesComparison Parsed => (ParsedTuplesComparison)base.Parsed;

		/// <summary>
		/// The column origin is computed from lhs and rhs before the fields are assigned, so
		/// neither list may be null.
		/// </summary>
		public TypeCheckedTuplesComparison(ParsedTuplesComparison parsed, ImmutableList<TypecheckedColumnExpression> lhs, ImmutableList<ImmutableList<TypecheckedColumnExpression>> rhs, TypecheckedAlias alias, CxxMetaDataId metaDataId)
			: base(parsed, alias, DataType.Boolean.CalculationType, isAggregating: false, isAggregatingOrConstant: false, DataType.Boolean.DefaultProperties, metaDataId, Create(lhs, rhs))
		{
			this.lhs = lhs;
			this.rhs = rhs;
		}

		/// <summary>
		/// Gathers origins left side first, then the right tuples in order. For lhs (a, b) and rhs
		/// ((1, 2), (3, 4)), the list passed to Combine holds the origins of a, b, 1, 2, 3, 4 in
		/// that order.
		/// </summary>
		private static ColumnOrigin Create(ImmutableList<TypecheckedColumnExpression> lhs, ImmutableList<ImmutableList<TypecheckedColumnExpression>> rhs)
		{
			ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>();
			foreach (TypecheckedColumnExpression current in lhs)
			{
				immutableListBuilder.Add(current.ColumnOrigin);
			}
			foreach (ImmutableList<TypecheckedColumnExpression> tuple in rhs)
			{
				foreach (TypecheckedColumnExpression current2 in tuple)
				{
					immutableListBuilder.Add(current2.ColumnOrigin);
				}
			}
			return Data.ColumnOrigin.Combine(immutableListBuilder.Build());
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
