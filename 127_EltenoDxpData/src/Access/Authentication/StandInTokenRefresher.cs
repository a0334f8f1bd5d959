/*
 * A token refresher that never obtains a token. Every refresh attempt returns the same error,
 * fixed when the instance was created.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class StandInTokenRefresher : ITokenRefresher
    {
        private readonly DataAdapterMethodError refreshError;

        private StandInTokenRefresher(DataAdapterMethodError refreshError)
        {
            this.refreshError = refreshError;
        }

        /// <summary>
        /// Always leaves refreshedToken null and returns the stored error, whatever token or
        /// settings are passed.
        /// </summary>
        public DataAdapterMethodError? TryRefreshToken(TokenAuthenticationSettings tokenSettings, AdapterToken expiredToken, out AdapterToken? refreshedToken)
        {
            refreshedToken = null;
            return refreshError;
        }

        /// <summary>
        /// The only way to create an instance: the error says refresh is unsupported, built from a
        /// localized resource message.
        /// </summary>
        public static StandInTokenRefresher TokenRefreshNotSupported()
            => new(DataAdapterMethodError.CreateTokenError(Resources.DataAdapterTokenRefreshError_TokenRefreshIsNotSupported, null, true));
    }
}
