/*
 * Keeps the browser's web page panel in step with the document by sending it a script that names
 * the URL to show. The constructor ties Update to changes of the active page and of panel URLs on
 * it. UpdateContent runs the same refresh on request.
 */
using Newtonsoft.Json;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Web.Forms.Application
{
	/// <summary>
	/// Web page panel service node.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class WebPagePanelService : ServiceNode
	{
		private readonly Elteno.Dxp.Application.Document document;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebPagePanelService"/> class.
		/// </summary>
		public WebPagePanelService(Elteno.Dxp.Application.Document document)
			: base("WebPagePanelService")
		{
			this.document = document;

			// The outer trigger follows ActivePageReference and builds an inner subtree trigger
			// for each new page, so Url changes on that page's CollaborationPanels also fire
			// Update.
			Trigger pageTrigger = Elteno.Dxp.Framework.DocumentModel.Trigger.CreateMutablePropertyTrigger<Elteno.Dxp.Application.Page>(document, Elteno.Dxp.Application.Document.PropertyNames.ActivePageReference,
				delegate(Elteno.Dxp.Application.Page page)
				{
					return Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(page.Panels, typeof(Elteno.Dxp.Application.Collaboration.CollaborationPanel),
						Elteno.Dxp.Application.Collaboration.CollaborationPanel.PropertyNames.Url);
				});
			EventManager.AddEventHandler(Update, pageTrigger);
		}

		/// <summary>
		/// Updates the web page panel content.
		/// </summary>
		[ServiceNodeMethod]
		public void UpdateContent()
		{
			Update();
		}

		/// <summary>
		/// Attempts to find a web page panel in the document and update the configuration.
		/// </summary>
		private void Update()
		{
			var page = this.document.ActivePageReference;
			// With no active page nothing is enqueued, so the client keeps what it showed before.
			if (page == null)
				return;

			var hasWebPagePanelContent = false;
			var webPageUri = "";
			var sandboxAttribute = string.Empty;
			// A URL is used only if a CollaborationPanel exists, its Url is set and the panel
			// allows it; otherwise sandbox stays empty.
			if (page.Panels.TryGetPanel<Elteno.Dxp.Application.Collaboration.CollaborationPanel>(out var webPagePanel) && webPagePanel.Url != null && webPagePanel.IsUriAllowed(webPagePanel.Url))
			{
				hasWebPagePanelContent = true;
				webPageUri = webPagePanel.Url.ToString();
				sandboxAttribute = document.Context.GetService<PreferenceManager>().GetPreference<Elteno.Dxp.Application.ApplicationPreferences>().SandboxAttributeForIframes;
			}

			if (!hasWebPagePanelContent)
			{
				// Here data holds message text rather than a URL, which isUrl false tells the
				// client.
				webPageUri = IsProfessional
					? WebControlResources.CollaborationPanelSetupInstructions
					: WebControlResources.CollaborationPanelNotSetup;
			}

			var settings = new JsonBundle();
			settings["isUrl"] = hasWebPagePanelContent;
			settings["data"] = webPageUri;
			settings["sandbox"] = sandboxAttribute;

			// The settings go to the client update call as one JSON argument.
			EnqueueScript("UpdateWebPagePanel", sb => sb.AppendFormat("Elteno.WebPagePanel.update({0});", settings.ToJson()));
		}
	}
}
