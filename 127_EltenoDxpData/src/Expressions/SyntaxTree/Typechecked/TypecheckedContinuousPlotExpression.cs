using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked continuous plot expression
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedContinuousPlotExpression : TypeCheckedPlotExpression
	{
		private readonly ImmutableList<TypecheckedPostAggregatingExpression> expressions;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsed">The parsed input</param>
		/// <param name="expressions">The expressions</param>
		public TypecheckedContinuousPlotExpression(ParsedContinuousPlotExpression parsed, ImmutableList<TypecheckedPostAggregatingExpression> expressions) : base(parsed)
		{
			// The list is stored without validation; a null list would only fail when it is
			// enumerated.
			this.expressions = expressions;
		}

		/// <summary>
		/// The parsed input
		/// </summary>
		public new ParsedContinuousPlotExpression Parsed
		{
			// The cast holds because the only constructor takes a ParsedContinuousPlotExpression.
			get { return (ParsedContinuousPlotExpression) base.Parsed; }
		}

		/// <summary>
		/// The expressions
		/// </summary>
		public ImmutableList<TypecheckedPostAggregatingExpression> Expressions
		{
			// The expressions are post-aggregating, unlike the column list that a categorical plot
			// holds.
			get { return expressions; }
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
