/*
 * Contract the snippet editors meet: Instance is the hosted control, TypeId names the snippet
 * type, and Invalidate refreshes the editor from an expression, receiving the callback through
 * which edits go back.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.ExpressionAdapter;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	using Elteno.Dxp.Application.ExpressionAdapter;

	[DoNotUseOutsideAssembly]
	internal partial interface IExpressionSnippetControl
	{
		Control Instance { get; }
		string TypeId { get; }
		void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback);
	}
}
