/*
 * Builds and runs the client script that opens the About dialog. The handler from
 * ToMenuItemHandler calls OnClicked, which gathers product, version, build date, legal, support
 * and homepage details from the cobranding service and product constants into a JSON bundle. That
 * bundle and the dialog texts are then placed in an AboutPopup call that goes to the supplied
 * callback. Values in the script are escaped for JavaScript string literals, and the link URLs are
 * HTML-attribute encoded.
 */
using Elteno.Dxp.Shared;
using System;
using System.Reflection;
using System.Web;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    internal class OpenAboutDropDownMenuItem
    {
        private readonly CobrandingService cobrandingService;
        private readonly Action<string> executeScriptCallback;

        public OpenAboutDropDownMenuItem(CobrandingService cobrandingService, Action<string> executeScriptCallback)
        {
            this.cobrandingService = cobrandingService;
            this.executeScriptCallback = executeScriptCallback;
        }

        /// <summary>
        /// Only a click action is passed, with no enablement callback, unlike the share and
        /// area-size handlers.
        /// </summary>
        public MenuItemHandler ToMenuItemHandler()
        {
            return MenuItemHandler.CreateConsumerHandler(OnClicked);
        }

        private static string FixUri(string url)
        {
            if (!url.ContainsOrdinal("://"))
            {
                url = "https://" + url;
            }

            return url;
        }

        /// <summary>
        /// Parses the executing assembly's file version text into a Version and lets
        /// AssemblyInformation derive the build date from it; text that is not a valid version
        /// makes the Version constructor throw.
        /// </summary>
        private static string GetBuildDate()
        {
            var fileVersion = AssemblyInformation.GetFileVersion(Assembly.GetExecutingAssembly());
            var version = new Version(fileVersion);
            return AssemblyInformation.GetBuildDate(version);
        }

        private string BuildOpenAboutDialogScript()
        {
            // The caption format is filled with the web product name, and then every '&' is
            // removed from the result.
            string textForDialogTitle = Localization.FormatInvariant(
                    HttpUtility.JavaScriptStringEncode(Resources.AboutCaptionFormat),
                    HttpUtility.JavaScriptStringEncode(cobrandingService.ProductNameWeb))
                    .ReplaceOrdinal("&", string.Empty);

            var information = new JsonBundle();
            information["debug"] = false;
            // The product caption, version name and source version are joined with single spaces
            // into one label.
            information["productInfoLabel"] = HttpUtility.JavaScriptStringEncode(cobrandingService.WebProductCaptionTrademarked) + " "
                + HttpUtility.JavaScriptStringEncode(ProductConstants.ProductVersionName) + " "
                + HttpUtility.JavaScriptStringEncode(ProductConstants.SourceVersion);
            information["copyright"] = HttpUtility.JavaScriptStringEncode(Localization.Format(ProductConstants.AboutCopyright));
            information["patentFormat"] = HttpUtility.JavaScriptStringEncode(ProductConstants.AboutPatentFormat);
            information["law"] = HttpUtility.JavaScriptStringEncode(ProductConstants.AboutLaw);
            information["buildVersionLabel"] = Localization.Format(
                    HttpUtility.JavaScriptStringEncode(Dxp.Application.Properties.Resources.AboutFileVersionFormat),
                    HttpUtility.JavaScriptStringEncode(ProductConstants.ProductBuildVersionString));
            information["buildDateLabel"] = Localization.Format(
                    HttpUtility.JavaScriptStringEncode(Dxp.Application.Properties.Resources.AboutBuildDateFormat),
                    GetBuildDate());
            information["supportLabel"] = HttpUtility.JavaScriptStringEncode(Dxp.Application.Properties.Resources.AboutSupportFormat);

            // link carries the scheme-completed, attribute-encoded URL for use in an anchor, while
            // label keeps the URL exactly as configured for display.
            information["support"] = new JsonBundle()
                .Add("link", HttpUtility.HtmlAttributeEncode(FixUri(cobrandingService.SupportUrl)))
                .Add("label", HttpUtility.JavaScriptStringEncode(cobrandingService.SupportUrl));

            information["homepage"] = new JsonBundle()
                .Add("link", HttpUtility.HtmlAttributeEncode(FixUri(cobrandingService.CompanyUrl)))
                .Add("label", HttpUtility.JavaScriptStringEncode(cobrandingService.CompanyUrl));

            // The serialized JSON is escaped again so it can sit inside the single-quoted third
            // argument of the popup call.
            return Localization.FormatInvariant(
                    "Elteno.AboutPopup.show('{0}','{1}','{2}');",
                    HttpUtility.JavaScriptStringEncode(textForDialogTitle),
                    HttpUtility.JavaScriptStringEncode(WebControlResources.CloseButtonText),
                    HttpUtility.JavaScriptStringEncode(information.ToJson()));
        }

        private void OnClicked()
        {
            // The script is rebuilt on every click, so current cobranding values and resources are
            // used each time.
            executeScriptCallback(BuildOpenAboutDialogScript());
        }
    }
}
