/*
 * Represents a union of two table definitions in the type-checked tree. Matched columns from each
 * side and the alias of each resulting column are kept in parallel lists, and the visitor walks
 * them together by index.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypeCheckedUnionDefinition : TypeCheckedTableDefinition
	{
		/// <summary>
		/// Either side can be any table definition, including another union, so unions can nest.
		/// </summary>
		private readonly TypeCheckedTableDefinition left;

		private readonly TypeCheckedTableDefinition right;

		/// <summary>
		/// Entry i of LeftMatches, RightMatches and Aliases describes the same output column. The
		/// visitor reads all three at each index up to LeftMatches.Count.
		/// </summary>
		private readonly ImmutableList<TypecheckedColumnExpression> leftMatches;

		private readonly ImmutableList<TypecheckedColumnExpression> rightMatches;

		private readonly ImmutableList<TypecheckedAlias> aliases;

		public ParsedUnionDefinition Parsed => (ParsedUnionDefinition)base.Parsed;

		public TypeCheckedTableDefinition Right => right;

		public TypeCheckedTableDefinition Left => left;

		public ImmutableList<TypecheckedColumnExpression> LeftMatches => leftMatches;

		public ImmutableList<TypecheckedColumnExpression> RightMatches => rightMatches;

		public ImmutableList<TypecheckedAlias> Aliases => aliases;

		/// <summary>
		/// The lists are stored as given, and their lengths are not compared here.
		/// </summary>
		public TypeCheckedUnionDefinition(ParsedUnionDefinition parsed, TypeCheckedTableDefinition left, TypeCheckedTableDefinition right, ImmutableList<TypecheckedColumnExpression> leftMatches, ImmutableList<TypecheckedColumnExpression> rightMatches, ImmutableList<TypecheckedAlias> aliases, TypecheckedAlias alias, TableScope scope)
			: base(parsed, alias, scope)
		{
			this.left = left;
			this.right = right;
			this.leftMatches = leftMatches;
			this.rightMatches = rightMatches;
			this.aliases = aliases;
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
