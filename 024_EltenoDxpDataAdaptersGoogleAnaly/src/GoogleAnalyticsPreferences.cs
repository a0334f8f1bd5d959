using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    /// <summary>
    /// Configuration settings for the Google Analytics adapter.
    /// </summary>
    [PersistenceVersion(1, 0)]
    internal sealed class GoogleAnalyticsPreferences : GoogleAuthenticationPreferences
    {
        /// <inheritdoc/>
        protected override string SubCategoryName => "GoogleAnalytics";
    }
}
