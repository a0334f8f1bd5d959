// Stand-in for Google's Analytics Admin V1Beta client library (Google.Analytics.Admin.V1Beta, which
// no package registry serves), written from its callers: the Gax-style client that the GA4 adapter
// (part 094) builds with AnalyticsAdminServiceClientBuilder and pages through with ListAccountsAsync,
// ListPropertiesAsync and ListAccountSummariesAsync. Only those members are here.
using gax = Google.Api.Gax;
using gaxgrpc = Google.Api.Gax.Grpc;
using mel = Microsoft.Extensions.Logging;
using scg = global::System.Collections.Generic;
using sco = global::System.Collections.ObjectModel;

namespace Google.Analytics.Admin.V1Beta
{
    /// <summary>
    /// AnalyticsAdminService client wrapper, for convenient use: every list call returns a
    /// sequence that fetches the following pages on demand through the page tokens.
    /// </summary>
    public class AnalyticsAdminServiceClient
    {
        /// <summary>
        /// The default endpoint for the AnalyticsAdminService service, which is a host of
        /// "analyticsadmin.googleapis.com" and a port of 443.
        /// </summary>
        public static string DefaultEndpoint { get; } = "analyticsadmin.googleapis.com:443";

        /// <summary>The default AnalyticsAdminService scopes.</summary>
        public static scg::IReadOnlyList<string> DefaultScopes { get; } = new sco::ReadOnlyCollection<string>(new string[]
        {
            "https://www.googleapis.com/auth/analytics.edit",
            "https://www.googleapis.com/auth/analytics.readonly",
        });

        /// <summary>The service metadata associated with this client type.</summary>
        public static gaxgrpc::ServiceMetadata ServiceMetadata { get; } = new gaxgrpc::ServiceMetadata(
            AnalyticsAdminService.Descriptor,
            DefaultEndpoint,
            DefaultScopes,
            true,
            gax::ApiTransports.Grpc,
            new gaxgrpc::ApiMetadata("Google.Analytics.Admin.V1Beta", new[] { AnalyticsAdminReflection.Descriptor }));

        internal static gaxgrpc::ChannelPool ChannelPool { get; } = new gaxgrpc::ChannelPool(ServiceMetadata);

        private readonly gaxgrpc::ApiCall<ListAccountsRequest, ListAccountsResponse> _callListAccounts;

        private readonly gaxgrpc::ApiCall<ListPropertiesRequest, ListPropertiesResponse> _callListProperties;

        private readonly gaxgrpc::ApiCall<ListAccountSummariesRequest, ListAccountSummariesResponse> _callListAccountSummaries;

        /// <summary>Constructs a client wrapper for the AnalyticsAdminService service.</summary>
        /// <param name="grpcClient">The underlying gRPC client.</param>
        /// <param name="logger">Optional logger, or null.</param>
        public AnalyticsAdminServiceClient(AnalyticsAdminService.AnalyticsAdminServiceClient grpcClient, mel::ILogger logger = null)
        {
            GrpcClient = grpcClient;
            gaxgrpc::ClientHelper clientHelper = new gaxgrpc::ClientHelper(new Settings(), logger);
            _callListAccounts = clientHelper.BuildApiCall<ListAccountsRequest, ListAccountsResponse>(
                "ListAccounts", grpcClient.ListAccountsAsync, grpcClient.ListAccounts, null);
            _callListProperties = clientHelper.BuildApiCall<ListPropertiesRequest, ListPropertiesResponse>(
                "ListProperties", grpcClient.ListPropertiesAsync, grpcClient.ListProperties, null);
            _callListAccountSummaries = clientHelper.BuildApiCall<ListAccountSummariesRequest, ListAccountSummariesResponse>(
                "ListAccountSummaries", grpcClient.ListAccountSummariesAsync, grpcClient.ListAccountSummaries, null);
        }

        /// <summary>The underlying gRPC AnalyticsAdminService client.</summary>
        public AnalyticsAdminService.AnalyticsAdminServiceClient GrpcClient { get; }

        /// <summary>Returns all accounts accessible by the caller.</summary>
        /// <param name="request">The request object containing all of the parameters for the API call.</param>
        /// <param name="callSettings">If not null, applies overrides to this RPC call.</param>
        /// <returns>A pageable asynchronous sequence of <see cref="Account"/> resources.</returns>
        public virtual gax::PagedAsyncEnumerable<ListAccountsResponse, Account> ListAccountsAsync(ListAccountsRequest request, gaxgrpc::CallSettings callSettings = null)
        {
            return new gaxgrpc::GrpcPagedAsyncEnumerable<ListAccountsRequest, ListAccountsResponse, Account>(_callListAccounts, request, callSettings);
        }

        /// <summary>Returns child Properties under the specified parent Account.</summary>
        /// <param name="request">The request object containing all of the parameters for the API call.</param>
        /// <param name="callSettings">If not null, applies overrides to this RPC call.</param>
        /// <returns>A pageable asynchronous sequence of <see cref="Property"/> resources.</returns>
        public virtual gax::PagedAsyncEnumerable<ListPropertiesResponse, Property> ListPropertiesAsync(ListPropertiesRequest request, gaxgrpc::CallSettings callSettings = null)
        {
            return new gaxgrpc::GrpcPagedAsyncEnumerable<ListPropertiesRequest, ListPropertiesResponse, Property>(_callListProperties, request, callSettings);
        }

        /// <summary>Returns summaries of all accounts accessible by the caller.</summary>
        /// <param name="request">The request object containing all of the parameters for the API call.</param>
        /// <param name="callSettings">If not null, applies overrides to this RPC call.</param>
        /// <returns>A pageable asynchronous sequence of <see cref="AccountSummary"/> resources.</returns>
        public virtual gax::PagedAsyncEnumerable<ListAccountSummariesResponse, AccountSummary> ListAccountSummariesAsync(ListAccountSummariesRequest request, gaxgrpc::CallSettings callSettings = null)
        {
            return new gaxgrpc::GrpcPagedAsyncEnumerable<ListAccountSummariesRequest, ListAccountSummariesResponse, AccountSummary>(_callListAccountSummaries, request, callSettings);
        }

        /// <summary>Settings of the calls: Gax's defaults (no per-method retry or timeout).</summary>
        private sealed class Settings : gaxgrpc::ServiceSettingsBase
        {
        }
    }
}
