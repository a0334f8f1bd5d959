/*
 * Reacts to finished main-frame loads by asking the owner whether to show an error page. If so, it
 * loads a self-contained HTML page encoded as a base64 data URL. Each such URL is remembered so
 * that PreventBrowserNavigateEvent reports it as the handler's own navigation, returning true for
 * it just once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class LoadHandler : CefLoadHandler
    {
        /// <summary>
        /// This set is static, so its one-shot entries are shared by all handlers; the first lookup
        /// that finds an entry removes it.
        /// </summary>
        private static readonly HashSet<string> temporarilyAllowedUrls = new HashSet<string>();
        private readonly ICefBrowserControl owner;

        public LoadHandler(ICefBrowserControl owner)
        {
            this.owner = owner;
        }

        public static bool PreventBrowserNavigateEvent(string url)
        {
            if (temporarilyAllowedUrls.Contains(url))
            {
                temporarilyAllowedUrls.Remove(url);
                return true;
            }

            return false;
        }

        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            if (!frame.IsMain)
                return;

            // Navigating back to history will not trigger a status code.
            if (httpStatusCode <= 0)
                return;

            // The owner is told whether the status was exactly 200 and returns whether to show the
            // error page; a 201, for example, is passed as false.
            bool show = owner.OnLoadEnd(httpStatusCode == 200);
            if (show)
            {
                string status = httpStatusCode.ToString();
                // Known codes get their enum name appended: 404 becomes "404 NotFound", while a
                // code with no enum member, such as 299, stays "299".
                if (Enum.IsDefined(typeof(HttpStatusCode), httpStatusCode))
                    status = $"{httpStatusCode} {(HttpStatusCode)httpStatusCode}";

                ShowErrorPage(frame, status, frame.Url);
            }
        }

        private static string GetErrorPageDataUrl(string errorText, string failedUrl)
        {
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html>");
            html.AppendLine("<head>");
            html.AppendLine("<style>");
            html.AppendLine("html, body { width: 100%; height: 100%; }");
            html.AppendLine("body { background-color: #fff; font-family: sans-serif; margin: 0; }");
            html.AppendLine(
                ".center { display: flex; flex-direction: column; justify-content: center; align-items: center; height: 100%; }");
            html.AppendLine("h3 { font-size: 1.5em; font-weight: normal; text-align: center; }");
            html.AppendLine("p { text-align: center; }");
            html.AppendLine("</style>");
            html.AppendLine("</head>");
            html.AppendLine("<body>");
            html.AppendLine("<div class=\"center\">");
            // The error text and URL are HTML-encoded, so characters such as <, & or quotes show
            // as text and cannot end the heading or the single-quoted href.
            html.AppendFormat("<h3>{0}</h3>", HtmlEncode(errorText));
            html.AppendFormat("<h3>Navigation to <a href='{0}'>{0}</a> failed</h3>", HtmlEncode(failedUrl));
            html.AppendFormat("<p>{0}<br/>{1}</p>",
                HtmlEncode(typeof(ICefBrowserControl).Assembly.FullName),
                HtmlEncode(typeof(CefRuntime).Assembly.FullName));
            html.AppendFormat("<p>Chrome: {0}</p>", HtmlEncode(CefRuntime.ChromeVersion));
            html.AppendLine("</div>");
            html.AppendLine("</body>");
            html.AppendLine("</html>");
            // UTF-8 without a byte order mark keeps leading BOM bytes out of the encoded page.
            var bomless = new UTF8Encoding(false);
            byte[] htmlBytes = bomless.GetBytes(html.ToString());
            return string.Format(CultureInfo.InvariantCulture, "data:text/html;base64,{0}", Convert.ToBase64String(htmlBytes));
        }

        internal static string HtmlEncode(string input)
        {
            return WebUtility.HtmlEncode(input);
        }

        private static void ShowErrorPage(CefFrame frame, string errorText, string failedUrl)
        {
            string url = GetErrorPageDataUrl(errorText, failedUrl);
            // The entry is added before LoadUrl, so it already exists when the navigation to the
            // data URL is checked.
            temporarilyAllowedUrls.Add(url);
            frame.LoadUrl(url);
        }
    }
}
