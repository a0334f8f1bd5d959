using System.Collections.Generic;
using Composite.Data.CompositeClient;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Composite.Tests
{
    public class CompositeAdapterTests
    {
        /// <summary>
        /// The adapter's connection string names the host, port and database of the server and,
        /// for a user name and password, the user and password.
        /// </summary>
        [Fact]
        public void ConnectionStringNamesServerDatabaseAndUser()
        {
            var info = CompositeConnectionInformation.Create("dv.example:9401", CompositeAuthenticationMethods.UsernameAndPassword, true, null, null, null, "composite",
                new AdapterCredentialsValue("ana", "secret"), "sales");

            var built = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = info.ConnectionString };

            Assert.Equal("dv.example", built["Host"]);
            Assert.Equal("9401", built["Port"].ToString());
            Assert.Equal("sales", built["DataSource"]);
            Assert.Equal("ana", built["User"]);
            Assert.Equal("secret", built["Password"]);
        }

        /// <summary>
        /// A server without a numeric port is taken whole as the host; Kerberos carries the SPN
        /// and no user; the default database is "system".
        /// </summary>
        [Fact]
        public void HostWithoutPortAndKerberosSettings()
        {
            var info = CompositeConnectionInformation.Create("dv.example:abc", CompositeAuthenticationMethods.Kerberos, false, "HTTP/dv.example", null, null, null, null);

            var built = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = info.ConnectionString };

            Assert.Equal("dv.example:abc", built["Host"]);
            Assert.Equal("system", built["DataSource"]);
            Assert.Equal("HTTP/dv.example", built["Kerberos SPN"]);
            Assert.False(built.ContainsKey("User") && !string.IsNullOrEmpty(built["User"] as string));
        }

        /// <summary>
        /// Queries name each table by the catalog, schema and name that the schema information
        /// keeps for it, each part double-quoted, and write truth values as TRUE and FALSE.
        /// </summary>
        [Fact]
        public void FormatterQualifiesTablesAndWritesTruthValues()
        {
            var dataSchema = new MutableDataSchema();
            MutableDataTableSchema table = dataSchema.AddTable("t", "orders");
            table.AddColumn("a", DataValueType.Int);
            table.AddColumn("b", DataValueType.Bool);
            var schemaInfo = new CompositeAdapterSchemaInfo(new Dictionary<string, CompositeQualifiedTableName> { ["t"] = new CompositeQualifiedTableName(null, "shop", "orders") });
            SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT t.a FROM t WHERE t.b = TRUE");
            SqlQueryFormatterVisitor formatter = CompositeQueryFormatter.CreateFormatterVisitor(new AdapterDataSchema(dataSchema.AsImmutable(), schemaInfo), query.Parameters);

            query.Accept(formatter);

            Assert.Contains("\"shop\".\"orders\"", formatter.Result);
            Assert.Contains("\"a\"", formatter.Result);
            Assert.Contains("TRUE", formatter.Result);
        }

        /// <summary>
        /// The adapter keeps its server, database and sign-in method in the analysis.
        /// </summary>
        [Fact]
        public void AdapterSettingsSurviveXml()
        {
            var adapter = new CompositeAdapter("dv.example:9401", "sales", CompositeAuthenticationMethods.Ntlm, false, null, null, null, "corp");
            var document = new System.Xml.XmlDocument();
            using (var writer = document.CreateNavigator().AppendChild())
            {
                writer.WriteStartElement("Adapter");
                typeof(CompositeAdapter).GetMethod("WriteToXmlCore", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(adapter, new object[] { writer });
                writer.WriteEndElement();
            }

            var read = new CompositeAdapter(document.DocumentElement);

            Assert.Equal("dv.example:9401", read.DataSource);
            Assert.Equal("sales", read.Database);
            Assert.Same(CompositeAuthenticationMethods.Ntlm, read.CompositeAuthenticationMethod);
            Assert.False(read.Encrypt);
            Assert.Equal("corp", read.Domain);
        }
    }
}
