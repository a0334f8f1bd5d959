/*
 * Represents a scalar sub query, a select statement used as a single value, which must produce
 * exactly one result column. The builder hands the statement with its alias and layout to the
 * node, and the node's constructor enforces the column count. The node is composite and always
 * prints in parentheses.
 */
using System;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedScalarSubQuery : ParsedSelectItem
	{
		private readonly ParsedSelectStatement query;


		/// <summary>
		/// Height is one more than the query's height.
		/// </summary>
		public ParsedScalarSubQuery(ParsedSelectStatement query, ParsedAlias alias, ASTLayoutInformation layout)
			: base(alias, layout, 1 + query.Height)
		{
			// A statement with zero select columns, or with more than one, is rejected as a parse
			// error, since a scalar value needs exactly one column.
			if (query.SelectClause.Columns.Count != 1)
				throw new ExpressionParseException("Scalar sub queries must have exactly one result column.");
			this.query = query;
		}


		public ParsedSelectStatement Query
		{
			get { return query; }
		}


		public override Boolean Composite
		{
			get { return true; }
		}


		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			resultStringBuilder.Append('(');
			Query.PrettyPrint(context, resultStringBuilder);
			resultStringBuilder.Append(')');
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ParsedScalarSubQueryBuilder : ParsedSelectItemBuilder
	{
		private readonly ParsedSelectStatement query;

		public ParsedScalarSubQueryBuilder(ParsedSelectStatement selectStatement, AST ast)
			: base(ast)
		{
			query = selectStatement;
		}


		public override ParsedSelectItem Build()
		{
			return new ParsedScalarSubQuery(query, Alias, Layout);
		}
	}
}
