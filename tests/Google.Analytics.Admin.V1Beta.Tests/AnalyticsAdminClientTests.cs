/*
 * Tests the Analytics Admin client against FakeAdminServer, with no network involved. The
 * builder-made client is checked for paged async listings, the generated gRPC client for the
 * service method names it sends, and the messages for their protobuf field numbers. Each test
 * registers handlers by short method name. It then checks the data returned and server.Calls, the
 * list of full method names in call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Api.Gax.Grpc;
using Xunit;

namespace Google.Analytics.Admin.V1Beta.Tests
{
    public class AnalyticsAdminClientTests
    {
        /// <summary>
        /// The prefix of every full method name that the fake server records.
        /// </summary>
        private const string Service = "/google.analytics.admin.v1beta.AnalyticsAdminService/";

        /// <summary>
        /// Setting CallInvoker to the fake server sends every call of the built client through it.
        /// </summary>
        private static async Task<AnalyticsAdminServiceClient> BuildAsync(FakeAdminServer server)
        {
            return await new AnalyticsAdminServiceClientBuilder { CallInvoker = server }.BuildAsync(CancellationToken.None);
        }

        /// <summary>Serves accounts/0 .. accounts/(count-1), two a page, the page token being the next index.</summary>
        private static List<string> ServeAccounts(FakeAdminServer server, int count)
        {
            // Holds the page token of each ListAccounts request, one entry per page asked for.
            var tokens = new List<string>();
            server.Handle("ListAccounts", ListAccountsRequest.Parser.ParseFrom, request =>
            {
                tokens.Add(request.PageToken);
                // An empty token means the first page; otherwise the token is the index to start
                // at. With count 5: "" serves 0 and 1 and returns "2"; "2" serves 2 and 3 and
                // returns "4"; "4" serves only 4, and since end equals count it returns "", which
                // ends the paging.
                int start = request.PageToken.Length == 0 ? 0 : int.Parse(request.PageToken);
                int end = Math.Min(start + 2, count);
                var response = new ListAccountsResponse { NextPageToken = end < count ? end.ToString() : "" };
                for (int i = start; i < end; i++)
                {
                    response.Accounts.Add(new Account { Name = "accounts/" + i, DisplayName = "Account " + i });
                }

                return response;
            });
            return tokens;
        }

        [Fact]
        public async Task ListAccountsAsync_BuiltClientPagesThroughEveryAccount()
        {
            var server = new FakeAdminServer();
            List<string> tokens = ServeAccounts(server, 5);
            AnalyticsAdminServiceClient client = await BuildAsync(server);

            var accounts = new List<Account>();
            await foreach (var account in client.ListAccountsAsync(new ListAccountsRequest(), CallSettings.FromCancellationToken(CancellationToken.None)).ConfigureAwait(false))
            {
                accounts.Add(account);
            }

            Assert.Equal(new[] { "accounts/0", "accounts/1", "accounts/2", "accounts/3", "accounts/4" }, accounts.Select(a => a.Name));
            Assert.Equal("Account 3", accounts[3].DisplayName);
            // Three requests, matching the trace in ServeAccounts.
            Assert.Equal(new[] { "", "2", "4" }, tokens);
            Assert.All(server.Calls, call => Assert.Equal(Service + "ListAccounts", call));
        }

        [Fact]
        public async Task ListPropertiesAsync_KeepsTheFilterOnEveryPage_AndAnEmptyListingEndsAtOnce()
        {
            var server = new FakeAdminServer();
            var filters = new List<string>();
            // The first page, with an empty token, returns properties/1 and the token "next"; any
            // later page returns properties/2 and an empty token.
            server.Handle("ListProperties", ListPropertiesRequest.Parser.ParseFrom, request =>
            {
                filters.Add(request.Filter);
                bool first = request.PageToken.Length == 0;
                var response = new ListPropertiesResponse { NextPageToken = first ? "next" : "" };
                response.Properties.Add(new Property { Name = first ? "properties/1" : "properties/2", DisplayName = "Site", Parent = "accounts/7" });
                return response;
            });
            // With count 0 the first page is empty and its next token is "", so the listing must
            // stop after one request.
            List<string> accountTokens = ServeAccounts(server, 0);
            AnalyticsAdminServiceClient client = await BuildAsync(server);

            var properties = new List<Property>();
            await foreach (var property in client.ListPropertiesAsync(new ListPropertiesRequest { Filter = "parent:accounts/7" }))
            {
                properties.Add(property);
            }

            Assert.Equal(new[] { "properties/1", "properties/2" }, properties.Select(p => p.Name));
            Assert.All(properties, p => Assert.Equal("accounts/7", p.Parent));
            // The filter of the original request is sent again with the second page.
            Assert.Equal(new[] { "parent:accounts/7", "parent:accounts/7" }, filters);

            var accounts = new List<Account>();
            await foreach (var account in client.ListAccountsAsync(new ListAccountsRequest()))
            {
                accounts.Add(account);
            }

            Assert.Empty(accounts);
            // One token recorded means an empty first page ends the listing without asking for
            // another.
            Assert.Single(accountTokens);
        }

        [Fact]
        public async Task ListAccountSummariesAsync_CarriesEachAccountsPropertySummaries()
        {
            var server = new FakeAdminServer();
            // The reply carries no next page token, so a single request ends the listing.
            server.Handle("ListAccountSummaries", ListAccountSummariesRequest.Parser.ParseFrom, request =>
            {
                var summary = new AccountSummary { Account = "accounts/1", DisplayName = "One" };
                summary.PropertySummaries.Add(new PropertySummary { Property = "properties/10", DisplayName = "Shop", Parent = "accounts/1" });
                summary.PropertySummaries.Add(new PropertySummary { Property = "properties/11", DisplayName = "Blog", Parent = "accounts/1" });
                var response = new ListAccountSummariesResponse();
                response.AccountSummaries.Add(summary);
                return response;
            });
            AnalyticsAdminServiceClient client = await BuildAsync(server);

            var summaries = new List<AccountSummary>();
            await foreach (var summary in client.ListAccountSummariesAsync(new ListAccountSummariesRequest()))
            {
                summaries.Add(summary);
            }

            AccountSummary only = Assert.Single(summaries);
            Assert.Equal(new[] { "properties/10", "properties/11" }, only.PropertySummaries.Select(p => p.Property));
            Assert.Equal(new[] { "Shop", "Blog" }, only.PropertySummaries.Select(p => p.DisplayName));
            // Only one call reached the server.
            Assert.Equal(new[] { Service + "ListAccountSummaries" }, server.Calls);
        }

        [Fact]
        public void GeneratedClientTail_CallsTheServiceMethodsByTheirWireNames()
        {
            var server = new FakeAdminServer();
            server.Handle("ListCustomDimensions", ListCustomDimensionsRequest.Parser.ParseFrom, request =>
            {
                var response = new ListCustomDimensionsResponse();
                // The name is built from the request's parent, so the assertion shows that the
                // request reached the handler.
                response.CustomDimensions.Add(new CustomDimension { Name = request.Parent + "/customDimensions/1", ParameterName = "plan", Scope = CustomDimension.Types.DimensionScope.User });
                return response;
            });
            server.Handle("GetMeasurementProtocolSecret", GetMeasurementProtocolSecretRequest.Parser.ParseFrom, request =>
                new MeasurementProtocolSecret { Name = request.Name, SecretValue = "s" });
            // The generated gRPC client is built straight on the fake invoker, without the
            // builder.
            var grpcClient = new AnalyticsAdminService.AnalyticsAdminServiceClient(server);

            ListCustomDimensionsResponse dimensions = grpcClient.ListCustomDimensions(new ListCustomDimensionsRequest { Parent = "properties/3" });
            // The fake finishes the call before returning, so Result does not block.
            MeasurementProtocolSecret secret = grpcClient.GetMeasurementProtocolSecretAsync(new GetMeasurementProtocolSecretRequest { Name = "properties/3/secrets/9" }, new Grpc.Core.CallOptions()).ResponseAsync.Result;

            CustomDimension dimension = Assert.Single(dimensions.CustomDimensions);
            Assert.Equal("properties/3/customDimensions/1", dimension.Name);
            Assert.Equal(CustomDimension.Types.DimensionScope.User, dimension.Scope);
            Assert.Equal("properties/3/secrets/9", secret.Name);
            Assert.Equal(new[] { Service + "ListCustomDimensions", Service + "GetMeasurementProtocolSecret" }, server.Calls);
        }

        [Fact]
        public void Messages_RoundTripThroughProtobufWithTheServicesFieldNumbers()
        {
            var summary = new AccountSummary { Name = "accountSummaries/1", Account = "accounts/1", DisplayName = "One" };
            summary.PropertySummaries.Add(new PropertySummary { Property = "properties/10", DisplayName = "Shop", Parent = "accounts/1" });

            // The summary is turned into bytes and parsed back, which also covers the nested
            // property summaries.
            AccountSummary copy = AccountSummary.Parser.ParseFrom(Google.Protobuf.MessageExtensions.ToByteArray(summary));

            Assert.Equal(summary, copy);
            Assert.Equal("accounts/1", copy.PropertySummaries[0].Parent);

            // property = 1, display_name = 2, parent = 4, as Google's service sends them.
            byte[] wire = Google.Protobuf.MessageExtensions.ToByteArray(new PropertySummary { Property = "p", DisplayName = "d", Parent = "a" });
            // Each tag byte is (field number << 3) | 2, the length-delimited wire type: 0x0A is
            // field 1, 0x12 field 2 and 0x22 field 4. Each tag is followed by a length of 1 and
            // one character.
            Assert.Equal(new byte[] { 0x0A, 1, (byte)'p', 0x12, 1, (byte)'d', 0x22, 1, (byte)'a' }, wire);

            // Property: name = 1, parent = 2, display_name = 5; Account: name = 1, display_name = 4.
            Property property = Property.Parser.ParseFrom(new byte[] { 0x0A, 1, (byte)'n', 0x12, 1, (byte)'a', 0x2A, 1, (byte)'d' });
            Assert.Equal(new[] { "n", "a", "d" }, new[] { property.Name, property.Parent, property.DisplayName });
            // Here 0x22 puts the second value in field 4.
            Account account = Account.Parser.ParseFrom(new byte[] { 0x0A, 1, (byte)'n', 0x22, 1, (byte)'d' });
            Assert.Equal(new[] { "n", "d" }, new[] { account.Name, account.DisplayName });
        }
    }
}
