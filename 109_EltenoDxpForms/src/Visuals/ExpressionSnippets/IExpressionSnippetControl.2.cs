using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	/// <summary>
	/// A control that edits a snippet of an expression.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IExpressionSnippetControl
	{
		Control Instance { get; }

		string TypeId { get; }

		/// <summary>
		/// Refreshes the control from the visualization and expression; callback receives the
		/// edited expression.
		/// </summary>
		void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback);
	}
}
