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
	internal partial interface IExpressionSnippetControl
	{
		// Instance, TypeId and Invalidate are declared in IExpressionSnippetControl.cs.
	}
}
