/*
 * View model for the Google Analytics adapter. It passes the execution context, the credentials
 * view model and the GoogleAnalyticsAdapterBuilder unchanged to DataAdapterViewModel and adds no
 * behavior of its own.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    internal sealed class GoogleAnalyticsViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// Constructs an instance of <see cref="GoogleAnalyticsViewModel"/>.
        /// </summary>
        public GoogleAnalyticsViewModel(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel dataAdapterCredentialSettings,
            GoogleAnalyticsAdapterBuilder builder) : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }
    }
}
