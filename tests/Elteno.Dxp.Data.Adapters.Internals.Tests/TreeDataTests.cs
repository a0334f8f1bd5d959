/*
 * Checks the tree data jobs for one sample. TreeSchemaParser turns the sample into a schema whose
 * tables are named by joining the group and the JSON path with ¤. TreeDataReader then reads rows
 * of one table node, given its ancestor nodes. Parent columns appear in child rows under keys
 * relative to the child. The last test writes the schema to XML and reads it back through
 * ImmutableTreeSchema.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Internals.Tests
{
    /// <summary>
    /// The tree data jobs the web adapters (Live Apps, SharePoint) rest on: a JSON sample becomes
    /// a schema of tables, and JSON data is read into rows of those tables.
    /// </summary>
    public class TreeDataTests
    {
        /// <summary>
        /// Two orders with scalar id and name. The first has two lines and the second has an empty
        /// lines array, so nested rows come only from the first order.
        /// </summary>
        private const string Sample = "{\"orders\":[{\"id\":1,\"name\":\"a\",\"lines\":[{\"sku\":\"x\"},{\"sku\":\"y\"}]},{\"id\":2,\"name\":\"b\",\"lines\":[]}]}";

        [Fact]
        public void JsonSampleGivesTablesAndTheirRows()
        {
            TreeSchema schema = TreeSchemaParser.Parse(Sample, "Shop");

            var tables = schema.GetTables();
            // Sorting by descending name length puts the nested table first, so the check does not
            // depend on the order of GetTables.
            Assert.Equal(new[] { "Shop¤orders¤lines", "Shop¤orders" }, tables.Select(t => t.Name).OrderByDescending(n => n.Length).ToArray());

            var orders = schema.GetTableSchemas().Single(t => t.Name == "Shop¤orders");
            Assert.Equal("Shop", orders.Group);
            // Only scalar properties become columns; the lines array becomes its own table, not a
            // column of orders.
            Assert.Equal(new[] { "id", "name" }, orders.Columns.Select(c => c.Name).ToArray());

            var ordersNode = schema.Tables.Single(t => t.FullyQualifiedName == "Shop¤orders");
            // No ancestors are passed for a top-level table. Numbers come back as strings, so id 1
            // is "1".
            var rows = TreeDataReader.Read(ordersNode, Array.Empty<ListNode>(), JsonNode.Parse(Sample));
            Assert.Equal(2, rows.Count);
            Assert.Equal("1", rows[0]["id"]);
            Assert.Equal("b", rows[1]["name"]);
        }

        [Fact]
        public void NestedTableJoinsItsParentRow()
        {
            TreeSchema schema = TreeSchemaParser.Parse(Sample, "Shop");
            var lines = schema.Tables.Single(t => t.FullyQualifiedName == "Shop¤orders¤lines");
            var orders = schema.Tables.Single(t => t.FullyQualifiedName == "Shop¤orders");

            // Names of the given ancestor tables are computed relative to the lines table.
            var names = schema.CalculateContextRelativeTableNames(lines.FullyQualifiedName, new[] { orders.FullyQualifiedName });
            // The second order's lines array is empty, so the two rows are x and y from order 1.
            var rows = TreeDataReader.Read(lines, new[] { orders }, JsonNode.Parse(Sample));

            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "x", "y" }, rows.Select(r => r["sku"]).ToArray());
            // Seen from a line, the order is one level up: its columns are keyed relative to it.
            Assert.Equal("..", names[orders.FullyQualifiedName].TableName);
            // Each line row carries its parent order's columns under "..¤" keys, here id 1 and
            // name "a".
            Assert.All(rows, r => Assert.Equal("1", r["..¤id"]));
            Assert.All(rows, r => Assert.Equal("a", r["..¤name"]));

            // The one relation of the lines table has the orders table as its left side, which
            // ties each line to its parent.
            var relation = schema.GetRelations(schema.GetTables().Single(t => t.Name == lines.FullyQualifiedName)).Single();
            Assert.Equal(orders.FullyQualifiedName, relation.LeftTable.Name);
        }

        [Fact]
        public void SchemaSurvivesItsXmlForm()
        {
            TreeSchema schema = TreeSchemaParser.Parse(Sample, "Shop");
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                // The writer is disposed at the end of the using block, which flushes the XML into
                // the StringWriter before it is read.
                schema.ToImmutable().WriteToXml(writer);
            }

            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            TreeSchema read = new ImmutableTreeSchema(document.DocumentElement).ToMutable();

            Assert.Equal(schema.GetTables().Select(t => t.Name).OrderBy(n => n), read.GetTables().Select(t => t.Name).OrderBy(n => n));
            // Comparing the root's text form checks the whole tree structure, not only the table
            // names.
            Assert.Equal(schema.Root.ToString(), read.Root.ToString());

            var broken = new XmlDocument();
            broken.LoadXml("<TreeSchema><Name>S</Name><Root><Tree><Name>x</Name><DisplayName>x</DisplayName></Tree></Root></TreeSchema>");
            // A Tree element with only a name and display name cannot be read, and the constructor
            // throws rather than building a partial schema.
            Assert.Throws<InvalidOperationException>(() => new ImmutableTreeSchema(broken.DocumentElement));
        }
    }
}
