/*
 * Collects into a Set the table names a parsed tree refers to: main tables of views, aliases of
 * inline table definitions and, optionally, the table part of qualified column references. Scalar
 * subqueries can be skipped, and the parameterless constructor enables both options.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Utility class that finds all table names in a syntax tree.
	/// </summary>
	internal class AllTablesFinder : ParsedSqlAstVisitor
	{
		private readonly bool visitScalarSubQueries;
		private readonly bool inspectColumnReferences;

		private readonly Set<string> tables = new Set<string>();

		public AllTablesFinder() : this(true, true)
		{
		}

		public AllTablesFinder(bool visitScalarSubQueries, bool inspectColumnReferences)
		{
			this.visitScalarSubQueries = visitScalarSubQueries;
			this.inspectColumnReferences = inspectColumnReferences;
		}

		public Set<string> Tables
		{
			get { return tables; }
		}

		/// <summary>
		/// Not calling base.Visit means nothing inside the subquery is reached, so its tables are
		/// not collected.
		/// </summary>
		public override void Visit(ParsedScalarSubQuery scalarSubQuery)
		{
			if (visitScalarSubQueries)
				base.Visit(scalarSubQuery);
		}

		public override void Visit(ParsedColumnObject columnObject)
		{
			// Unqualified columns contribute nothing, since there is no table name to add.
			if (inspectColumnReferences && columnObject.QualifiedColumnName.HasTableName)
				tables.Add(columnObject.QualifiedColumnName.TableName);
		}

		public override void Visit(ParsedViewObject viewObject)
		{
			tables.Add(viewObject.MainTableName);
		}

		public override void Visit(ParsedInlineTableDefinition inlineTableDefinition)
		{
			tables.Add(inlineTableDefinition.Alias.Name);
		}
	}
}
