/*
 * Groups the checked select, from, where, group-by and order-by clauses of one statement with its
 * table scope. The constructor stores them as given, with no checks. WithoutOrderBy builds a copy
 * without the order-by part and leaves this instance unchanged.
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
	internal sealed class TypecheckedSelectStatement : TypecheckedSqlAst
	{
		private readonly TypecheckedSelectClause sc;
		private readonly TypecheckedFromClause fc;
		private readonly TypecheckedWhereClause wc;
		private readonly TypecheckedGroupByClause gbc;
		private readonly TypeCheckedOrderByClause orderByClause;
		private readonly TableScope tableScope;
		
		/// <summary>
		/// Any clause argument may be stored as null; WithoutOrderBy expects Select to be non-null
		/// and allows From, Where and GroupBy to be null.
		/// </summary>
		public TypecheckedSelectStatement(ParsedSelectStatement parsedSelectStatement, TypecheckedSelectClause selectClause, TypecheckedFromClause fromClause, TypecheckedWhereClause whereClause, TypecheckedGroupByClause groupByClause, TypeCheckedOrderByClause orderByClause, TableScope scope)
			: base(parsedSelectStatement)
		{
			sc = selectClause;
			fc = fromClause;
			wc = whereClause;
			gbc = groupByClause;
			this.orderByClause = orderByClause;
			tableScope = scope;
		}

		public TypeCheckedOrderByClause OrderBy
		{
			get { return orderByClause; }
		}

		public new ParsedSelectStatement Parsed
		{
			get { return (ParsedSelectStatement)base.Parsed; }
		}

		public TypecheckedSelectClause Select
		{
			get { return sc; }
		}

		public TypecheckedFromClause From
		{
			get { return fc; }
		}

		public TypecheckedWhereClause Where
		{
			get { return wc; }
		}

		public TypecheckedGroupByClause GroupBy
		{
			get { return gbc; }
		}

		public TableScope TableScope
		{
			get { return tableScope; }
		}

		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}

		/// <summary>
		/// A new parsed statement is rebuilt from the parsed forms of the existing clauses with a
		/// null order-by, so Parsed and OrderBy agree on the copy. The same checked clause objects
		/// and table scope are reused, not copied.
		/// </summary>
		public TypecheckedSelectStatement WithoutOrderBy()
		{
			var parsedSelectStatementWithoutOrderBy = new ParsedSelectStatement(this.Select.Parsed, this.From?.Parsed, this.Where?.Parsed, this.GroupBy?.Parsed, null);

			return new TypecheckedSelectStatement(
				parsedSelectStatementWithoutOrderBy, this.Select, this.From, this.Where, this.GroupBy, null, this.TableScope);
		}
	}
}
