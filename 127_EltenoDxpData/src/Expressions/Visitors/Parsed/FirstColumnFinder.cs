using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Visits all nodes, but stops when the first column object is found.
	/// The column object can be retrieved through the QualifiedColumnName property
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FirstColumnFinder : ParsedSqlAstVisitor
	{
		/// <summary>
		/// When false, columns inside scalar subqueries are ignored, so only the outer expression
		/// can supply the result.
		/// </summary>
		private readonly bool visitScalarSubQueries;

		/// <summary>
		/// By default scalar subqueries are searched too.
		/// </summary>
		public FirstColumnFinder() : this( true ) {}

		public FirstColumnFinder( bool visitScalarSubQueries )
		{
			this.visitScalarSubQueries = visitScalarSubQueries;
		}

		public QualifiedName QualifiedColumnName { get; private set; }

		public override void Visit(ParsedScalarSubQuery scalarSubQuery)
		{
			if (visitScalarSubQueries)
			{
				base.Visit(scalarSubQuery);
			}
		}

		public override void Visit( ParsedColumnObject columnObject )
		{
			// Only the first column reached in traversal order is kept; later ones are ignored,
			// and the property stays null if none is found.
			if ( QualifiedColumnName == null )
				QualifiedColumnName = columnObject.QualifiedColumnName;
		}
	}
}
