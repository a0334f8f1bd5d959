/*
 * Reports whether the visited tree references any column outside the column, document and data
 * table property function calls. Columns that appear only inside such calls leave the result
 * false, and once true the result stays true.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class HasColumnsOutsidePropertiesInvestigator : ParsedSqlAstVisitor
	{
		bool result;

		public HasColumnsOutsidePropertiesInvestigator()
		{
			result = false;
		}

		public bool Result
		{
			get { return result; }
		}

		public override void Visit( ParsedFunctionCall fc )
		{
			// Returning without calling the base visitor skips the call's arguments, which keeps
			// their columns from being seen.
			if ( PropertyNamesFinder.IsColumnPropertyFunctionCall( fc ) || PropertyNamesFinder.IsDocumentPropertyFunctionCall( fc ) || PropertyNamesFinder.IsDataTablePropertyFunctionCall( fc ) )
			{
				return;
			}
			base.Visit( fc );
		}
        
		public override void Visit( ParsedColumnObject columnObject )
		{
			result = true;
		}
	}
}
