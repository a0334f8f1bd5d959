/*
 * Shared base for portfolio menu tools that act on a document's active visual. The sealed Document
 * overloads resolve the active page's active visual into VisualContent and pass it on to the
 * VisualContent overloads: ExecuteCore, which subclasses implement, and IsEnabledCore. A tool is
 * enabled only when an active visual exists, its type is not the HTML text area, and a list panel
 * web view is found that is not disposed and has write access. Visibility does not depend on the
 * document.
 */
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Application;

namespace Elteno.Dxp.Forms.Portfolio.Tools
{
    [DoNotUseOutsideAssembly]
    internal abstract class PortfolioToolBase : Tool<Document>
    {
        private readonly string menuText;

        /// <summary>
        /// Subclasses supply only the menu text; the license is fixed to the lists feature and the
        /// category to the marked-rows menu category from PortfolioController.
        /// </summary>
        protected PortfolioToolBase(string menuText)
            : this(menuText, LicensedFeatures.Lists, PortfolioController.GetInternalMenuCategoryMarkedRows())
        {
        }

        private PortfolioToolBase(string menuText, Dxp.Framework.License.ILicensedFeature requiredLicense, MenuCategory menuCategory)
            : base(requiredLicense, menuCategory)
        {
            this.menuText = menuText;
        }

        internal override string MenuText
        {
            get { return menuText; }
        }

        internal abstract void ExecuteCore(VisualContent context);

        internal static bool IsEnabledCore(VisualContent content)
        {
            var isEnabled = false;
            var webView = GetListPanelWebView(content);
            if (webView != null)
            {
                // A disposed view, or one without write access, leaves the tool disabled.
                isEnabled = !webView.IsDisposed && webView.HasWriteAccess;
            }

            return isEnabled;
        }

        protected static ListPanelWebView GetListPanelWebView(VisualContent context)
        {
            // Takes the first view registered for the page's portfolio panel and casts it to
            // ListPanelWebView; null results when the page has no portfolio panel or no view is
            // registered.
            var page = context.Context.GetAncestor<Page>();
            ListPanelWebView webView = null;
            if (page.Panels.TryGetPanel(out PortfolioPanel portfolio))
            {
                webView = (ListPanelWebView)context.Context.GetService<WebViewRegistry>().GetViews(portfolio).FirstOrDefault();
            }

            return webView;
        }

        protected static bool IsSupportedVisualizationType(string typeIdentifierName)
        {
            // Every name except "Elteno.HtmlTextArea" counts as supported.
            return typeIdentifierName != "Elteno.HtmlTextArea";
        }

        protected sealed override void ExecuteCore(Document context)
        {
            ExecuteCore(GetVisualContent(context));
        }

        protected sealed override bool IsEnabledCore(Document context)
        {
            var content = GetVisualContent(context);
            // The null check runs first so the visual's type id is never read from a null content.
            return content != null && IsSupportedVisualizationType(content) && IsEnabledCore(content);
        }

        protected sealed override bool IsVisibleCore(Document context)
        {
            return true;
        }

        private static bool IsSupportedVisualizationType(VisualContent visualContent)
        {
            return IsSupportedVisualizationType(visualContent.TypeId.Name);
        }

        private static VisualContent GetVisualContent(Document document)
        {
            // A missing document, active page or active visual gives null, which IsEnabledCore
            // treats as disabled.
            if (document == null || document.ActivePageReference == null || document.ActivePageReference.ActiveVisualReference == null)
            {
                return null;
            }
            return PortfolioController.GetInternalVisualInternalContent(document.ActivePageReference.ActiveVisualReference);
        }
    }
}
