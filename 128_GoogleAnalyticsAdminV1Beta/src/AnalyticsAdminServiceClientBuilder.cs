// Stand-in for Google's Analytics Admin V1Beta client library (Google.Analytics.Admin.V1Beta, which
// no package registry serves), written from its callers: the GA4 adapter (part 094) sets Credential
// and calls BuildAsync. The channel, credentials and CallInvoker handling are Gax's own.
using gaxgrpc = Google.Api.Gax.Grpc;
using grpccore = global::Grpc.Core;
using st = System.Threading;
using stt = System.Threading.Tasks;

namespace Google.Analytics.Admin.V1Beta
{
    /// <summary>Builder class for <see cref="AnalyticsAdminServiceClient"/> to provide simple configuration of credentials, endpoint etc.</summary>
    public sealed class AnalyticsAdminServiceClientBuilder : gaxgrpc::ClientBuilderBase<AnalyticsAdminServiceClient>
    {
        /// <summary>Creates a new builder with default settings.</summary>
        public AnalyticsAdminServiceClientBuilder() : base(AnalyticsAdminServiceClient.ServiceMetadata)
        {
        }

        /// <summary>Builds the resulting client.</summary>
        public override AnalyticsAdminServiceClient Build()
        {
            Validate();
            grpccore::CallInvoker callInvoker = CreateCallInvoker();
            return new AnalyticsAdminServiceClient(new AnalyticsAdminService.AnalyticsAdminServiceClient(callInvoker), Logger);
        }

        /// <summary>Builds the resulting client asynchronously.</summary>
        public override async stt::Task<AnalyticsAdminServiceClient> BuildAsync(st::CancellationToken cancellationToken = default(st::CancellationToken))
        {
            Validate();
            grpccore::CallInvoker callInvoker = await CreateCallInvokerAsync(cancellationToken).ConfigureAwait(false);
            return new AnalyticsAdminServiceClient(new AnalyticsAdminService.AnalyticsAdminServiceClient(callInvoker), Logger);
        }

        /// <summary>Returns the channel pool to use when no other options are specified.</summary>
        protected override gaxgrpc::ChannelPool GetChannelPool() => AnalyticsAdminServiceClient.ChannelPool;
    }
}
