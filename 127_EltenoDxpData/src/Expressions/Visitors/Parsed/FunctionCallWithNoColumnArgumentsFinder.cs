/*
 * Sets a flag once any function call in the visited tree has arguments that reference no table at
 * all, as reported by AllTablesFinder; a call with zero arguments counts too. The flag is never
 * reset, so one instance reports on everything it has visited.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class FunctionCallWithNoColumnArgumentsFinder : ParsedSqlAstVisitor
	{
		private bool containsFunctionCallWithNoColumnReferenceArguments;

		public bool ContainsFunctionCallWithNoColumnReferenceArguments
		{
			get
			{
				return containsFunctionCallWithNoColumnReferenceArguments;
			}
		}

		public override void Visit( ParsedFunctionCall fc )
		{
			Set<string> set = new Set<string>();
			foreach (ParsedSelectItem parsedSelectItem in (IEnumerable<ParsedSelectItem>) fc.Arguments)
			{
				AllTablesFinder allTablesFinder = new AllTablesFinder(false, true);
				((ParsedSqlAst) parsedSelectItem).Accept((IParsedSqlAstVisitor) allTablesFinder);
				set.AddRange((IEnumerable<string>) allTablesFinder.Tables);
			}
			// A call found this way is not descended into; otherwise the base visitor continues
			// into it, so nested calls are checked as well.
			if (set.Count == 0)
			{
				this.containsFunctionCallWithNoColumnReferenceArguments = true;
			}
			else
			{
				base.Visit(fc);
			}
		}
	}
}
