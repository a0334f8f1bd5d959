/*
 * Column names are recorded only at the innermost query level. Before any select statement is met,
 * every column reference counts; afterwards, only references inside a select whose FROM clause is
 * missing or reads a view object are recorded. isBottom is saved and restored around each select,
 * so a nested query does not pass its setting to the enclosing one. Constructing with false skips
 * scalar sub-queries entirely; the default constructor visits them.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	// ColumnsFinder traverses an ast and creates a set of all the unique columns it encounters, i.e. all the 
	// columns used, or atleast an approximation of all the columns used.
	[DoNotUseOutsideAssemblyAttribute]
	internal class ColumnsFinder : ParsedSqlAstVisitor
	{
		private readonly Set<QualifiedName> qualifiedColumnNames = new Set<QualifiedName>();
		readonly bool visitScalarSubQueries;
		bool isBottom = false;
		/// <summary>
		/// Stays true once set, so column references met later in the walk are recorded only inside
		/// a bottom-level select.
		/// </summary>
		bool hasVisitedSelectStatement = false;

		public ColumnsFinder()
			: this(true)
		{
		}
		
		public ColumnsFinder(bool visitScalarSubQueries)
		{
			this.visitScalarSubQueries = visitScalarSubQueries;
		}

		public Set<QualifiedName> QualifiedColumnNames
		{
			get{return qualifiedColumnNames;}
		}

		public override void Visit(Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedScalarSubQuery scalarSubQuery)
		{
			if(visitScalarSubQueries)
				base.Visit(scalarSubQuery);
		}

		public override void Visit(Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedSelectStatement selectStatement)
		{
			hasVisitedSelectStatement = true;
			bool oldIsBottom = this.isBottom;
			this.isBottom = 
				selectStatement.FromClause == null || 
				selectStatement.FromClause.SourceTables is ParsedViewObject;
			base.Visit(selectStatement);
			this.isBottom = oldIsBottom;
		}

		public override void Visit(ParsedColumnObject columnObject)
		{
			QualifiedName tolook = columnObject.QualifiedColumnName; 
			if(!hasVisitedSelectStatement || isBottom)
				if(!qualifiedColumnNames.Contains(tolook)) qualifiedColumnNames.Add(tolook);
		}
	}
}
