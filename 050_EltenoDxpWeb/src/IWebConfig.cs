using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Web
{
    /// <summary>
    /// Web client settings that are read-only to the session.
    /// </summary>
    internal interface IWebConfig
    {
        bool AllowRelativeLinks { get; }
        /// <summary>
        /// An interval for refresh checks; its unit is not stated here.
        /// </summary>
        int NeedsRefreshInterval { get; }

        bool ShowBrandingLogo { get; }

        bool ShowToolTip { get; }
        bool ShowUserName { get; }
        /// <summary>
        /// Delay before a tooltip is shown; it only matters when ShowToolTip is true.
        /// </summary>
        int ToolTipDelay { get; }
        /// <summary>
        /// Controls whether error details are included in what the user sees.
        /// </summary>
        bool IncludeDetailedErrorInformation { get; }
        /// <summary>
        /// Used by twitter to get a link to a WAA, only results when running AS
        /// </summary>
        /// <param name="entry">The entry to get the link for, usually localhost path for AS</param>
        /// <param name="fileLink">Where to store the result if it the file is a WAA and the file can be mapped to an URL</param>
        /// <returns>True if fileLink is set to an actual WAA link, or false if no link could be found. fileLink will be null if no link was found</returns>
        bool TryGetAnalysisWebLinkForTwitter(LibraryEntry entry, out string fileLink);
    }
}
