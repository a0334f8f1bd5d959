// Stand-in for Google's Analytics Admin V1Beta client library (Google.Analytics.Admin.V1Beta, which
// no package registry serves), written from its callers: the list messages the Gax-style
// AnalyticsAdminServiceClient pages through join Gax's paging contracts here, as Google's
// generated code does (the messages themselves come from protos/analytics_admin.proto).
using gaxgrpc = Google.Api.Gax.Grpc;
using sc = System.Collections;
using scg = System.Collections.Generic;

namespace Google.Analytics.Admin.V1Beta
{
    public partial class ListAccountsRequest : gaxgrpc::IPageRequest
    {
    }

    public partial class ListPropertiesRequest : gaxgrpc::IPageRequest
    {
    }

    public partial class ListAccountSummariesRequest : gaxgrpc::IPageRequest
    {
    }

    public partial class ListAccountsResponse : gaxgrpc::IPageResponse<Account>
    {
        /// <summary>Returns an enumerator that iterates through the resources in this response.</summary>
        public scg::IEnumerator<Account> GetEnumerator() => Accounts.GetEnumerator();

        sc::IEnumerator sc::IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ListPropertiesResponse : gaxgrpc::IPageResponse<Property>
    {
        /// <summary>Returns an enumerator that iterates through the resources in this response.</summary>
        public scg::IEnumerator<Property> GetEnumerator() => Properties.GetEnumerator();

        sc::IEnumerator sc::IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ListAccountSummariesResponse : gaxgrpc::IPageResponse<AccountSummary>
    {
        /// <summary>Returns an enumerator that iterates through the resources in this response.</summary>
        public scg::IEnumerator<AccountSummary> GetEnumerator() => AccountSummaries.GetEnumerator();

        sc::IEnumerator sc::IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
