using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// Shows a trust review web view (a mod, an external action or a data leak report) in a
	/// dialog of the size and title the view asks for; the dialog closes when the view closes.
	/// Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReviewTrustDialog : Form
	{
		/// <param name="view">The review web view to show.</param>
		public ReviewTrustDialog(ReviewTrustWebView view)
		{
			Robustness.ValidateArgumentNotNull("view", view);
			Text = view.TitleText;
			ClientSize = view.PreferredDialogSize;
			MinimumSize = view.MinimumDialogSize;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;

			Controls.Add(new ReviewTrustWebViewControl(view) { Dock = DockStyle.Fill });
			view.Init();
			view.OnClose += (sender, args) => Close();
		}

		/// <summary>
		/// The browser control that shows the review web view.
		/// </summary>
		private sealed class ReviewTrustWebViewControl : WebViewControl<ReviewTrustWebView>
		{
			public ReviewTrustWebViewControl(ReviewTrustWebView view)
				: base(view)
			{
			}
		}
	}
}
