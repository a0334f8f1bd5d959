/*
 * Read OverExpressionsFound after the walk. The flag never resets, and once a call with OVER is
 * found, the walk does not descend into that call.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	// detects if there is an over expression anywhere
	[DoNotUseOutsideAssemblyAttribute]
	internal class ContainsOverExpressionFinder : ParsedSqlAstVisitor
	{
		bool overExpressionFound;

		internal bool OverExpressionsFound
		{
			get { return overExpressionFound; }
		}

		public override void Visit(ParsedFunctionCall fc)
		{
			if (fc.OverExpressions.Count > 0)
			{
				this.overExpressionFound = true;
				return;
			}
			// Calls without OVER are descended, so nested calls in their arguments are checked
			// too.
			base.Visit(fc);
		}
	}
}
