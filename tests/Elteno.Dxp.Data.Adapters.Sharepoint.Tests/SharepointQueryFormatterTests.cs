using System;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Sharepoint.Tests
{
    public class SharepointQueryFormatterTests
    {
        private const string BaseUrl = "https://graph.example/sites/s1/lists/l1/items?expand=fields";

        private static string Format(string sql)
        {
            SqlQuery query = SqlQueryParserProxy.ParseQuery(sql);
            var formatter = new SharepointQueryFormatter(BaseUrl);
            query.Accept(formatter);
            return formatter.Result;
        }

        /// <summary>
        /// A query becomes a Graph request: the base URL with the selected fields, and the where
        /// clause as a filter on the item fields.
        /// </summary>
        [Fact]
        public void QueryBecomesGraphUrlWithSelectAndFilter()
        {
            string url = Format("SELECT t.Title, t.Amount FROM t WHERE t.Title = 'a' AND t.Amount > 3");

            Assert.StartsWith(BaseUrl + "(select=", url);
            Assert.Contains("Title", url.Substring(BaseUrl.Length, url.IndexOf("&$filter=", StringComparison.Ordinal) - BaseUrl.Length));
            Assert.Contains("Amount", url.Substring(BaseUrl.Length, url.IndexOf("&$filter=", StringComparison.Ordinal) - BaseUrl.Length));
            Assert.Contains("&$filter=(", url);
            Assert.Contains(" eq ", url);
            Assert.Contains(" gt 3", url);
            Assert.DoesNotContain(" FROM ", url);
        }

        /// <summary>
        /// IN becomes a chain of equality tests joined with or; DISTINCT is refused.
        /// </summary>
        [Fact]
        public void InBecomesOrChainAndDistinctIsRefused()
        {
            string url = Format("SELECT t.Title FROM t WHERE t.Title IN ('a', 'b')");
            int first = url.IndexOf(" eq ", StringComparison.Ordinal);
            Assert.True(first > 0);
            Assert.Contains(" or ", url.Substring(first));
            Assert.True(url.IndexOf(" eq ", first + 1, StringComparison.Ordinal) > first);

            Assert.Throws<NotSupportedException>(() => Format("SELECT DISTINCT t.Title FROM t"));
        }
    }
}
