/*
 * Abstract base for parsed plot expressions that adds nothing to the parsed syntax node.
 */
using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	internal abstract class ParsedPlotExpression: ParsedSqlAst
	{
	    protected ParsedPlotExpression()
		{ }
	}
}
