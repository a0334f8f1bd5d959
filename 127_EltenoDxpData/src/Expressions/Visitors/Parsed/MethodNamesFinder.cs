/*
 * Collects the name of every function call it visits into a set that ignores case, so "Sum" and
 * "SUM" count once; calling the base visit afterwards lets the traversal go on past each call.
 */
using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	[DoNotUseOutsideAssembly]
	internal class MethodNamesFinder : ParsedSqlAstVisitor
	{
		public Set<string> MethodNames { get { return methodNames; } }
		private readonly Set<string> methodNames = new Set<string>(StringComparer.OrdinalIgnoreCase);

		public override void Visit(ParsedFunctionCall fc)
		{
			this.methodNames.Add(fc.FunctionName);
			base.Visit(fc);
		}
	}
}
