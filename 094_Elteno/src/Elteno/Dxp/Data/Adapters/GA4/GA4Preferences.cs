/*
 * Google authentication preferences for this adapter, filed under the subcategory "Google
 * Analytics (GA4)", persistence version 1.0.
 */
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    [PersistenceVersion(1, 0)]
    internal sealed class GA4Preferences : GoogleAuthenticationPreferences
    {
        protected override string SubCategoryName { get { return "Google Analytics (GA4)"; } }
    }
}
