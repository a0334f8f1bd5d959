/*
 * Represents the comparison of a tuple of checked column expressions against a checked select
 * statement as one Boolean column. The constructor fixes the result to the Boolean calculation
 * type and default properties, and marks it as neither aggregating nor aggregating-or-constant.
 * Its column origin merges the origins of every left-hand expression and every result column of
 * the right-hand select. Accept hands the node to either visitor form.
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
	internal sealed class TypeCheckedSelectTupleComparison : TypecheckedColumnExpression
	{
		private readonly ImmutableList<TypecheckedColumnExpression> lhs;
		private readonly TypecheckedSelectStatement rhs;

		/// <summary>
		/// Create runs inside the base initializer, before lhs and rhs are stored, so it reads only
		/// its arguments; a null lhs or rhs, or an rhs without a select clause, fails there.
		/// </summary>
		public TypeCheckedSelectTupleComparison(ParsedSelectTupleComparison parsed, ImmutableList<TypecheckedColumnExpression> lhs, TypecheckedSelectStatement rhs, TypecheckedAlias alias, CxxMetaDataId metaDataId)
			: base(parsed, alias, DataType.Boolean.CalculationType, false, false, DataType.Boolean.DefaultProperties, metaDataId, Create(lhs, rhs))
		{
			this.lhs = lhs;
			this.rhs = rhs;
		}

		/// <summary>
		/// Origins are added left side first, then the subquery's select columns in order, and
		/// ColumnOrigin.Combine merges the whole list; two left expressions against a two-column
		/// select give four entries.
		/// </summary>
		private static ColumnOrigin Create(ImmutableList<TypecheckedColumnExpression> lhs, TypecheckedSelectStatement rhs)
		{
			var builder = new ImmutableListBuilder<ColumnOrigin>();

			foreach (var expression in lhs)
			{
				builder.Add(expression.ColumnOrigin);
			}

			foreach (var expression in rhs.Select.Columns)
			{
				builder.Add(expression.ColumnOrigin);
			}

			return ColumnOrigin.Combine(builder.Build());
		}

		public TypecheckedSelectStatement Rhs
		{
			get { return rhs; }
		}

		public ImmutableList<TypecheckedColumnExpression> Lhs
		{
			get { return lhs; }
		}

		public new ParsedSelectTupleComparison Parsed
		{
			get { return (ParsedSelectTupleComparison)base.Parsed; }
		}

		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor) {
			typecheckedSqlAstVisitor.Visit(this);
		}
	}
}
