/*
 * Handles the page-bus topic that asks for an expression dialog. It shows a modal dialog over the
 * main form, filled with the live adapter's current expression, and writes the edited expression
 * back only when the user confirms. The web view is closed whatever the result. Every topic,
 * including this one, is also passed to the base handler.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Forms.WebView
{
	internal sealed class WhereClauseExpressionWebViewController : WebViewController
	{
		public WhereClauseExpressionWebViewController(WhereClauseExpressionWebView view)
			: base(view)
		{
		}

		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			if(topic.Subject == "elteno.visuals.whereclause.showexpressiondialog")
			{
				this.ShowExpressionDialog();
			}
			return base.HandleTopicPublished(topic, message);
		}

		private void ShowExpressionDialog() 
		{
			var webView = (WhereClauseExpressionWebView)this.View; 
			var liveAdapter = webView.LiveAdapter;
			// A null expression becomes an empty string before editing.
			var whereClause = new WhereClauseExpression(liveAdapter.DataTable) { Expression = liveAdapter.Expression ?? String.Empty };
			using (var expressionDialog = new ExpressionDialog(
				Resources.LimitDataUsingExpression, 
				whereClause, 
				liveAdapter.Node, 
				"201005"))
			{
				if (expressionDialog.ShowDialog(MainForm.Current) == DialogResult.OK) 
				{
					liveAdapter.Expression = whereClause.Expression;
				}
				webView.Close();
			}
		}
	}
}
