/*
 * Gives an image axis's scale labels, parsed plot expression and error message, together with its
 * node context and transactions.
 */
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
	interface IImageAxis
	{
		ScaleLabels Labels { get; }
		PlotExpressionParsed PlotExpression { get; }
		string ErrorMessage { get; }
		INodeContext Context { get; }
		ITransactions Transactions { get; }
	}
}
