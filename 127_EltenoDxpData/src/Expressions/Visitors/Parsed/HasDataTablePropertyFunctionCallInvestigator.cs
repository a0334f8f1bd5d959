/*
 * Flags whether any data table property function call occurs in the visited tree. It looks inside
 * other function calls to find nested ones, and the flag is never cleared.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal class HasDataTablePropertyFunctionCallInvestigator : ParsedSqlAstVisitor
	{
		bool found;

		internal bool DataTablePropertyFunctionCallFound
		{
			get { return found; }
		}

		public override void Visit( ParsedFunctionCall fc )
		{
			if ( PropertyNamesFinder.IsDataTablePropertyFunctionCall( fc ) )
			{
				found = true;
				// Nothing inside a matching call is visited, since the flag is already set.
				return;
			}
			base.Visit( fc );
		}
	}
}
