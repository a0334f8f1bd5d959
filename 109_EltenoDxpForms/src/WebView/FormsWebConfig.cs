/*
 * Supplies fixed web configuration values for the forms-hosted analysis; FormsWebAnalysis creates
 * one and exposes it as Configuration, and no value is read from settings.
 */
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.WebView
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class FormsWebConfig : IWebConfig
    {
        public bool AllowRelativeLinks
        {
            get { return false; }
        }

        public int NeedsRefreshInterval
        {
            get { return 15; }
        }

        public bool ShowBrandingLogo
        {
            get { return false; }
        }

        public bool ShowToolTip
        {
            get { return true; }
        }

        public bool ShowUserName
        {
            get { return true; }
        }

        public int ToolTipDelay
        {
            get { return 1000; }
        }

        public bool IncludeDetailedErrorInformation
        {
            get { return true; }
        }

        /// <summary>
        /// Never offers a link: fileLink is set to null and the result is false.
        /// </summary>
        public bool TryGetAnalysisWebLinkForTwitter(LibraryEntry entry, out string fileLink)
        {
            fileLink = null;
            return false;
        }
    }
}
