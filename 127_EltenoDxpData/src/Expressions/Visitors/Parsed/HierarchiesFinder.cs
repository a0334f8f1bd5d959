/*
 * Collects the distinct names of hierarchy objects found while visiting a tree, filtered by
 * whether each one is an axis hierarchy.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class HierarchiesFinder : ParsedSqlAstVisitor
	{
		public enum FindFlag
		{
			AxisHierarchies, // Only look for hierarchies what were found in an Axis function
			DatatableHierarchies,
			All
		}

		private readonly Set<QualifiedName> qualifiedNames = new Set<QualifiedName>();
		private readonly FindFlag includeFlag;

		public HierarchiesFinder( FindFlag includeFlag )
		{
			this.includeFlag = includeFlag;
		}

		public Set<QualifiedName> QualifiedNames
		{
			get { return qualifiedNames; }
		}

		public override void Visit( ParsedHierarchyObject hierarchyObject )
		{
			// AxisHierarchies keeps only axis hierarchies and DatatableHierarchies keeps only
			// non-axis ones, while All satisfies both clauses, so every hierarchy is kept.
			if ( ( includeFlag != FindFlag.DatatableHierarchies && hierarchyObject.IsAxisHierarchy ) || ( includeFlag != FindFlag.AxisHierarchies && !hierarchyObject.IsAxisHierarchy ) )
			{
				var name = hierarchyObject.Name;
				// Checking before adding means a name seen twice is stored once.
				if ( !qualifiedNames.Contains( name ) )
					qualifiedNames.Add( name );
			}
		}
	}
}
