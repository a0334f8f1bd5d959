/*
 * Represents a checked WHERE clause that wraps a single column expression used as the search
 * condition. The default visitor walks only that expression.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedWhereClause : TypecheckedSqlAst
	{
		/// <summary>
		/// Exposed as Statement. The default visitor calls Accept on it without a null check, so it
		/// is expected to be set.
		/// </summary>
		private readonly TypecheckedColumnExpression searchStatement;

		public ParsedWhereClause Parsed => (ParsedWhereClause)base.Parsed;

		public TypecheckedColumnExpression Statement => searchStatement;

		public TypecheckedWhereClause(ParsedWhereClause parsedWhereClause, TypecheckedColumnExpression searchStatement)
			: base(parsedWhereClause)
		{
			this.searchStatement = searchStatement;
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
