/*
 * Represents a subquery used as a table source in the type-checked tree. It keeps the checked
 * select statement next to the alias and table scope held by the base table definition, and sends
 * visitors to their subquery overload.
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
	internal sealed class TypeCheckedSubQuery : TypeCheckedTableDefinition
	{
		private readonly TypecheckedSelectStatement query;

		/// <summary>
		/// The constructor passes a ParsedSubQuery to the base, so this cast holds for every
		/// instance built through it.
		/// </summary>
		public ParsedSubQuery Parsed => (ParsedSubQuery)base.Parsed;

		public TypecheckedSelectStatement Query => query;

		public TypeCheckedSubQuery(ParsedSubQuery parsed, TypecheckedSelectStatement query, TypecheckedAlias alias, TableScope scope)
			: base(parsed, alias, scope)
		{
			this.query = query;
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
