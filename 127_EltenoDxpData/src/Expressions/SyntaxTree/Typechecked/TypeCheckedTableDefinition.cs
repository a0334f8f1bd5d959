/*
 * Serves as the common base for table sources such as subqueries, unions and views. It stores the
 * alias and the table scope that every derived table definition passes to its base constructor.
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
	internal abstract class TypeCheckedTableDefinition : TypecheckedSqlAst
	{
		private readonly TypecheckedAlias alias;

		private readonly TableScope tableScope;

		public TypecheckedAlias Alias => alias;

		public TableScope TableScope => tableScope;

		/// <summary>
		/// Protected, so instances come only through derived classes, each of which narrows the
		/// parse node type.
		/// </summary>
		protected TypeCheckedTableDefinition(ParsedTableDefinition parsed, TypecheckedAlias alias, TableScope scope)
			: base(parsed)
		{
			this.alias = alias;
			tableScope = scope;
		}
	}
}
