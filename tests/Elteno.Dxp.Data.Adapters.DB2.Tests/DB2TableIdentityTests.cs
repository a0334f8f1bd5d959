using System.IO;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.DB2.Tests
{
    /// <summary>
    /// The DB2 adapter's table identities: a table saved with an analysis loads back through the
    /// factory as the same table, and the unique name keeps schema and table apart.
    /// </summary>
    public sealed class DB2TableIdentityTests
    {
        private static XmlElement Save(TableIdentity table)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                table.WriteToXml(writer);
            }

            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            return document.DocumentElement;
        }

        [Fact]
        public void SavedTableLoadsBackThroughTheFactory()
        {
            var table = new DB2TableIdentity("SALES", "ORDERS", true);

            var element = Save(table);
            var loaded = (DB2TableIdentity)new DB2AdapterFactory().DeserializeCustomTableIdentity(element);

            Assert.Equal(TableIdentity.XmlLocalName, element.LocalName);
            Assert.Equal(table, loaded);
            Assert.Equal("SALES", loaded.SchemaName);
            Assert.Equal("ORDERS", loaded.TableName);
            Assert.Equal("SALES.ORDERS", loaded.ToString());
        }

        [Fact]
        public void UniqueNameAndDisplayNameRules()
        {
            // '#' separates schema and table, so a '#' in either is doubled first.
            Assert.Equal("S##1#T", new DB2TableIdentity("S#1", "T").InvariantUniqueName);
            Assert.NotEqual(new DB2TableIdentity("A#B", "C"), new DB2TableIdentity("A", "B#C"));

            // The schema is shown only when asked for and not empty.
            Assert.Equal("ORDERS", new DB2TableIdentity("SALES", "ORDERS").ToString());
            Assert.Equal("ORDERS", new DB2TableIdentity("", "ORDERS", true).ToString());

            // Equality is by unique name alone.
            var shown = new DB2TableIdentity("SALES", "ORDERS", true);
            var hidden = new DB2TableIdentity("SALES", "ORDERS", false);
            Assert.Equal(shown, hidden);
            Assert.Equal(shown.GetHashCode(), hidden.GetHashCode());
            Assert.NotEqual(shown, new DB2TableIdentity("SALES", "orders"));
        }
    }
}
