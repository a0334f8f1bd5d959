/*
 * Represents an unpivot attached to a FROM clause: a list of source columns together with the
 * pivot column and value column it produces. The visitor walks Columns first, then PivotColumn,
 * then ValueColumn.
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
	internal sealed class TypecheckedUnpivotExpression : TypecheckedSqlAst
	{
		private readonly TypecheckedColumnObject valueColumn;

		private readonly TypecheckedColumnObject pivotColumn;

		/// <summary>
		/// These are the columns turned into rows. The constructor parameter columnList is stored
		/// here as given.
		/// </summary>
		private readonly ImmutableList<TypecheckedColumnObject> columns;

		public ParsedUnpivotExpression Parsed => (ParsedUnpivotExpression)base.Parsed;

		public TypecheckedColumnObject ValueColumn => valueColumn;

		public TypecheckedColumnObject PivotColumn => pivotColumn;

		public ImmutableList<TypecheckedColumnObject> Columns => columns;

		/// <summary>
		/// Takes the value column before the pivot column, an order that differs from the one the
		/// visitor walks them in.
		/// </summary>
		public TypecheckedUnpivotExpression(ParsedUnpivotExpression parsedUnpivotExpression, TypecheckedColumnObject valueColumn, TypecheckedColumnObject pivotColumn, ImmutableList<TypecheckedColumnObject> columnList)
			: base(parsedUnpivotExpression)
		{
			this.valueColumn = valueColumn;
			this.pivotColumn = pivotColumn;
			columns = columnList;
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
