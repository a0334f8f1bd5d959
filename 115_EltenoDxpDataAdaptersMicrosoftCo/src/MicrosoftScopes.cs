/*
 * Holds one shared OAuth 2.0 scope, Sites.Read.All, created once at type initialization.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    internal static class MicrosoftScopes
    {
        #region Fields

        public static readonly OAuth2Scope SitesReadAll = OAuth2Scope.Create("Sites.Read.All");

        #endregion
    }
}
