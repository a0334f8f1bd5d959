using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.OData.Tests
{
    /// <summary>
    /// The filters and joins an OData query is turned into, as the service receives them.
    /// </summary>
    public class ODataFilterTests
    {
        private const string ServicePath = "https://svc.example/odata/";

        private static ODataContextContainer Format(string sql)
        {
            var container = new ODataContextContainer();
            ODataQueryFormatter.FormatQuery(SqlQueryParserProxy.ParseQuery(sql), container, new Dictionary<string, string>(), new Dictionary<string, string>(), false);
            return container;
        }

        /// <summary>
        /// A name with an apostrophe stays one string literal, with the apostrophe doubled.
        /// </summary>
        [Fact]
        public void ApostropheInAValueIsDoubled()
        {
            var container = Format("SELECT Customers.Name FROM Customers WHERE Customers.Name = 'O''Brien'");

            Assert.Equal(ServicePath + "Customers?$filter=(Name eq 'O''Brien')&$select=Name", container.FirstContext.GetResourceURL(ServicePath).Urls[0]);
        }

        /// <summary>
        /// A boolean is sent as the OData literal, not as a quoted string.
        /// </summary>
        [Fact]
        public void BooleanIsSentAsLiteral()
        {
            var container = Format("SELECT Products.Name FROM Products WHERE Products.Discontinued = TRUE");

            Assert.Equal(ServicePath + "Products?$filter=(Discontinued eq true)&$select=Name", container.FirstContext.GetResourceURL(ServicePath).Urls[0]);
        }

        /// <summary>
        /// A left outer join on two key columns pairs both keys of the parent with the child's.
        /// </summary>
        [Fact]
        public void JoinOnTwoKeysPairsBothKeys()
        {
            var container = Format("SELECT Orders.Id, Lines.Qty FROM Orders LEFT OUTER JOIN Lines ON Orders.Id = Lines.OrderId AND Orders.Shop = Lines.Shop");

            ODataQueryContextRelation relation = container.FirstContext.ChildRelation;
            Assert.Equal(new[] { "Id", "Shop" }, relation.ParentFKColumnNames);
            Assert.Equal(new[] { "OrderId", "Shop" }, relation.ChildFKColumnNames);
        }
    }
}
