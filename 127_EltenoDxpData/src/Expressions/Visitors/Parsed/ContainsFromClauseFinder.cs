/*
 * Read ContainsFromClause after the walk. The flag only moves from false to true, and the visitor
 * does not descend into a FROM clause once it finds one.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	// detects if there is a from clause anywhere
	[DoNotUseOutsideAssemblyAttribute]
	internal class ContainsFromClauseFinder : ParsedSqlAstVisitor
	{
		private bool containsFromClause;
		
		internal bool ContainsFromClause
		{
			get { return containsFromClause; }
		}

		public override void Visit(ParsedFromClause fc)
		{
			this.containsFromClause = true;
		}
	}
}
