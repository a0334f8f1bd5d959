/*
 * Menu handler that shares the current analysis on Twitter. IsEnabled and OnClicked both go
 * through GetUrl, which resolves the application and the web configuration from the document's
 * context and asks GetTwitterShareUrl for a share link. The item is enabled only when a document
 * is open and that link is non-empty. On click, the link is placed in a call to the client share
 * script, which goes to the supplied callback.
 */
using System;
using System.Text;
using System.Web;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    internal sealed class TwitterDropDownMenuItem
    {
        private readonly IWebAnalysis webAnalysis;
        private readonly Action<string> executeScriptCallback;

        public TwitterDropDownMenuItem(IWebAnalysis webAnalysis, Action<string> executeScriptCallback)
        {
            this.webAnalysis = webAnalysis;
            this.executeScriptCallback = executeScriptCallback;
        }

        public MenuItemHandler ToMenuItemHandler()
        {
            return MenuItemHandler.CreateConsumerHandler(() => this.OnClicked(), this.IsEnabled);
        }

        private bool IsEnabled()
        {
            var document = this.webAnalysis.AnalysisApplication.Document;
            return document != null && !string.IsNullOrEmpty(GetUrl(document));
        }

        private void OnClicked()
        {
            var document = this.webAnalysis.AnalysisApplication.Document;
            // The URL is computed again, not cached from IsEnabled, so it reflects the document's
            // current save location.
            var script = Localization.FormatInvariant("Elteno.Twitter.share('{0}');", GetUrl(document));

            executeScriptCallback(script);
        }

        private static string GetTwitterShareUrl(Document document, AnalysisApplication application, IWebConfig configuration)
        {
            DocumentLocation documentLocation = application.DocumentManager.DocumentSaveLocation;
            if (documentLocation == null || documentLocation.LibraryEntry == null)
            {
                return null;
            }

            LibraryEntry entry = documentLocation.LibraryEntry;

            string url;
            if (entry.IsSaved && entry.HasField(LibraryEntry.Fields.Path) && !string.IsNullOrEmpty(entry.Path)
                                && configuration.TryGetAnalysisWebLinkForTwitter(entry, out url)) //local documents return null
            {
                var sb = new StringBuilder();
                sb.Append("https://twitter.com/share");
                // The first parameter passes isFirst so that it is introduced by '?'; every later
                // one is joined with '&'.
                TwitterDropDownMenuItem.AppendUrlParameter(sb, "url", url, true);
                TwitterDropDownMenuItem.AppendUrlParameter(sb, "text", entry.Title);

                // hashtags is added only when there is at least one keyword; the keywords are
                // joined with commas before encoding.
                var keywords = document.Properties.Keywords;
                if (keywords != null && keywords.Count > 0)
                {
                    TwitterDropDownMenuItem.AppendUrlParameter(sb, "hashtags", string.Join(",", keywords));
                }

                TwitterDropDownMenuItem.AppendUrlParameter(sb, "via", "tibco");
                return sb.ToString();
            }

            return null;
        }

        private static void AppendUrlParameter(StringBuilder sb, string parameterName, string parameterValue, bool isFirst = false)
        {
            // Values are URL-encoded, so spaces become '+' and commas become %2c.
            sb.AppendFormat("{0}{1}={2}", isFirst ? "?" : "&", parameterName, HttpUtility.UrlEncode(parameterValue));
        }

        private static string GetUrl(Document document)
        {
            // Both services are looked up from the document's context on every call.
            return TwitterDropDownMenuItem.GetTwitterShareUrl(document, document.Context.GetService<AnalysisApplication>(), document.Context.GetService<IWebAnalysis>().Configuration);
        }
    }
}
