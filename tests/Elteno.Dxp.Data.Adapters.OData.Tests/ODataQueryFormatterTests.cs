using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.OData.Tests
{
    public class ODataQueryFormatterTests
    {
        private const string ServicePath = "https://svc.example/odata/";

        private static string FormatUrl(string sql, Dictionary<string, string> mapping)
        {
            SqlQuery query = SqlQueryParserProxy.ParseQuery(sql);
            var container = new ODataContextContainer();
            ODataQueryFormatter.FormatQuery(query, container, mapping, new Dictionary<string, string>(), false);
            return string.Join(" | ", container.FirstContext.GetResourceURL(ServicePath).Urls);
        }

        /// <summary>
        /// A query of an entity set becomes one request URL with $filter, $top and $select.
        /// </summary>
        [Fact]
        public void EntitySetQueryBecomesFilterTopAndSelect()
        {
            string url = FormatUrl("SELECT TOP (10) Products.Name, Products.Price FROM Products WHERE Products.Price > 5 AND Products.Name = 'a'", new Dictionary<string, string>());

            Assert.Equal(ServicePath + "Products?$filter=((Price gt 5) and (Name eq 'a'))&$top=10&$select=Name,Price", url);
        }

        /// <summary>
        /// A table that the schema marks as a function import is called with its arguments as
        /// query parameters; only equality joined with AND can give them.
        /// </summary>
        [Fact]
        public void FunctionImportTakesEqualitiesAsArguments()
        {
            var mapping = new Dictionary<string, string> { ["F"] = "FunctionImport" };

            Assert.Equal(ServicePath + "F?a=1&b='x'", FormatUrl("SELECT F.Name FROM F WHERE F.a = 1 AND F.b = 'x'", mapping));
            Assert.ThrowsAny<Exception>(() => FormatUrl("SELECT F.Name FROM F WHERE F.a > 1", mapping));
        }

        /// <summary>
        /// The adapter keeps its service address and sign-in method in the analysis, and a
        /// builder loaded from it builds an equal adapter.
        /// </summary>
        [Fact]
        public void AdapterSettingsSurviveXmlAndBuilder()
        {
            var adapter = new ODataAdapter(new ODataSetting
            {
                ServiceUrl = ServicePath,
                AuthenticationMethod = ODataAuthenticationMethod.UsernameAndPassword,
                UserName = "ana",
                Password = "secret",
                AcceptType = AcceptType.JSon,
            });

            var document = new System.Xml.XmlDocument();
            using (var writer = document.CreateNavigator().AppendChild())
            {
                writer.WriteStartElement("Adapter");
                typeof(ODataAdapter).GetMethod("WriteToXmlCore", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(adapter, new object[] { writer });
                writer.WriteEndElement();
            }

            var read = new ODataAdapter(document.DocumentElement);
            Assert.Equal(ServicePath, read.ServiceSetting.ServiceUrl);
            Assert.Equal(ODataAuthenticationMethod.UsernameAndPassword, read.ServiceSetting.AuthenticationMethod);
            Assert.Equal(AcceptType.JSon, read.ServiceSetting.AcceptType);
            Assert.Null(read.ServiceSetting.Password);

            var builder = new ODataAdapterBuilder();
            builder.Load(read);
            ODataAdapter built = builder.BuildTyped();
            Assert.Equal(ServicePath, built.ServiceSetting.ServiceUrl);
            Assert.NotSame(read.ServiceSetting, built.ServiceSetting);
        }
    }
}
