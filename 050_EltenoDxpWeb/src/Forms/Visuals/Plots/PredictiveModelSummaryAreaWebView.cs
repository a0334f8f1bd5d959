/*
 * Web view for a predictive model summary area that relies entirely on the HTML text area base
 * view.
 */
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class PredictiveModelSummaryAreaWebView : HtmlTextAreaBaseWebView<PredictiveModelSummaryArea>
	{
		public PredictiveModelSummaryAreaWebView(Dxp.Application.Predictives.PredictiveModelSummaryArea model)
			: base(model)
		{
		}
	}
}
