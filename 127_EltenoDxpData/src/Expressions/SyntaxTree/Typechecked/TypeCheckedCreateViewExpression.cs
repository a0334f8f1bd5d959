using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// Represents the create view expression.
	/// </summary>
	[Serializable]
	[NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class TypeCheckedCreateViewExpression : TypecheckedSqlAst
	{
		private readonly TypecheckedSelectStatement query;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsed">The input statement</param>
		/// <param name="query">The query for creating the view</param>
		public TypeCheckedCreateViewExpression(ParsedCreateViewExpression parsed, TypecheckedSelectStatement query) : base(parsed)
		{
			// The query is stored as given, so it is not re-checked against the parsed view.
			this.query = query;
		}

		/// <summary>
		/// The typechecked query
		/// </summary>
		public TypecheckedSelectStatement Query
		{
			get { return query; }
		}

		/// <summary>
		/// The parsed input
		/// </summary>
		public new ParsedCreateViewExpression Parsed
		{
			// The cast holds because the constructor takes a ParsedCreateViewExpression.
			get { return (ParsedCreateViewExpression) base.Parsed; }
		}

		/// <summary>
		/// Creates a create view statemens using a select statement.
		/// </summary>
		/// <param name="viewName">The name of the view to create.</param>
		/// <param name="query">The query for creating the view.</param>
		public static TypeCheckedCreateViewExpression CreateFromSelectStatement(string viewName, TypecheckedSelectStatement query)
		{
			// A parsed node is built from query.Parsed so that the new node keeps its parsed and
			// typechecked query in step.
			return new TypeCheckedCreateViewExpression(new ParsedCreateViewExpression(viewName, query.Parsed), query);	
		}
		
		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <typeparam name="T">The return type of the visitor</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		/// <returns>The resulting type of the visitor</returns>
		public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
		{
			return typecheckedSqlAstVisitor.Visit(this);
		}

		/// <summary>
		/// Accepts a visitor
		/// </summary>
		/// <param name="typecheckedSqlAstVisitor">The visitor</param>
		public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
		{
			typecheckedSqlAstVisitor.Visit(this);
		}
	}
}
