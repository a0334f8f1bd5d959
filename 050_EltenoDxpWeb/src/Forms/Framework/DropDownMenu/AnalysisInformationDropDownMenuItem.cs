/*
 * Builds an HTML summary of the current analysis file, wraps it in a script call that opens an
 * info popup, and hands that script to the callback on click. Unlike the other entries it does not
 * derive from DropDownMenuItem; ToMenuItemHandler exposes OnClicked and IsEnabled as a consumer
 * handler instead. IsEnabled reports false when the file info is null, while the builder reads the
 * file info without checking it.
 */
using System;
using System.Text;
using System.Web;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	internal class AnalysisInformationDropDownMenuItem
	{
		private readonly Action<string> executeScriptCallback;
		private readonly IWebAnalysis webAnalysis;

		public AnalysisInformationDropDownMenuItem(IWebAnalysis webAnalysis, Action<string> executeScriptCallback)
		{
			this.webAnalysis = webAnalysis;
			this.executeScriptCallback = executeScriptCallback;
		}

		public MenuItemHandler ToMenuItemHandler()
		{
			return MenuItemHandler.CreateConsumerHandler(OnClicked, IsEnabled, null, null);
		}

		private string BuildOpenAnalysisInformationDialogScript()
		{
			StringBuilder content = new StringBuilder();
			IAnalysisFileInfo fileInfo = webAnalysis.AnalysisFileInfo;

			// Values from the file and library entry are HTML-encoded before going into the
			// markup, while the resource labels are inserted as they are.
			content.AppendFormat(Localization.CurrentCulture, "<h1>{0}</h1>", HttpUtility.HtmlEncode(fileInfo.FileName));
			content.AppendFormat(Localization.CurrentCulture, "<p><b>{0}</b> {1}</p>",
				WebControlResources.AnalysisInfoPath, HttpUtility.HtmlEncode(fileInfo.LibraryEntry.ParentPath));

			string description = fileInfo.LibraryEntry.Description;
			// The description row is left out when the description is null, empty or only
			// whitespace.
			if (!string.IsNullOrWhiteSpace(description))
				content.AppendFormat(Localization.CurrentCulture, "<p><b>{0}</b> {1}</p>",
					WebControlResources.AnalysisInfoDescription, HttpUtility.HtmlEncode(description));

			content.Append("<p>");
			content.AppendFormat(Localization.CurrentCulture, "<p><b>{0}</b> {1}</p>",
				WebControlResources.AnalysisInfoLastModified, HttpUtility.HtmlEncode(fileInfo.Modified));

			// When no link can be made (offline, say), link is null and both URLs are left empty.
			MelbeNoLink.TryCreateLink(fileInfo.LibraryEntry, out var link);
			var uri = link?.GetUri(MelbeNoLink.PreferredOutput.DefaultMelbeNo);
			var uriWebClient = link?.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.DefaultHttp);

			content.Append("<p>");
			content.AppendFormat(Localization.CurrentCulture, "<p><b>{0}</b> {1}</p>",
				WebControlResources.AnalysisInfoLibraryUrlThickClient, HttpUtility.HtmlEncode(uri));

			content.Append("<p>");
			content.AppendFormat(Localization.CurrentCulture, "<p><b>{0}</b> {1}</p>",
				WebControlResources.AnalysisInfoLibraryUrlWebClient, HttpUtility.HtmlEncode(uriWebClient));

			content.AppendFormat(Localization.CurrentCulture, "<p><b>{0}</b> {1}</p>",
				WebControlResources.AnalysisInfoGuid, HttpUtility.HtmlEncode(fileInfo.LibraryEntry.Id));
			// The modifier's name is added only when the configuration's ShowUserName is on.
			if (webAnalysis.Configuration.ShowUserName)
			{
				string modifiedBy = fileInfo.ModifiedBy;
				content.AppendFormat(Localization.CurrentCulture, "<b>{0}</b> {1}",
					WebControlResources.AnalysisInfoModifiedBy, HttpUtility.HtmlEncode(modifiedBy));
			}
			content.Append("</p>");

			// The title, button text and HTML each go through JavaScriptStringEncode because they
			// sit inside single-quoted script literals, where a quote or line break would
			// otherwise end the string.
			return Localization.Format("Elteno.InfoPopup.show('{0}','{1}','{2}');",
				HttpUtility.JavaScriptStringEncode(WebControlResources.AnalysisInformationDialogTitle),
				HttpUtility.JavaScriptStringEncode(WebControlResources.CloseButtonText),
				HttpUtility.JavaScriptStringEncode(content.ToString()));
		}

		private bool IsEnabled()
		{
			// Returns false when the customization hides the tool, even if file info exists.
			if (!webAnalysis.Customization.showAnalysisInformationTool)
				return false;

			return webAnalysis.AnalysisFileInfo != null;
		}

		private void OnClicked()
		{
			executeScriptCallback(BuildOpenAnalysisInformationDialogScript());
		}
	}
}
