using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// A typechecked categorical plot expression
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class TypecheckedCategoricalPlotExpression : TypeCheckedPlotExpression
	{
		private readonly ImmutableList<TypecheckedColumnExpression> hierarchyStatement;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parsed">The parsed input</param>
		/// <param name="hierarchyStatement">The hierarchy statement.</param>
		public TypecheckedCategoricalPlotExpression(ParsedCategoricalPlotExpression parsed, ImmutableList<TypecheckedColumnExpression> hierarchyStatement) : base(parsed)
		{
			// The list is kept as given with no null or empty check, so visitors must handle
			// whatever the caller passed.
			this.hierarchyStatement = hierarchyStatement;
		}
		
		/// <summary>
		/// The parsed input
		/// </summary>
		public new  ParsedCategoricalPlotExpression Parsed
		{
			// The cast holds because the only constructor takes a ParsedCategoricalPlotExpression.
			get { return (ParsedCategoricalPlotExpression)base.Parsed; }
		}

		/// <summary>
		/// The categorical plot expressions
		/// </summary>
		public ImmutableList<TypecheckedColumnExpression> HierarchyStatement
		{
			get { return hierarchyStatement; }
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
