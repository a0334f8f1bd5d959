/*
 * Turns a checked select statement that yields exactly one result column into a single column
 * expression. That column supplies the return type, metadata id and column origin. Unless
 * properties are passed in, they are built from the column's data type and the column itself. The
 * node is never marked aggregating or aggregating-or-constant.
 */
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	[DoNotUseOutsideAssembly]
	internal class TypecheckedScalarSubQuery : TypecheckedColumnExpression
	{
		private readonly TypecheckedSelectStatement query;

		/// <summary>
		/// This overload derives properties through CreateProperties and then chains to the
		/// overload below, which calls GetResultColumn again.
		/// </summary>
		public TypecheckedScalarSubQuery(ParsedScalarSubQuery parsedQuery, TypecheckedSelectStatement selectStatement, TypecheckedAlias alias)
			: this(parsedQuery, selectStatement, alias, CreateProperties(GetResultColumn(selectStatement).ReturnType.DataType, new[] { GetResultColumn(selectStatement) }))
		{
		}

		public TypecheckedScalarSubQuery(ParsedScalarSubQuery parsedQuery, TypecheckedSelectStatement selectStatement, TypecheckedAlias alias, ImmutableDataColumnProperties properties)
			: base(parsedQuery, alias, GetResultColumn(selectStatement).ReturnType,
				false, false, properties, GetResultColumn(selectStatement).MetaDataId, GetResultColumn(selectStatement).ColumnOrigin)
		{
			query = selectStatement;
		}

		public new ParsedScalarSubQuery Parsed
		{
			get { return (ParsedScalarSubQuery)base.Parsed; }
		}

		public TypecheckedSelectStatement Query
		{
			get { return query; }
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
		/// Throws InvalidOperation when the select has zero columns or more than one, so every
		/// constructor call fails early on such a query; each call checks the count again.
		/// </summary>
		private static TypecheckedColumnExpression GetResultColumn(TypecheckedSelectStatement selectStatement)
		{
			if (selectStatement.Select.Columns.Count != 1)
			{
				throw ExceptionHelper.InvalidOperation("Sub queries must have exactly one result column");
			}

			return selectStatement.Select.Columns[0];
		}
	}
}
