/*
 * Represents a view used as a table source. It has no children beyond what its table definition
 * base holds, and the default visitor visits nothing for it.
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
	internal sealed class TypecheckedViewObject : TypeCheckedTableDefinition
	{
		public ParsedViewObject Parsed => (ParsedViewObject)base.Parsed;

		/// <summary>
		/// Only the alias and table scope are stored, in the base class.
		/// </summary>
		public TypecheckedViewObject(ParsedViewObject parsedViewObject, TypecheckedAlias alias, TableScope tableScope)
			: base(parsedViewObject, alias, tableScope)
		{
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
