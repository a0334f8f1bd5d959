using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The controller of the trust review of a mod or an external action: a request for help
	/// opens the help topic the page names; other messages are handled as by every controller.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReviewTrustWebViewController : WebViewController
	{
		public ReviewTrustWebViewController(ReviewTrustWebView view) : base(view)
		{
		}

		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			if (topic.Subject == "elteno.visuals.showhelp")
			{
				// Falls back to the current main form when the host is not one.
				object host = this.Host;
				(host as MainForm ?? MainForm.Current).ShowHelp(message.GetString("topicId"));
				return true;
			}
			return base.HandleTopicPublished(topic, message);
		}
	}
}
